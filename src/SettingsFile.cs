/*
 * Reads an XML search-settings file into a Settings object and then loads the files it names: a
 * unimod XML list of modifications, two OBO files when mzIdentML output is on, an instruments file
 * and an enzyme file. ParseSettingsFile has to run first, because it fills the fields (file paths,
 * enzyme name, instrument key, requested modifications) that ParseAllSettings then uses step by
 * step, and _settings must already be set by the four-argument overload. Unimod entries become one
 * Modification per site in SaveModif, and FindSelectedModifications matches the requested
 * modifications against that list or builds them from a given delta mass. Errors are written
 * through the helper and returned as false. WriteSearchSettingsFile copies the settings file with
 * the command line, assembly version and input file lists spliced in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.Xml;
using MSAmanda.Utils;
using MSAmanda.Core;

namespace MSAmanda.CommandLine
{
    /// <summary>
    /// An instance keeps parse state across calls: _myModifs only grows, so a second parse on the
    /// same instance would resolve the earlier file's modifications again, next to the new ones.
    /// </summary>
    class SettingsFile
    {
        /// <summary>
        /// One unimod specificity entry: the raw site string, the raw position string and the
        /// neutral-loss masses read inside that entry. SaveModif turns each one into a
        /// Modification.
        /// </summary>
        private struct AAModif
        {
            public string site;
            /// <summary>
            /// SaveModif recognises "Any C-term", "Any N-term", "Protein N-term" and "Protein
            /// C-term". Any other value gives a modification with no terminal flag.
            /// </summary>
            public string position;
            public List<double> NeutralLosses;
        }

        /// <summary>
        /// A modification as written in the settings file, before FindSelectedModifications
        /// resolves it against unimod or builds it from massDiff.
        /// </summary>
        private struct MyModif
        {
            public bool fix;
            public bool nterm;
            public bool cterm;
            public bool protein;
            /// <summary>
            /// Element text such as "Oxidation(M)"; the part in the last parentheses is split into
            /// site letters later.
            /// </summary>
            public string name;
            /// <summary>
            /// Zero means no DELTA_MASS attribute was given. FindSelectedModifications then only
            /// looks the name up and fails if unimod has no match.
            /// </summary>
            public double massDiff;
        }

        /// <summary>
        /// Filled by ParseSettingsFile, one entry per MODIFICATION element, and read by
        /// FindSelectedModifications.
        /// </summary>
        private readonly List<MyModif> _myModifs;
        /// <summary>
        /// Text of the ENZYME element, compared with each NAME in the enzyme file ignoring case and
        /// surrounding spaces.
        /// </summary>
        private string _enzymeName;
        /// <summary>
        /// Key into ChemicalData.Instruments. If it is not found, ParseAllSettings fails after
        /// loading the instruments file.
        /// </summary>
        private string _instrument;
        /// <summary>
        /// The three paths stay empty unless the settings file names them. For the unimod and
        /// enzyme files an empty path fails the File.Exists check, which ends ParseAllSettings with
        /// a "Cannot find" message.
        /// </summary>
        private string _unimodFile;
        private string _instrumentsFile;
        private string _enzymeFile;
        /// <summary>
        /// Set from the ENZYME element's specificity attribute. It is copied onto
        /// _settings.MyEnzyme only after the enzyme file has been read, so it is not lost when that
        /// file assigns the enzyme's other values.
        /// </summary>
        private Enzyme.CLEAVAGE_SPECIFICITY _cleavageSpecificity;
        /// <summary>
        /// Static so that the static CheckForMissedParameters can write messages. Each constructor
        /// call replaces it for all instances.
        /// </summary>
        private static MSHelper _helper;
        /// <summary>
        /// Target of every parse step. It is assigned only by the four-argument ParseAllSettings,
        /// so the other public entry points need that call first.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// When true, ParseAllSettings also loads the unimod and PSI-MS OBO files through
        /// _mzIdentMLParser.
        /// </summary>
        private bool _isMzOutput;
        private OutputMzid _mzIdentMLParser;

        /// <summary>
        /// ParseSettingsFile overwrites this on every run from its local copy, which defaults to
        /// true when no MONOISOTOPIC element is present.
        /// </summary>
        private bool _monoisotopic = true;

        /// <summary>
        /// Default relative names, looked up against the current working directory unless
        /// UNIMOD_OBO_FILE or PSIMS_OBO_FILE give other paths.
        /// </summary>
        private string _unimodOBOFile = "unimod.obo";
        private string _psimsOBOFile = "psi-ms.obo";

        public SettingsFile(MSHelper helper)
        {
            _helper = helper;
            // FULL is the specificity kept when the ENZYME element has no specificity attribute or
            // an unrecognised one.
            _cleavageSpecificity = Enzyme.CLEAVAGE_SPECIFICITY.FULL;
            _enzymeName = "";
            _instrument = "";
            _unimodFile = "";
            _instrumentsFile = "";
            _enzymeFile = "";
            _myModifs = new List<MyModif>();
        }

        /// <summary>
        /// Stores the target objects in fields for the parse methods and then runs the full
        /// sequence. The result is true only if every step succeeded.
        /// </summary>
        public bool ParseAllSettings(string settingsFileName, Settings settings, bool isMZOutput, OutputMzid mzIdentML)
        {
            _settings = settings;
            _isMzOutput = isMZOutput;
            _mzIdentMLParser = mzIdentML;
            bool result = ParseAllSettings(settingsFileName);
            // Reassigning these parameters changes only the local copies; the caller sees whatever
            // the parse steps wrote into the objects it passed.
            settings = _settings;
            mzIdentML = _mzIdentMLParser;

            return result;
        }

        /// <summary>
        /// Order matters: the settings file supplies the file paths, enzyme name, instrument key
        /// and modification list that each later step reads. The first failing step writes a
        /// message and returns false, leaving _settings partly filled.
        /// </summary>
        public bool ParseAllSettings(string settingsFileName)
        {
            if (!ParseSettingsFile(settingsFileName))
                return false;

            // With no charges given, or none that parsed, charges 2 and 3 are searched.
            if (_settings.ConsideredCharges.Count == 0)
            {
                _settings.ConsideredCharges.Add(2);
                _settings.ConsideredCharges.Add(3);
            }

            // The check ignores case, so "default" or "Default" also keeps the default location.
            if (_settings.FolderName.ToUpper() != "DEFAULT")
            {
                try
                {
                    if (!Directory.Exists(_settings.FolderName))
                    {
                        // "C:\out\run1" gives the parent "C:\out", which is not empty, so
                        // CreateDirectory builds run1 and any missing parents. A bare name like
                        // "run1" has an empty parent, so it falls back to DEFAULT instead.
                        string path =  Path.GetDirectoryName(_settings.FolderName);
                        if (_settings.FolderName != null && path != String.Empty)
                            Directory.CreateDirectory(_settings.FolderName);
                        else
                        {
                            _helper.WriteMessage("Cannot find or create folder " + _settings.FolderName + 
                                                 ", using default path.");
                            _settings.FolderName = "DEFAULT";
                        }
                    }

                }
                catch (Exception)
                {
                    // Any exception while checking or creating the folder, such as a path with
                    // invalid characters or missing permission, also falls back to DEFAULT and
                    // does not fail the parse.
                    _helper.WriteMessage("Cannot find or create folder " + _settings.FolderName + 
                                         ", using default path.");
                    _settings.FolderName = "DEFAULT";
                }
            }

            // Receives one Modification per unimod specificity entry. FindSelectedModifications
            // reads it to resolve the requested names.
            var AllModifications = new List<Modification>();

            if (!File.Exists(_unimodFile))
            {
                _helper.WriteMessage("Cannot find " + _unimodFile + "!");
                return false;
            }
            // The unimod file is needed in every run, whether or not mzIdentML output is on.
            if (!ParseUnimodFile(_unimodFile, AllModifications))
            {
                _helper.WriteMessage("Cannot parse unimod file!");
                return false;
            }

            if (_isMzOutput)
            {
                // The OBO files are only checked and parsed for mzIdentML output. Both must exist
                // and parse, or the whole settings parse fails.
                if (!File.Exists(_unimodOBOFile))
                {
                    _helper.WriteMessage("Cannot find " + _unimodOBOFile + "!");
                    return false;
                }
                if (!_mzIdentMLParser.ParseOboFiles(_unimodOBOFile))
                {
                    _helper.WriteMessage("Cannot parse unimod obo file!");
                    return false;
                }
                if (!File.Exists(_psimsOBOFile))
                {
                    _helper.WriteMessage("Cannot find " + _psimsOBOFile + "!");
                    return false;
                }
                if (!_mzIdentMLParser.ParsePsiFile(_psimsOBOFile))
                {
                    _helper.WriteMessage("Cannot parse psi obo file!");
                    return false;
                }
            }
            // Only runs after the unimod list is complete, because requested names are matched
            // against it. It stops at the first modification that cannot be resolved.
            if (!FindSelectedModifications(_myModifs, AllModifications))
                return false;
                        
            try
            {
                // The helper turns the instruments file into a string that ChemicalData parses.
                // Any exception from either step is written out in full and ends the parse.
                _settings.ChemicalData.ReadIonSettingsFromString(_helper.InitializeInstruments(_instrumentsFile));
            }
            catch (Exception exc)
            {
                _helper.WriteMessage("Cannot parse instruments file!");
                _helper.WriteMessage(exc.ToString());
                return false;
            }

            // Set before the instrument is chosen, from the MONOISOTOPIC element or its default of
            // true.
            _settings.ChemicalData.UseMonoisotopicMass = _monoisotopic;
            // The lookup is an exact dictionary key match on the INSTRUMENT element's text, so the
            // spelling must match the key in the instruments file.
            if (_settings.ChemicalData.Instruments.ContainsKey(_instrument))
                _settings.ChemicalData.CurrentInstrumentSetting = _settings.ChemicalData.Instruments[_instrument];
            else
            {
                _helper.WriteMessage("Cannot find instrument setting '" + _instrument + "'.");
                return false;
            }

            if (!File.Exists(_enzymeFile))
            {
                _helper.WriteMessage("Cannot find " + _enzymeFile + "!");
                return false;
            }

            // Reads name, cleavage sites, inhibitors and position of the named enzyme into
            // _settings.MyEnzyme.
            bool result = ParseEnzymeFile(_enzymeFile, _enzymeName);
            // Specificity is assigned even when the enzyme file failed, before the failure is
            // returned.
            _settings.MyEnzyme.Specificity = _cleavageSpecificity;
            if (!result)
                return false;

            return true;
        }

        /// <summary>
        /// Streams the unimod XML once. Each umod:mod starts a new modification, each
        /// umod:specificity inside it starts a new site, neutral losses attach to the current site,
        /// and umod:delta sets the masses. A modification is only saved when the next umod:mod
        /// begins or the document ends.
        /// </summary>
        private bool ParseUnimodFile(string unimodFile, List<Modification> AllModifications)
        {
            bool result = true;

            var reader = new XmlTextReader(unimodFile);
            // With no resolver, DTDs and other external references in the file are not fetched.
            reader.XmlResolver = null;

            try
            {
                // State of the modification being read. It is reset each time a new umod:mod
                // begins, after the previous one has been saved.
                string modificationName = "";
                var sites = new List<AAModif>();
                string fullModificationName = "";
                double monoModif = 0;
                double avgModif = 0;
                // Empty site means no specificity has been read yet, so the first flush adds no
                // site.
                AAModif tempSite = new AAModif() { site = "", position = "", NeutralLosses = new List<double>() };

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // The previous modification is complete here. On the first umod:mod
                            // everything is still empty and SaveModif adds nothing, because it
                            // loops over an empty site list.
                            case "umod:mod":
                                if (tempSite.site != "")
                                    sites.Add(tempSite);
                                SaveModif(modificationName, sites, fullModificationName, monoModif, avgModif, AllModifications);
                                sites.Clear();
                                modificationName = "";
                                fullModificationName = "";
                                avgModif = 0;
                                monoModif = 0;
                                tempSite = new AAModif() { site = "", position = "", NeutralLosses = new List<double>() };
                                // Attributes are read only after the reset, so the new title and
                                // full name are not overwritten.
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "title")
                                        modificationName = reader.Value;
                                    else if (reader.Name == "full_name")
                                        fullModificationName = reader.Value;
                                }
                                break;

                            // A new specificity closes the current one; its site is kept only when
                            // it has a site string.
                            case "umod:specificity":
                                if (tempSite.site != "")
                                    sites.Add(tempSite);
                                // A fresh neutral-loss list for each site, so losses read below
                                // belong only to this specificity.
                                tempSite = new AAModif() { NeutralLosses = new List<double>() };
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "site")
                                        tempSite.site = reader.Value;
                                    else if (reader.Name == "position")
                                        tempSite.position = reader.Value;
                                }
                                break;
                            // Neutral losses are added to the specificity currently open; only
                            // mono_mass is kept.
                            case "umod:NeutralLoss":
                                while (reader.MoveToNextAttribute())
                                    if (reader.Name == "mono_mass")
                                    {
                                        string mass = reader.Value;
                                        // Both "." and "," become the current culture's decimal
                                        // separator before Double.Parse, so "15.994915" parses the
                                        // same under a culture that uses ",". A value that still
                                        // does not parse throws and ends the whole read.
                                        mass = mass.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                        mass = mass.Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                                        tempSite.NeutralLosses.Add(Double.Parse(mass));
                                    }
                                break;

                            // mono_mass and avge_mass set the modification's two masses. Any other
                            // attribute is ignored, and a delta without them leaves both at 0.
                            case "umod:delta":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "mono_mass")
                                        monoModif = Double.Parse(reader.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).
                                                                              Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                                    else
                                        if (reader.Name == "avge_mass")
                                            avgModif = Double.Parse(reader.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).
                                                                              Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                                }
                                break;
                        }
                    }
                }
                // The last modification has no following umod:mod to trigger its save, so it is
                // flushed here.
                if (tempSite.site != "")
                    sites.Add(tempSite);
                SaveModif(modificationName, sites, fullModificationName, monoModif, avgModif, AllModifications);
            }

            catch (Exception exc)        
            {
                // Any exception, including a failed number parse, discards the whole result.
                // Modifications already saved stay in AllModifications.
                result = false;
                _helper.WriteMessage(exc.ToString(), false);
            }
            finally
            {
                // Runs on both paths, so the file handle is released even after an exception.
                reader.Close();
            }

            return result;
        }

        /// <summary>
        /// Adds one Modification per site, all sharing the name, full name and masses. The
        /// neutral-loss array comes from that site alone.
        /// </summary>
        private static void SaveModif(string modificationName, IEnumerable<AAModif> sites, string fullModificationName, double monoModif, double avgModif, 
            List<Modification> AllModifications)
        {
            foreach (AAModif entry in sites)
            {
                bool nterm = false;
                bool cterm = false;
                bool proteinNTerm = false;
                char site = ' ';

                // A one-character site becomes that residue. A longer site string, such as a
                // terminus name, leaves the blank ' ', which FindSelectedModifications treats as
                // "no residue".
                if (entry.site.Length == 1)
                    site = char.Parse(entry.site);

                // "Protein N-term" sets both flags, so it matches only requests that are
                // n-terminal and protein-level together.
                switch (entry.position)
                {
                    case "Any C-term":
                        cterm = true;
                        break;
                    case "Any N-term":
                        nterm = true;
                        break;
                    case "Protein N-term":
                        proteinNTerm = true;
                        nterm = true;
                        break;
                    case "Protein C-term":
                        // Protein C-terminal sites are dropped here and never reach
                        // AllModifications, which matches FindSelectedModifications rejecting
                        // protein-level c-terminal requests.
                        continue;
                }

                var newModif = new Modification(modificationName, fullModificationName, monoModif, avgModif, site, false, entry.NeutralLosses.ToArray(),
                                                nterm, cterm, 0, proteinNTerm, false);
                AllModifications.Add(newModif);
            }
        }

        /// <summary>
        /// Reads each known element of the settings file into fields or into _settings. Element
        /// names are compared in upper case, so case does not matter, and unknown elements are
        /// skipped. Tolerances and missed cleavages are gathered in locals and written to _settings
        /// only after the read ends.
        /// </summary>
        public bool ParseSettingsFile(string settingsFileName)
        {
            bool result = true;

            var reader = new XmlTextReader(settingsFileName);
            reader.XmlResolver = null;

            // If an MS1_TOL or MS2_TOL element is missing, the tolerance is built from these
            // defaults: 0 in Da.
            MassUnit massUnitPrecursorMass = MassUnit.DA;
            double massTolPrecursorMass = 0;
            MassUnit massUnitFragmentMass = MassUnit.DA;
            double massTolFragmentMass = 0;

            // -1 marks "not given"; after reading it triggers the console prompt below.
            int missedCleavages = -1;

            var monoisotopic = true;

            try
            {
                // The single & still calls Read after result has turned false, then the loop ends.
                // Reading therefore stops right after the first element that set an error, and
                // later elements are not read.
                while (reader.Read() & result)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name.ToUpper())
                        {
                            case "ENZYME":
                                while (reader.MoveToNextAttribute())
                                {
                                    // look for specificty
                                    if (reader.Name.ToUpper() == "SPECIFICITY")
                                    {
                                        // The value is upper-cased and stripped of spaces, so
                                        // "Semi (C)" and "semi(c)" both give SEMI_C_TERM. An
                                        // unknown value is only reported; the earlier specificity
                                        // stays and result is not changed.
                                        if (reader.Value.ToUpper().Replace(" ", "") == "FULL")
                                            _cleavageSpecificity = Enzyme.CLEAVAGE_SPECIFICITY.FULL;
                                        else
                                            if (reader.Value.ToUpper().Replace(" ", "") == "SEMI")
                                                _cleavageSpecificity = Enzyme.CLEAVAGE_SPECIFICITY.SEMI;
                                            else
                                                if (reader.Value.ToUpper().Replace(" ", "") == "SEMI(C)")
                                                    _cleavageSpecificity = Enzyme.CLEAVAGE_SPECIFICITY.SEMI_C_TERM;
                                                else
                                                    if (reader.Value.ToUpper().Replace(" ", "") == "SEMI(N)")
                                                        _cleavageSpecificity = Enzyme.CLEAVAGE_SPECIFICITY.SEMI_N_TERM;
                                                    else
                                                    {
                                                        _helper.WriteMessage("Cannot parse value of enzyme specificity: " + reader.Value + ", using full specificity.");
                                                    }
                                    }
                                }
                                // Moves from the last attribute to the element's text node, whose
                                // Value is the enzyme name. The same Read-then-Value pattern reads
                                // the text of every element below.
                                reader.Read();
                                _enzymeName = reader.Value;
                                break;
                            // Text that does not parse makes TryParse write 0, which passes the 0
                            // to 5 range check but has already set result to false.
                            case "MISSED_CLEAVAGES":
                                reader.Read();
                                if (!(Int32.TryParse(reader.Value, out missedCleavages)))
                                    result = false;
                                if (missedCleavages < 0 || missedCleavages > 5)
                                {
                                    _helper.WriteMessage("Allowed values for missed cleavages parameter are between 0 and 5");
                                    result = false;
                                }
                                break;

                            case "INSTRUMENT":
                                reader.Read();
                                _instrument = reader.Value;
                                break;

                            // All flags start false, so omitted attributes mean variable,
                            // non-terminal and not protein-level.
                            case "MODIFICATION":
                                var tempModif = new MyModif { fix = false, cterm = false, massDiff = 0, nterm = false, protein = false };
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name.ToUpper())
                                    {
                                        // Each flag accepts only "true" or "false" in any case;
                                        // anything else fails the parse.
                                        case "FIX":
                                            if (reader.Value.ToUpper() == "TRUE")
                                                tempModif.fix = true;
                                            else
                                                if (reader.Value.ToUpper() == "FALSE")
                                                    tempModif.fix = false;
                                                else
                                                {
                                                    _helper.WriteMessage("Cannot parse value of attribute 'FIX': " + reader.Value);
                                                    result = false;
                                                }
                                            break;
                                        case "NTERM":
                                            if (reader.Value.ToUpper() == "TRUE")
                                                tempModif.nterm = true;
                                            else
                                                if (reader.Value.ToUpper() == "FALSE")
                                                    tempModif.nterm = false;
                                                else
                                                {
                                                    _helper.WriteMessage("Cannot parse value of attribute 'NTERM': " + reader.Value);
                                                    result = false;
                                                }
                                            break;
                                        case "CTERM":
                                            if (reader.Value.ToUpper() == "TRUE")
                                                tempModif.cterm = true;
                                            else
                                                if (reader.Value.ToUpper() == "FALSE")
                                                    tempModif.cterm = false;
                                                else
                                                {
                                                    _helper.WriteMessage("Cannot parse value of attribute 'CTERM': " + reader.Value);
                                                    result = false;
                                                }
                                            break;
                                        case "PROTEIN":
                                            if (reader.Value.ToUpper() == "TRUE")
                                                tempModif.protein = true;
                                            else
                                                if (reader.Value.ToUpper() == "FALSE")
                                                    tempModif.protein = false;
                                                else
                                                {
                                                    _helper.WriteMessage("Cannot parse value of attribute 'PROTEIN': " + reader.Value);
                                                    result = false;
                                                }
                                            break;
                                        // A helper return of -1 is taken as a parse failure, so a
                                        // DELTA_MASS of exactly -1 is rejected too.
                                        case "DELTA_MASS":
                                            tempModif.massDiff = _helper.GetDoubleFromString(reader.Value);
                                            if (tempModif.massDiff == -1)
                                            {
                                                _helper.WriteMessage("Cannot parse value of attribute 'DELTA_MASS': " + reader.Value);
                                                result = false;
                                            }
                                            break;
                                    }
                                }
                                // After the attributes, the element text gives the name, e.g.
                                // "Phospho(S,T)".
                                reader.Read();
                                tempModif.name = reader.Value;
                                _myModifs.Add(tempModif);
                                break;

                            // The unit comes from the UNIT attribute, upper-cased. A missing
                            // attribute leaves the empty string, which fails the check below.
                            case "MS1_TOL":
                                var ms1MassUnit = "";
                                while (reader.MoveToNextAttribute())
                                    if (reader.Name.ToUpper() == "UNIT")
                                        ms1MassUnit = reader.Value.ToUpper();

                                if (ms1MassUnit != "DA" && ms1MassUnit != "PPM" && ms1MassUnit != "MMU")
                                {
                                    _helper.WriteMessage("Cannot parse MS1 mass unit :" + reader.Value);
                                    result = false;
                                }
                                else
                                    switch (ms1MassUnit)
                                    {
                                        case "DA":
                                            massUnitPrecursorMass = MassUnit.DA;
                                            break;
                                        case "PPM":
                                            massUnitPrecursorMass = MassUnit.PPM;
                                            break;
                                        case "MMU":
                                            massUnitPrecursorMass = MassUnit.MMU;
                                            break;
                                        default:
                                            _helper.WriteMessage("Cannot parse MS1 mass unit :" + reader.Value);
                                            result = false;
                                            break;
                                    }

                                // The tolerance value is the element text. The range checked below
                                // depends on the unit, which stays DA if the unit failed to parse.
                                reader.Read();
                                massTolPrecursorMass = _helper.GetDoubleFromString(reader.Value);
                                if (massTolPrecursorMass == -1)
                                {
                                    _helper.WriteMessage("Cannot parse MS1 mass tolerance :" + reader.Value);
                                    result = false;
                                }

                                // MS1 limits: 0 to 3 for Da and 0 to 3000 for ppm or mmu. A value
                                // outside them fails the parse but is still stored.
                                switch (massUnitPrecursorMass)
                                {
                                    case MassUnit.DA:
                                        if (massTolPrecursorMass < 0 || massTolPrecursorMass > 3.0)
                                        {
                                            _helper.WriteMessage("MS1 mass tolerance value out of range; must be between 0.0 and 3.0 Da");
                                            result = false;
                                        }
                                        break;
                                    case MassUnit.PPM:
                                        if (massTolPrecursorMass < 0 || massTolPrecursorMass > 3000.0)
                                        {
                                            _helper.WriteMessage("MS1 mass tolerance value out of range; must be between 0.0 and 3000.0 ppm");
                                            result = false;
                                        }
                                        break;
                                    case MassUnit.MMU:
                                        if (massTolPrecursorMass < 0 || massTolPrecursorMass > 3000.0)
                                        {
                                            _helper.WriteMessage("MS1 mass tolerance value out of range; must be between 0.0 and 3000.0 mmu");
                                            result = false;
                                        }
                                        break;
                                }
                                break;

                            // Same handling as MS1_TOL, with its own unit and value locals and
                            // tighter limits.
                            case "MS2_TOL":
                                var ms2MassUnit = "";
                                while (reader.MoveToNextAttribute())
                                    if (reader.Name.ToUpper() == "UNIT")
                                        ms2MassUnit = reader.Value.ToUpper();

                                if (ms2MassUnit != "DA" && ms2MassUnit != "PPM" && ms2MassUnit != "MMU")
                                {
                                    _helper.WriteMessage("Cannot parse MS2 mass unit :" + reader.Value);
                                    result = false;
                                }
                                else
                                    switch (ms2MassUnit)
                                    {
                                        case "DA":
                                            massUnitFragmentMass = MassUnit.DA;
                                            break;
                                        case "PPM":
                                            massUnitFragmentMass = MassUnit.PPM;
                                            break;
                                        case "MMU":
                                            massUnitFragmentMass = MassUnit.MMU;
                                            break;
                                        default:
                                            _helper.WriteMessage("Cannot parse MS2 mass unit :" + reader.Value);
                                            result = false;
                                            break;
                                    }

                                reader.Read();
                                massTolFragmentMass = _helper.GetDoubleFromString(reader.Value);
                                if (massTolFragmentMass == -1)
                                {
                                    _helper.WriteMessage("Cannot parse MS2 mass tolerance :" + reader.Value);
                                    result = false;
                                }

                                // MS2 limits: 0 to 2 for Da and 0 to 2000 for ppm or mmu.
                                switch (massUnitFragmentMass)
                                {
                                    case MassUnit.DA:
                                        if (massTolFragmentMass < 0 || massTolFragmentMass > 2.0)
                                        {
                                            _helper.WriteMessage("MS2 mass tolerance value out of range; must be between 0.0 and 2.0 Da");
                                            result = false;
                                        }
                                        break;
                                    case MassUnit.PPM:
                                        if (massTolFragmentMass < 0 || massTolFragmentMass > 2000.0)
                                        {
                                            _helper.WriteMessage("MS2 mass tolerance value out of range; must be between 0.0 and 2000.0 ppm");
                                            result = false;
                                        }
                                        break;
                                    case MassUnit.MMU:
                                        if (massTolFragmentMass < 0 || massTolFragmentMass > 2000.0)
                                        {
                                            _helper.WriteMessage("MS2 mass tolerance value out of range; must be between 0.0 and 2000.0 mmu");
                                            result = false;
                                        }
                                        break;
                                }
                                break;

                            // Values above 999 are lowered to 999 with a message. Values below 1,
                            // including 0 from a failed parse, fail the whole parse.
                            case "MAX_RANK":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var maxRank))
                                    result = false;
                                _settings.MaxRank = maxRank;
                                if (maxRank > 999)
                                {
                                    _helper.WriteMessage("Number of maximum ranks is too high, maximum rank output is set to 10");
                                    _settings.MaxRank = 999;
                                }
                                if (maxRank < 1)
                                {
                                    _helper.WriteMessage("Cannot parse maximum rank parameter value, must be at least 1");
                                    result = false;
                                }
                                break;

                            // Boolean.TryParse accepts "true" or "false" in any case. On failure
                            // it writes false, which is stored while result turns false.
                            case "GENERATE_DECOY":
                                reader.Read();
                                if (!Boolean.TryParse(reader.Value, out var generateDecoy))
                                    result = false;
                                _settings.GenerateDecoyDb = generateDecoy;
                                break;

                            case "PERFORMDEISOTOPING":
                                reader.Read();
                                if (!Boolean.TryParse(reader.Value, out var deisotope))
                                    result = false;
                                _settings.PerformDeisotoping = deisotope;
                                break;

                            // Out-of-range values are clamped to 0..10 and do not fail the parse.
                            // A non-number gives 0 and fails it.
                            case "MAXNOMODIFS":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var maxNoSameModifs))
                                    result = false;
                                _settings.MaxNoModifs = maxNoSameModifs;
                                if (maxNoSameModifs > 10)
                                {
                                    _helper.WriteMessage("Max No. of same modifs is too high, parameter is set to 10");
                                    _settings.MaxNoModifs = 10;
                                }
                                if (maxNoSameModifs < 0)
                                {
                                    _helper.WriteMessage("Max No. of same modifs is too low, parameter is set to 0");
                                    _settings.MaxNoModifs = 0;
                                }
                                break;

                            // Clamped to 0..10 like MAXNOMODIFS.
                            case "MAXNODYNMODIFS":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var maxDynModifs))
                                    result = false;
                                _settings.MaxNoDynModifs = maxDynModifs;
                                if (maxDynModifs > 10)
                                {
                                    _helper.WriteMessage("Max No. of dynamic modifs is too high, parameter is set to 10");
                                    _settings.MaxNoDynModifs = 10;
                                }
                                if (maxDynModifs < 0)
                                {
                                    _helper.WriteMessage("Max No. of dynamic modifs is too low, parameter is set to 0");
                                    _settings.MaxNoDynModifs = 0;
                                }
                                break;

                            // Clamped to 0..20, e.g. 35 is stored as 20 with a message.
                            case "MAXNUMBERMODSITES":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var maxNoModSites))
                                    result = false;
                                _settings.MaxNumberModSites = maxNoModSites;
                                if (maxNoModSites > 20)
                                {
                                    _helper.WriteMessage("Max. No. modif sites is too high, parameter is set to 20");
                                    _settings.MaxNumberModSites = 20;
                                }
                                if (maxNoModSites < 0)
                                {
                                    _helper.WriteMessage("Max. No. modif sites is too low, parameter is set to 0");
                                    _settings.MaxNumberModSites = 0;
                                }
                                break;

                            // The neutral-loss limits here and in the next element are clamped to
                            // 0..5.
                            case "MAXNUMBERNEUTRALLOSS":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var noSameNLs))
                                    result = false;
                                _settings.MaxNumberNeutralLoss = noSameNLs;
                                if (noSameNLs > 5)
                                {
                                    _helper.WriteMessage("Max number of same neutral losses (H2O, NH3) is too high, parameter is set to 5");
                                    _settings.MaxNumberNeutralLoss = 5;
                                }
                                if (noSameNLs < 0)
                                {
                                    _helper.WriteMessage("Max number of same neutral losses (H2O, NH3) is too low, parameter is set to 0");
                                    _settings.MaxNumberNeutralLoss = 0;
                                }
                                break;

                            case "MAXNUMBERNEUTRALLOSSMODIFICATIONS":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var noMaxNLs))
                                    result = false;
                                _settings.MaxNumberNeutralLossModifications = noMaxNLs;
                                if (noMaxNLs > 5)
                                {
                                    _helper.WriteMessage("Number of considered NLs (modifications) is too high, parameter is set to 5");
                                    _settings.MaxNumberNeutralLossModifications = 5;
                                }
                                if (noMaxNLs < 0)
                                {
                                    _helper.WriteMessage("Number of considered NLs (modifications) is too low, parameter is set to 0");
                                    _settings.MaxNumberNeutralLossModifications = 0;
                                }
                                break;

                            // Unlike the clamped limits above, lengths outside 0..20 fail the
                            // parse, and the raw value is still stored.
                            case "MINIMUMPEPLENGTH":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var peplength))
                                    result = false;
                                if (peplength < 0 || peplength > 20)
                                {
                                    _helper.WriteMessage("Cannot parse minimum peptide length parameter value, must be between 0 and 20. Parameter is set to 6 (default)");
                                    result = false;
                                }
                                _settings.MinimumPepLength = peplength;
                                break;
                            // The accepted range here is 0 to 60; anything outside fails the
                            // parse.
                            case "MAXIMUMPEPLENGTH":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var maxpeplength))
                                    result = false;
                                if (maxpeplength < 0 || maxpeplength > 60)
                                {
                                    _helper.WriteMessage("Cannot parse maximum peptide length parameter value, must be between 0 and 30. Parameter is set to 20 (default)");
                                    result = false;
                                }
                                _settings.MaximumPepLength = maxpeplength;
                                break;
                            case "REPORTBOTHBESTHITSFORTD":
                                reader.Read();
                                if (!Boolean.TryParse(reader.Value, out var reportBoth))
                                    result = false;
                                _settings.ReportBothBestHitsForTD = reportBoth;
                                break;

                            // The next five elements only record paths. They are checked for
                            // existence later in ParseAllSettings.
                            case "INSTRUMENTS_FILE":
                                reader.Read();
                                _instrumentsFile = reader.Value;
                                break;
                            case "UNIMOD_FILE":
                                reader.Read();
                                _unimodFile = reader.Value;
                                break;
                            case "ENZYME_FILE":
                                reader.Read();
                                _enzymeFile = reader.Value;
                                break;
                            case "UNIMOD_OBO_FILE":
                                reader.Read();
                                _unimodOBOFile = reader.Value;
                                break;
                            case "PSIMS_OBO_FILE":
                                reader.Read();
                                _psimsOBOFile = reader.Value;
                                break;
                            // TryParse fills the local directly; on failure it leaves false and
                            // fails the parse.
                            case "MONOISOTOPIC":
                                reader.Read();
                                if (!Boolean.TryParse(reader.Value, out monoisotopic))
                                    result = false;
                                _monoisotopic = monoisotopic;
                                break;
                            // "2+, 3+,4" is split on commas, and each piece loses leading and
                            // trailing '+' signs. Int32.TryParse allows surrounding white space,
                            // so this gives 2, 3 and 4. Pieces that still fail are skipped
                            // silently, and duplicates are kept.
                            case "CONSIDERED_CHARGES":
                                reader.Read();
                                var charges = reader.Value.Split(',');
                                for (var j = 0; j < charges.Length; j++)
                                {
                                    if (Int32.TryParse(charges[j].Trim(new[] { '+' }), out var charge))
                                        _settings.ConsideredCharges.Add(charge);
                                }
                                break;
                            case "COMBINE_CONSIDERED_CHARGES":
                                reader.Read();
                                if (!Boolean.TryParse(reader.Value, out var combineCharges))
                                    result = false;
                                _settings.CombineConsideredCharges = combineCharges;
                                break;
                            case "LOADEDPROTEINSATONCE":
                                reader.Read();
                                // TryParse writes 0 on failure. A failed parse therefore clamps
                                // to 1000 but also sets result to false.
                                if (!Int32.TryParse(reader.Value, out var loadedProteins))
                                    result = false;
                                _settings.LoadedProteinsAtOnce = loadedProteins;
                                if (loadedProteins > 500000)
                                {
                                    _helper.WriteMessage("Number of loaded poteins at once is too high, parameter is set to 500000");
                                    _settings.LoadedProteinsAtOnce = 500000;
                                }
                                if (loadedProteins < 1000)
                                {
                                    _helper.WriteMessage("Number of loaded poteins at once is too low, parameter is set to 1000");
                                    _settings.LoadedProteinsAtOnce = 1000;
                                }
                                
                                break;

                            // Clamped to 1000..50000; a failed parse gives 0, which is raised to
                            // 1000 while result turns false.
                            case "LOADEDSPECTRAATONCE":
                                reader.Read();
                                if (!Int32.TryParse(reader.Value, out var loadedSpectra))
                                    result = false;
                                _settings.LoadedSpectraAtOnce = loadedSpectra;
                                if (loadedSpectra > 50000)
                                {
                                    _helper.WriteMessage("Number of loaded spectra at once is too high, parameter is set to 50000");
                                    _settings.LoadedSpectraAtOnce = 50000;
                                }
                                if (loadedSpectra < 1000)
                                {
                                    _helper.WriteMessage("Number of loaded spectra at once is too low, parameter is set to 1000");
                                    _settings.LoadedSpectraAtOnce = 1000;
                                }

                                break;

                            // Checked and possibly replaced by "DEFAULT" in ParseAllSettings.
                            case "DATA_FOLDER":
                                reader.Read();
                                _settings.FolderName = reader.Value;
                                break;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // XML errors and any other exception end the read, and the element where it
                // happened is lost. Values read before it stay in place.
                _helper.WriteMessage("Cannot parse settings file.");
                _helper.WriteMessage(exc.ToString(), false);
                result = false;
            }
            finally
            {
                reader.Close();
            }

            // Written before the prompt check, which reads the value back from _settings.
            _settings.MissedCleavages = missedCleavages;

            // The prompt only runs when the file otherwise parsed. It asks the user on the console
            // and blocks until an answer comes or the input ends; the default is "0".
            if (result && _settings.MissedCleavages == -1 && !Int32.TryParse(CheckForMissedParameters("missed cleavages", "0"), out missedCleavages))
            {
                _helper.WriteMessage("Cannot parse new parameter value");
                result = false;
            }

            // Repeats the assignment made in the MONOISOTOPIC case, so the default of true is also
            // stored when the element is missing.
            _monoisotopic = monoisotopic;
            // Holds either the file's value or the console answer. An answer that fails to parse
            // leaves 0 here.
            _settings.MissedCleavages = missedCleavages;
            // Both tolerances are always replaced, from the parsed values or from the 0 Da
            // defaults.
            _settings.Ms1Tolerance = new Tolerance(massTolPrecursorMass, massUnitPrecursorMass);
            _settings.Ms2Tolerance = new Tolerance(massTolFragmentMass, massUnitFragmentMass);

            return result;
        }

        /// <summary>
        /// Scans NAME elements until one matches enzymeName, then reads CLEAVAGE_SITES, INHIBITORS
        /// and POSITION only while that enzyme is current. The next NAME ends the scan, so an
        /// enzyme's values must come after its NAME and before the next one.
        /// </summary>
        private bool ParseEnzymeFile(string enzymeFile, string enzymeName)
        {
            var result = true;

            var reader = new XmlTextReader(enzymeFile);
            reader.XmlResolver = null;

            bool enzymeFound = false;
            bool endDocument = false;
            bool offsetFound = false;
            try
            {
                // Read is evaluated before !endDocument, so the loop stops one node after the NAME
                // that sets endDocument.
                while (reader.Read() && !endDocument)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                        switch (reader.Name.ToUpper())
                        {
                            // A NAME met after the match marks the end, but its text is still read
                            // and compared below.
                            case "NAME":
                                if (enzymeFound)
                                    endDocument = true;
                                reader.Read();
                                var currentEnzyme = reader.Value;
                                // Matching trims and ignores case, so " trypsin " in the file
                                // matches "Trypsin" from the settings.
                                if (currentEnzyme.ToUpper().Trim() == enzymeName.ToUpper().Trim())
                                {
                                    enzymeFound = true;
                                    _settings.MyEnzyme.Name = currentEnzyme;
                                }
                                break;

                            case "CLEAVAGE_SITES":
                                if (!enzymeFound) break;
                                reader.Read();
                                _settings.MyEnzyme.CleavageSites = reader.Value.ToUpper();
                                // "X" or an empty string is accepted without checks. Otherwise
                                // every letter must be an amino acid known to ChemicalUtils, e.g.
                                // "KR" passes.
                                result = _settings.MyEnzyme.CleavageSites == "X" || _settings.MyEnzyme.CleavageSites == "" || CheckCleavages(_settings.MyEnzyme.CleavageSites);
                                if (!result)
                                {
                                    _helper.WriteMessage("Cannot parse cleavage sites of enzyme " + _settings.MyEnzyme.Name);
                                    // Returning inside try still runs the finally block, so the
                                    // reader is closed.
                                    return false;
                                }
                                break;

                            case "INHIBITORS":
                                if (!enzymeFound) break;
                                reader.Read();
                                _settings.MyEnzyme.CleavageInhibitors = reader.Value.ToUpper();
                                // An empty inhibitor string passes, because CheckCleavages finds
                                // no letter to reject.
                                result = CheckCleavages(_settings.MyEnzyme.CleavageInhibitors);
                                if (!result)
                                {
                                    _helper.WriteMessage("Cannot parse cleavage inhibitors of enzyme " + _settings.MyEnzyme.Name);
                                    return false;
                                }
                                break;

                            // BEFORE sets offset 0 and AFTER sets offset 1, compared in upper
                            // case. Any other value fails at once.
                            case "POSITION":
                                if (!enzymeFound) break;
                                reader.Read();
                                string position = reader.Value.ToUpper();
                                if (position == "BEFORE")
                                {
                                    _settings.MyEnzyme.Offset = 0;
                                    offsetFound = true;
                                }
                                else
                                    if (position == "AFTER")
                                    {
                                        _settings.MyEnzyme.Offset = 1;
                                        offsetFound = true;
                                    }
                                    else
                                    {
                                        _helper.WriteMessage("Cannot parse position of enzyme " + _settings.MyEnzyme.Name);
                                        return false;
                                    }
                                break;
                        }
                }

                // An enzyme that cleaves somewhere needs a POSITION. One whose sites are "X" or
                // empty may omit it.
                if (!enzymeFound)
                {
                    _helper.WriteMessage("Cannot find enzyme " + enzymeName + " in enzyme file!");
                    result = false;
                }
                else if (!offsetFound && _settings.MyEnzyme.CleavageSites != "X" && _settings.MyEnzyme.CleavageSites != "")
                    {
                        _helper.WriteMessage("No offset for enzyme " + enzymeName + " specified!");
                        result = false;
                    }

            }
            catch (Exception exc)
            {
                result = false;
                // Any XML or read error fails the enzyme step, and fields already set on MyEnzyme
                // stay.
                _helper.WriteMessage("Cannot parse enzyme file!", true);
                _helper.WriteMessage(exc.ToString(), false);
            }
            finally
            {
                // Closes the reader on the normal path and after any exception.
                reader.Close();
            }

            return result;
        }

        /// <summary>
        /// True when each character, upper-cased, is a key of ChemicalUtils.AminoAcids. An empty
        /// string gives true.
        /// </summary>
        private static bool CheckCleavages(string sites)
        {
            for (var i = 0; i < sites.Length; i++)
                if (!ChemicalUtils.AminoAcids.ContainsKey(sites.ToUpper()[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// Asks on the console whether to use the default value and returns it on "y". On "n" it
        /// returns whatever line is typed next, unchecked. Only the exact lowercase answers "y" and
        /// "n" are accepted. When the input ends first, it returns null.
        /// </summary>
        private static string CheckForMissedParameters(string parameterName, string value)
        {
            _helper.WriteMessage("Could not find settings for parameter " + parameterName, true);
            _helper.WriteMessage("Using default value '" + value + "': y/n: ", true);

            string answer = Console.ReadLine();
            // A null answer means the console input has ended, which leaves the loop as well as
            // "y" or "n".
            while (answer != null && answer != "y" && answer != "n")
            {
                _helper.WriteMessage("Sorry, cannot parse your answer.", true);
                _helper.WriteMessage("Using default value '" + value + "': y/n: ", true);
                answer = Console.ReadLine();
            }

            if (answer == "y")
                return value;

            // Reached on "n" and also when the input ended. In the latter case the prompt is still
            // printed before ReadLine is tried again.
            _helper.WriteMessage("Please enter new default value: ", true);
            answer = Console.ReadLine();
            return answer;
        }

        /// <summary>
        /// Resolves each requested modification in order and adds the results to
        /// _settings.SelectedModifications. It returns false at the first one that fails, and
        /// entries added before that stay.
        /// </summary>
        private bool FindSelectedModifications(List<MyModif> modifications, List<Modification> AllModifications) 
        {
            foreach (MyModif modif in modifications)
            {
                bool modifFound = false;
                bool nameFound = false;
                // Allowed flag sets: no terminus, n-term, c-term, or n-term together with protein.
                // Protein with c-term, or protein without n-term, are rejected before any lookup.
                if (modif.cterm && modif.nterm)
                {
                    _helper.WriteMessage("A modification cannot be both c-terminal and n-terminal. Please adapt modification " + modif.name);
                    return false;
                }
                if (modif.protein && modif.cterm)
                {
                    _helper.WriteMessage("C-terminal modifications on protein level cannot be handled. Please adapt modification " + modif.name);
                    return false;
                }
                if (modif.protein && !modif.nterm)
                {
                    _helper.WriteMessage("Protein level can only be combined with n-terminal site. Please adapt modification " + modif.name);
                    return false;
                }

                try
                {
                    // The last '(' and last ')' give the site list. "Phospho(S, T)" gives the name
                    // "Phospho" and the sites "S" and "T" after spaces are removed. A ')' before
                    // the last '(' makes Substring throw, which the catch below reports.
                    var open = modif.name.LastIndexOf('(');
                    var close = modif.name.LastIndexOf(')');
                    string tempName = modif.name;

                    List<string> sites = new List<string>();
                    // Without both parentheses the name is kept whole and the site list stays
                    // empty, which means a match without a residue is looked for.
                    if (open > -1 && close > -1)
                    {
                        tempName = modif.name.Substring(0, open).Trim();
                        sites = new List<string>(modif.name.Substring(open + 1, close - open - 1).Replace(" ", "").Split(','));
                    }
                    foreach (Modification thisModif in AllModifications)
                    {
                        // Stops as soon as a site-less match is found, or once every listed site
                        // has been matched, since matched sites are removed.
                        if (modifFound && sites.Count == 0)
                            break;

                        // A name matches either the unimod title or the full name, ignoring case.
                        if ((tempName.ToUpper() == thisModif.Title.ToUpper() || tempName.ToUpper() == thisModif.FullName.ToUpper()))
                        {
                            nameFound = true;
                            if (sites.Count > 0)
                            {
                                // The residue must be listed and the terminal and protein flags
                                // must equal the request. A unimod entry with the same residue but
                                // other flags is passed over.
                                if (sites.Contains(thisModif.AA.ToString()) && thisModif.CTerminal == modif.cterm && thisModif.NTerminal == modif.nterm && thisModif.ProteinTerminus == modif.protein)
                                {
                                    // The copy gets the request's fixed and terminal flags,
                                    // leaving the unimod entry in AllModifications as it was.
                                    var tempOutputModif = new Modification(thisModif) { Fixed = modif.fix, NTerminal = modif.nterm, CTerminal = modif.cterm, ProteinTerminus = modif.protein };
                                    // Removing the site means later unimod entries for the same
                                    // residue are ignored, so the first match wins. Leftover sites
                                    // show what still needs a delta mass.
                                    sites.Remove(thisModif.AA.ToString());
                                    _settings.SelectedModifications.Add(tempOutputModif);
                                    modifFound = true;
                                }
                            }
                            else
                                if (thisModif.AA == ' ' && thisModif.CTerminal == modif.cterm && thisModif.NTerminal == modif.nterm && thisModif.ProteinTerminus == modif.protein)
                                {
                                    // Without sites only entries with the blank residue match,
                                    // such as terminal ones whose unimod site was not a single
                                    // letter.
                                    var tempOutputModif = new Modification(thisModif) { Fixed = modif.fix, NTerminal = modif.nterm, CTerminal = modif.cterm, ProteinTerminus = modif.protein };
                                    _settings.SelectedModifications.Add(tempOutputModif);
                                    modifFound = true;
                                }
                        }
                    }

                    // This branch is taken when nothing matched or some listed sites were not
                    // found. Sites that did match have already been added.
                    if (!modifFound || sites.Count != 0)
                    {
                        // With a DELTA_MASS, the missing part is built from the request:
                        // "MyTag(K)" with delta 42 gives a modification on K with mono mass 42 and
                        // average mass 0.
                        if (modif.massDiff != 0)
                        {
                            if (sites.Count > 0)
                            {
                                foreach (var site in sites)
                                {
                                    // char.Parse needs exactly one character, so a site like "ST"
                                    // throws and is reported by the catch as a parse failure.
                                    var tempOutputModif = new Modification(tempName, tempName, modif.massDiff, 0, char.Parse(site), modif.fix, new double[] { }, modif.nterm, modif.cterm, 0, modif.protein, false);
                                    _settings.SelectedModifications.Add(tempOutputModif);
                                }
                            }
                            else
                            {
                                var tempOutputModif = new Modification(tempName, tempName, modif.massDiff, 0, ' ', modif.fix, new double[] { }, modif.nterm, modif.cterm, 0, modif.protein, false);
                                _settings.SelectedModifications.Add(tempOutputModif);
                            }
                        }
                        else
                        {
                            // Without a delta mass this is an error. The message rebuilds the name
                            // from only the unmatched sites, e.g. "Phospho(Y)".
                            string tempModif = tempName;
                            if (sites.Count > 0)
                                tempModif += "(";
                            for (int i = 0; i < sites.Count; i++)
                            {
                                tempModif += sites[i];
                                if (i < sites.Count - 1)
                                    tempModif += ",";
                            }
                            if (sites.Count > 0)
                                tempModif += ")";

                            // nameFound tells apart a known name whose residue or terminal flags
                            // did not match from a name that is not in unimod at all.
                            if (nameFound)
                                _helper.WriteMessage("Modification site not found for modification " + tempModif + ". Are you missing an amino acid or a terminal attribute? If not, please add a self-defined modification");
                            else
                                _helper.WriteMessage("Cannot find modification " + tempModif + ". Please add a self-defined modification");
                            return false;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Catches exceptions from the name splitting and char.Parse above, and fails
                    // the whole selection.
                    _helper.WriteMessage("Cannot parse modification " + modif.name);
                    _helper.WriteMessage(exc.ToString(), false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a copy of the settings file to searchSettingsOutputFileName, with search_call,
        /// version, spectrumfiles and databasefiles elements inserted just before the
        /// search_settings element. The same text is sent to the helper as a message.
        /// </summary>
        public void WriteSearchSettingsFile(string settingsFileName, string[] args, string searchSettingsOutputFileName,
            List<string> specFiles, List<string> dbFiles)
        {
            var outputFile = new StringBuilder();
            // The file is read as plain text, so comments and formatting are copied unchanged.
            var reader = new StreamReader(settingsFileName);
            var labelsSettingsOutFile = reader.ReadToEnd();
            reader.Close();

            // Needs the exact text "<search_settings>". Without it, IndexOf returns -1 and
            // Substring(0, -1) throws before anything is written.
            var index = labelsSettingsOutFile.IndexOf("<search_settings>");

            _helper.WriteMessage("", false);

            using var writer = new StreamWriter(searchSettingsOutputFileName);
            // Everything before the tag goes out first, and outputFile is built alongside so that
            // the message text matches the file.
            writer.Write(labelsSettingsOutFile.Substring(0, index));
            outputFile.Append(labelsSettingsOutFile.Substring(0, index));
            var tempStrBuilder = new StringBuilder();
            // The command line is rebuilt from the arguments behind a fixed program name, e.g.
            // args "-s" and "a.mgf" give "MSAmanda.exe -s a.mgf ".
            tempStrBuilder.Append("<search_call>MSAmanda.exe ");
            tempStrBuilder.Append(GetArgsFromCall(args));
            tempStrBuilder.Append("</search_call>");
            tempStrBuilder.Append("\n");
            tempStrBuilder.Append("  <version>");
            // The version is read from the running assembly's metadata.
            tempStrBuilder.Append(Assembly.GetExecutingAssembly().GetName().Version);
            tempStrBuilder.Append("</version>");
            tempStrBuilder.Append("\n");

            tempStrBuilder.Append("  <spectrumfiles>");
            tempStrBuilder.Append("\n");
            // One element per file in the order given. The paths are written as they are, without
            // XML escaping.
            foreach (string specFile in specFiles)
            {
                tempStrBuilder.Append("    <spectrumfile>");
                tempStrBuilder.Append(specFile);
                tempStrBuilder.Append("</spectrumfile>");
                tempStrBuilder.Append("\n");
            }
            tempStrBuilder.Append("  </spectrumfiles>");
            tempStrBuilder.Append("\n");
            tempStrBuilder.Append("  <databasefiles>");
            tempStrBuilder.Append("\n");
            foreach (string dbFile in dbFiles)
            {
                tempStrBuilder.Append("    <databasefile>");
                tempStrBuilder.Append(dbFile);
                tempStrBuilder.Append("</databasefile>");
                tempStrBuilder.Append("\n");
            }
            tempStrBuilder.Append("  </databasefiles>");
            tempStrBuilder.Append("\n");

            // WriteLine adds a newline after the block, and the extra "\n" appended to outputFile
            // mirrors it.
            writer.WriteLine(tempStrBuilder.ToString());
            outputFile.Append(tempStrBuilder);
            outputFile.Append("\n");
            // Indents the search_settings tag, whose original leading white space stayed with the
            // first part.
            writer.Write("  ");
            writer.Write(labelsSettingsOutFile.Substring(index));
            outputFile.Append(labelsSettingsOutFile.Substring(index));
            // The whole resulting file text is also passed to the helper.
            _helper.WriteMessage(outputFile.ToString(), false);
            _helper.WriteMessage("", false);
            writer.Close();

        }

        /// <summary>
        /// Joins the arguments with a space after each one, so the result ends in a space, and an
        /// empty array gives the empty string. Arguments containing spaces are not quoted.
        /// </summary>
        private string GetArgsFromCall(string[] args)
        {
            return args.Aggregate(String.Empty, (current, t) => current + t + " ");
        }
    }
}
