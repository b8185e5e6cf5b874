/*
 * Runs one search: ParseSettings must come first, because it sets _settings and, for mzIdentML
 * output, _mzid, which PerformSearch then uses. PerformSearch prepares the target map and, if
 * decoys are enabled, the decoy map. For each spectrum file it reads spectra in batches and
 * searches each batch against every protein of each map. Target and decoy results can compete
 * before they are written. Only one writer exists per run: _mzid is created only for mzIdentML
 * output and csv only otherwise, so the null-conditional calls skip the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MSAmanda.CommandLine;
using MSAmanda.Core;
using MSAmanda.Utils;

namespace MSAmanda.Search
{
    /// <summary>
    /// Joins settings, database, spectrum readers, search engine and output writers for one run.
    /// </summary>
    class MSAmandaSearch
    {
        private readonly MSHelper _helper;
        private readonly string _baseDir;
        private readonly OutputParameters _outputParameters;
        private Settings _settings;
        private OutputMzid _mzid;

        public MSAmandaSearch(MSHelper helper, string baseDir, OutputParameters outputParameters)
        {
            _helper = helper;
            _baseDir = baseDir;
            _outputParameters = outputParameters;
        }

        /// <summary>
        /// Parses the settings file and the files it names; on success writes the copy of the
        /// settings with call, version, spectrum and database files.
        /// </summary>
        public bool ParseSettings(string settingsFile, string[] args)
        {
            _settings = new Settings();
            if (_outputParameters.IsMzOutput)
            {
                // For mzIdentML output, _settings becomes the object returned by _mzid.Settings,
                // so the parser below fills that object rather than the fresh one created above.
                _mzid = new OutputMzid(_baseDir);
                _settings = _mzid.Settings;
            }

            var settingsReader = new SettingsFile(_helper);
            // On failure the settings copy is not written, and _settings may be left partly
            // filled.
            if (!settingsReader.ParseAllSettings(settingsFile, _settings, _outputParameters.IsMzOutput, _mzid))
            {
                return false;
            }

            settingsReader.WriteSearchSettingsFile(settingsFile, args, _outputParameters.SearchSettingsFilename,
                _outputParameters.SpectraFiles, _outputParameters.FastaFiles);
            return true;
        }

        /// <summary>
        /// Writes or reuses the map files of the database (and of its reversed decoy), then
        /// searches every spectrum file batch by batch and writes one output per file.
        /// </summary>
        public void PerformSearch(string dbFile)
        {
            // The check ignores case because of ToUpper, so "default" or "Default" also puts the
            // map files in the base directory.
            var dataFolder = _settings.FolderName.ToUpper() == "DEFAULT" ? _baseDir : _settings.FolderName;
            var targetMap = PrepareDatabase(dataFolder, dbFile, false, out var targetIdentifiers);
            Dictionary<int, string> decoyIdentifiers = null;
            // decoyIdentifiers is declared beforehand so that it stays null when no decoy database
            // is generated; a null decoyMap turns off every decoy step below.
            var decoyMap = _settings.GenerateDecoyDb ? PrepareDatabase(dataFolder, dbFile, true, out decoyIdentifiers) : null;

            foreach (var spectrumFile in _outputParameters.SpectraFiles)
            {
                var outputFile = _outputParameters.GetOutputfilename(spectrumFile);
                _helper.WriteMessage("Searching " + spectrumFile);
                var csv = _outputParameters.IsMzOutput ? null : new OutputCsv();
                csv?.InitCsvWriter(outputFile, _settings.ChemicalData.UseMonoisotopicMass, spectrumFile, _outputParameters.IsFolder);
                csv?.WriteHeader();
                _mzid?.CreateSpectraInputsNode(spectrumFile);

                var totalSpectra = 0;
                // Only files with the MGF ending, in any case, go to MgfParser; every other file
                // is read as mzML.
                using (IParserInput reader = spectrumFile.EndsWith(MSConstants.SpectraEndingMgf, StringComparison.OrdinalIgnoreCase)
                           ? new MgfParser(spectrumFile, _helper)
                           : new MzMlParser(spectrumFile, _helper))
                {
                    while (reader.ReaderIsActiveAndNotEOF())
                    {
                        var spectra = reader.ParseNextSpectra(_settings.LoadedSpectraAtOnce, out var parsed);
                        // The per-file sum is passed to GenerateMzIdentMl after the reader closes.
                        totalSpectra += parsed;
                        var target = Search(spectra, targetMap, dbFile);
                        // Each spectrum batch is searched separately against each map, so the map
                        // files are read again for every batch.
                        var decoy = decoyMap == null ? null : Search(spectra, decoyMap, dbFile);
                        if (decoy != null && !_settings.ReportBothBestHitsForTD)
                        {
                            // The competition runs before anything is written, so the writers
                            // below receive the competed results; with ReportBothBestHitsForTD
                            // both best hits stay as searched.
                            SpectraSearch.CompeteTargetDecoy(target, decoy);
                        }

                        var fileName = Path.GetFileName(spectrumFile);
                        csv?.WriteResults(target, targetIdentifiers, reader.SpectTitleMap, fileName);
                        _mzid?.WriteResults(target, targetIdentifiers, reader.SpectTitleMap);
                        if (decoy != null)
                        {
                            csv?.WriteResults(decoy, decoyIdentifiers, reader.SpectTitleMap, fileName, true);
                            _mzid?.WriteResults(decoy, decoyIdentifiers, reader.SpectTitleMap, true);
                        }
                        _helper.WriteMessage(totalSpectra + " spectra searched");
                    }
                }

                // The CSV writer belongs to one spectrum file, while the mzIdentML writer spans
                // all files and is disposed only after the loop.
                csv?.Dispose();
                _mzid?.GenerateMzIdentMl(outputFile, totalSpectra);
                _helper.WriteMessage("Results written to " + outputFile);
            }
            _mzid?.Dispose();
        }

        /// <summary>
        /// Writes or reuses the map files; returns the name of the sequence map file and gives the
        /// protein identifiers by map key.
        /// </summary>
        private string PrepareDatabase(string dataFolder, string dbFile, bool isDecoy, out Dictionary<int, string> identifiers)
        {
            var mapFile = _helper.GetFastaMapFileName(dataFolder, dbFile, isDecoy);
            var mappingFile = _helper.GetFastaMappingFileName(dataFolder, dbFile, isDecoy);
            // This comes before GetMappingFile, which reads the identifier file that the check
            // produces or keeps.
            _helper.CheckForMappingFile(dbFile, mapFile, mappingFile, _mzid, isDecoy);
            identifiers = _helper.GetMappingFile(mappingFile);
            return mapFile;
        }

        /// <summary>
        /// Searches the spectra against the proteins of the map file, LoadedProteinsAtOnce at a
        /// time, and merges the hits of all protein batches.
        /// </summary>
        private Dictionary<int, SpectrumMatchesResultCollection> Search(List<Spectrum> spectra, string mapFile, string dbFile)
        {
            var search = new SpectraSearch(_settings, spectra, dbFile);
            var proteins = new Dictionary<int, string>();
            var key = 0;
            foreach (var line in File.ReadLines(mapFile))
            {
                if (line.StartsWith(">"))
                {
                    // Batches are flushed when a new header arrives and the batch is already full.
                    // For example, with LoadedProteinsAtOnce 1000, the 1001st header triggers a
                    // search of the first 1000 proteins.
                    if (proteins.Count == _settings.LoadedProteinsAtOnce)
                    {
                        search.SearchProteins(proteins);
                        proteins.Clear();
                    }
                    // The text after ">" must be an integer, or int.Parse throws; that integer is
                    // the protein's map key.
                    key = int.Parse(line.Substring(1));
                }
                else
                {
                    // Each sequence is expected on one line; a second line under the same header
                    // would replace the first.
                    proteins[key] = line;
                }
            }
            // Searches the proteins left over after the last full batch.
            search.SearchProteins(proteins);
            // The single SpectraSearch object has collected hits across all protein batches, so
            // its results cover the whole map.
            return search.GetResults();
        }
    }
}
