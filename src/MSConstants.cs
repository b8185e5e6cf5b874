/*
 * Gathers the fixed strings the command line tool uses to name files, write mzIdentML with
 * controlled-vocabulary accessions, and read mzML elements and attributes. It also holds the list
 * of accepted option flags and a dictionary extension for reverse lookups. That extension returns
 * AccNotFound when no value matches, so that constant doubles as a lookup result.
 */
using System.Collections.Generic;

namespace MSAmanda.CommandLine
{
    internal static class MSConstants
    {
        public const char LinuxSeparator = '/';

        public const string ActiveFolder = ".";

        // Filename endings
        public const string FileEndingXml = ".xml";
        public const string FileEndingCsv = ".csv";
        /// <summary>
        /// The ending spans two dots, so OutputParameters only treats a name as mzid output when it
        /// ends in the full ".mzid.gz".
        /// </summary>
        public const string FileEndingMzid = ".mzid.gz";
        /// <summary>
        /// These suffixes go between the base name and the extension, giving names such as
        /// "run1_settings.xml" and "run1_output.csv".
        /// </summary>
        public const string FileSuffixSettings = "_settings";
        public const string FileSuffixOutput = "_output";
        public const string SpectraEndingMgf = ".mgf";
        public const string SpectraEndingMzml = ".mzml";
        public const string FastaEnding = ".fasta";
        public const string FastaCombinedPrefix = "MSAmanda_combined_";

        // Mzid filenames
        public const string FilenameDbSequences = "dbSeq.xml";
        public const string FolderpathPeptides = "Pep";
        public const string FolderpathSpec = "Spec";
        public const string FilepathPeptides = "pepS";
        public const string FilepathSpec = "spec.xml";

        // MzIdentML
        public const string MzIdentMlId = "";
        public const string MzIdentMlVersion = "1.2.0";

        // PSI-MS CV
        public const string PsiMsId = "PSI-MS";
        public const string PsiMsFullname = "Proteomics Standards Initiative Mass Spectrometry Vocabularies";
        public const string PsiMsUri = "https://raw.githubusercontent.com/HUPO-PSI/psi-ms-CV/master/psi-ms.obo";
        public const string PsiMsVersion = "4.0.16";

        // UNIMOD
        public const string UnimodId = "UNIMOD";
        public const string UnimodUri = "http://www.unimod.org/obo/unimod.obo";

        // UO
        public const string UoId = "UO";
        public const string UoFullName = "UNIT-ONTOLOGY";
        public const string UoUri = "http://obo.cvs.sourceforge.net/viewvc/obo/obo/ontology/phenotype/unit.obo";

        /// <summary>
        /// FindKeyByValue returns this when nothing matches, so callers cannot tell a miss from a
        /// dictionary key that is literally "not found".
        /// </summary>
        public const string AccNotFound = "not found";

        // Analysis Software
        public const string AnalysisSwId = "MSAmanda";
        public const string AnalysisSwUri = "http://software.example/?goto=msamanda";
        public const string SoftwareName = "Amanda";
        /// <summary>
        /// Each accession below is paired with the readable name constant beside it, and the two
        /// are meant to be written together, so change them as a pair.
        /// </summary>
        public const string SoftwareAccession = "MS:1002336";

        // FASTA files
        public const string FastaFileAccession = "MS:1001348";
        public const string FastaFilename = "FASTA format";

        // Search DB
        public const string SearchDBAccession = "MS:1001073";
        public const string DecoyDbAccession = "MS:1001195";
        public const string DecoyName = "decoy DB type reverse";

        // Spectra files
        public const string SpectraAccession = "MS:1000774";
        public const string SpectraName = "multiple peak list nativeID format";
        public const string SpectraFileAccession = "MS:1001062";
        public const string SpectraFilename = "Mascot MGF format";

        // Identifications
        public const string MsMsSearchName = "ms-ms search";
        public const string MsMsSearchAccession = "MS:1001083";
        public const string NoThresholdName = "no threshold";
        public const string NoThresholdAccession = "MS:1001494";
        public const string ProteinDescAccession = "MS:1001088";
        public const string ProteinDescName = "protein description";
        public const string SpecTitleAccession = "MS:1000796";
        public const string SpecTitleName = "spectrum title";
        public const string RtAccession = "MS:1000894";
        public const string RtName = "retention time";
        public const string RtUnitAccession = "UO:0000010";
        public const string RtUnitName = "second";
        public const string AmandaScoreAccession = "MS:1002319";
        public const string AmandaScoreName = "Amanda:AmandaScore";
        public const string SpecIdentProtocol = "SIP";
        public const string MatchedPeaksAccession = "MS:1001121";
        public const string MatchedPeaksName = "number of matched peaks";

        // Identifiers
        public const string SearchDBPrefix = "SearchDB_";
        /// <summary>
        /// Unlike the other prefixes, this one already carries its numeric part and does not end in
        /// the separator.
        /// </summary>
        public const string SpectraPrefix = "SD_1";
        public const string SpecIdentResultPrefix = "SIR_";
        public const string SpecIdentDecoyResultPrefix = "SIRD_";
        public const string SpecItemIdPrefix = "SII_0_";
        public const string DbSeqPrefix = "DBSeq_";
        /// <summary>
        /// Joins the parts of a composite identifier, for example a prefix, a number and a further
        /// number.
        /// </summary>
        public const string MsSeparator = "_";
        public const string SpectrumIdentificationIdPrefix = "SI_";
        public const string SpectrumIdentificationListRef = "SIL_1";

        // Modification
        public const string AccUnknownModif = "MS:1001460";
        public const string AccNterm = "MS:1001189";
        public const string AccCterm = "MS:1001190";
        public const string AccProtNterm = "MS:1002057";
        public const string AccProtCterm = "MS:1002058";

        // Tolerance
        public const string ToleranceUpperString = "plus";
        public const string ToleranceUpperAcc = "MS:1001412";
        public const string ToleranceLowerString = "minus";
        public const string ToleranceLowerAcc = "MS:1001413";
        /// <summary>
        /// A full term is P1 plus a direction word plus P2, so ToleranceValueStringP1 +
        /// ToleranceUpperString + ToleranceValueStringP2 gives "search tolerance plus value".
        /// </summary>
        public const string ToleranceValueStringP1 = "search tolerance ";
        public const string ToleranceValueStringP2 = " value";
        public const string UnitNameDa = "dalton";
        public const string AccDa = "UO:0000221";
        public const string UnitNameMmu = "milli";
        public const string AccMmu = "UO:0010009";
        public const string UnitNamePpm = "parts per million";
        public const string AccPpm = "UO:0000169";

        // XML-Elements
        public const string SpectrumElement = "spectrum";
        public const string CvParamElement = "cvParam";
        public const string BinaryDataArrayElement = "binaryDataArray";
        public const string PrecursorElement = "precursor";
        public const string BinaryElement = "binary";

        // XML-Attributes
        public const string IndexAttribute = "index";
        public const string IdAttribute = "id";
        public const string AccessionAttribute = "accession";
        public const string ValueAttribute = "value";
        public const string UnitAccessionAttribute = "unitAccession";
        public const string SpectrumRefAttribute = "spectrumRef";

        // CvParam-Accessions
        public const string MSLevel = "MS:1000511";
        public const string MsRt = "MS:1000016";
        public const string MsMOverZ = "MS:1000744";
        public const string MsCharge = "MS:1000041";
        public const string MsTitle = "MS:1000796";
        public const string MsIsolationWindow = "MS:1000023";
        public const string MsMzArray = "MS:1000514";
        public const string MsIntensityArray = "MS:1000515";

        /// <summary>
        /// These accessions mark the numeric precision and the compression of a binaryDataArray in
        /// mzML.
        /// </summary>
        public const string Ms32Bit = "MS:1000521";
        public const string Ms64Bit = "MS:1000523";
        public const string MsZLibCompression = "MS:1000574";
        public const string MsNoCompression = "MS:1000576";

        public const string UOMilliSecond = "UO:0000028";
        public const string UOMinute = "UO:0000031";

        // Mgf Header Line
        public const string SpectrumIndex = "index=";

        /// <summary>
        /// The reference is readonly but the list itself can still be changed at run time.
        /// </summary>
        public static readonly List<string> ParamList = new List<string> { "-s", "-d", "-e", "-f", "-o" };
    }

    /// <summary>
    /// Extension methods on string dictionaries.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// Scans the pairs in enumeration order and returns the key of the first value that equals
        /// val, ignoring case under the current culture. For {"UO:1": "Dalton"} and "dalton" it
        /// returns "UO:1". Because Equals is called on val, a null val throws, while a null value
        /// in the dictionary just fails to match.
        /// </summary>
        public static string FindKeyByValue(this IDictionary<string, string> dict, string val)
        {
            foreach (var pair in dict)
            {
                if (val.Equals(pair.Value, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return pair.Key;
                }
            }

            // Reached on an empty dictionary or when no value matches.
            return MSConstants.AccNotFound;
        }
    }
}
