/*
 * Turns command-line arguments into a validated search job and starts the search. Arguments are
 * read either as flags or by position into static fields and a shared OutputParameters instance.
 * The checks then run in a fixed order, each only if the previous one passed, because later steps
 * read state set earlier: the spectrum check sets IsFolder, which output-path setup and the
 * write-permission probe depend on. A folder of fasta files is joined into one combined file whose
 * name includes a hash of the file paths and write times, so an unchanged set reuses the existing
 * file. Failures are logged through the helper, and the log writer is closed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using MSAmanda.Search;

namespace MSAmanda.CommandLine
{
    public class MSAmandaCommandLine
    {
        /// <summary>
        /// Shared logger for all static methods; Main opens its log writer before parsing and
        /// closes it in the finally block.
        /// </summary>
        private static readonly MSHelper Helper = new MSHelper();
        private static string _baseDir = string.Empty;
        /// <summary>
        /// 2 selects mzid output and any other value is reported as csv by ShowChosenFileFormat;
        /// the integer is passed to SetOutputFileFormat unchanged.
        /// </summary>
        private static int _chooseFileFormat = 1;
        /// <summary>
        /// Single instance filled during parsing and validation (IsFolder, folder path, base name,
        /// spectra and fasta lists, DBFile) and then handed to the search.
        /// </summary>
        private static readonly OutputParameters _outputParameters = new OutputParameters();

        private static string _fileOrFoldername;
        private static string _dbFilename;
        private static string _settingsFilename;
        /// <summary>
        /// Set by ShowHelpOptions; it ends the flag-parsing loop early and makes Main skip every
        /// check and the search.
        /// </summary>
        private static bool _isHelpOption = false;

        public static void Main(string[] args)
        {
            // Fewer than three or more than ten arguments print help and return before the log
            // writer is opened, so nothing is logged.
            if (args.Length < 3 || args.Length > 10)
            {
                ShowHelpOptions();
                return;
            }

            // The base directory that holds the log is a hidden folder under the user's documents
            // on Linux and macOS, and common application data elsewhere.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".MSAmanda2.0");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".MSAmanda2.0");
            }
            else
            {
                _baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSAmanda2.0");
            }
            Helper.InitLogWriter(_baseDir);
            try
            {
                // If any argument exactly matches a known flag, flag parsing is used; otherwise
                // all arguments are read by position.
                if (MSConstants.ParamList.Any(x => args.Any(y => y == x)))
                {
                    ParseNewCall(args);
                }
                else
                {
                    ParseOldCall(args);
                }


                if (!_isHelpOption)
                {
                    // Must run before SetOutputFolder and IsUserAllowedToWriteFiles, because it
                    // sets IsFolder, which both of them read.
                    var checkFlag = CheckFileOrFolderName(_fileOrFoldername);
                    if (checkFlag)
                    {
                        SetOutputFolder();
                        // Runs after SetOutputFolder, once the folder path and base name have been
                        // filled in.
                        _outputParameters.SetSettingsFilename();
                        checkFlag = IsUserAllowedToWriteFiles();
                    }

                    if (checkFlag)
                    {
                        checkFlag = CheckSpectraFile(_fileOrFoldername);
                    }

                    if (checkFlag)
                    {
                        checkFlag = CheckFastaFile(_dbFilename);
                    }

                    if (checkFlag)
                    {
                        checkFlag = CheckSettingsFile(_settingsFilename);
                    }

                    // The search object is built whether or not the checks passed; ParseSettings
                    // also receives the raw arguments.
                    var search = new MSAmandaSearch(Helper, _baseDir, _outputParameters);
                    if (checkFlag)
                    {
                        checkFlag = search.ParseSettings(_settingsFilename, args);
                    }

                    // Printed whatever checkFlag holds; only the search call below depends on it.
                    Console.WriteLine("Perform Search");

                    if (checkFlag)
                    {
                        // DBFile is either the single fasta path or the path of the combined file
                        // written by CombineFastaFiles.
                        search.PerformSearch(_outputParameters.DBFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, the checks or the search lands here: a short notice
                // first, then the full exception text.
                Helper.WriteMessage("Search failed.", true);
                Helper.WriteMessage(ex.ToString(), false);
            }
            finally
            {
                Helper.WriteEmptyLine();
                Helper.CloseLogWriter();
            }
        }

        /// <summary>
        /// Walks the arguments left to right. Each value-taking flag consumes the next argument
        /// when CheckValue accepts it, moving i one extra step. For example, "-s a.mgf -d db.fasta
        /// -e s.xml -f 2" sets the three paths and format 2. A help flag or any unrecognised token
        /// sets _isHelpOption, which ends the loop.
        /// </summary>
        private static void ParseNewCall(string[] args)
        {
            for (var i = 0; i < args.Length && !_isHelpOption; i++)
            {
                var paramString = args[i];
                switch (paramString)
                {
                    case "-h":
                        ShowHelpOptions();
                        break;
                    case "-help":
                        ShowHelpOptions();
                        break;
                    case "-s":
                        if (CheckValue(args, i + 1, args[i]))
                        {
                            _fileOrFoldername = args[i + 1];
                            // Trailing separators are trimmed so a path to a folder ending in one
                            // still gives its last segment from Path.GetFileNameWithoutExtension
                            // instead of an empty string.
                            _fileOrFoldername = _fileOrFoldername.TrimEnd(MSConstants.LinuxSeparator);
                            i += 1;
                        }
                        break;
                    case "-d":
                        if (CheckValue(args, i + 1, args[i]))
                        {
                            _dbFilename = args[i + 1];
                            _dbFilename = _dbFilename.TrimEnd(MSConstants.LinuxSeparator);
                            i += 1;
                        }
                        break;
                    case "-e":
                        if (CheckValue(args, i + 1, args[i]))
                        {
                            _settingsFilename = args[i + 1];
                            i += 1;
                        }
                        break;
                    case "-f":
                        if (CheckValue(args, i + 1, args[i]))
                        {
                            // A non-numeric value falls back to 1 with a message. Any integer,
                            // including values other than 1 and 2, is kept as given.
                            if (!int.TryParse(args[i + 1], out var fileFormat))
                            {
                                _chooseFileFormat = 1;
                                Helper.WriteMessage($"Could not parse fileformat {args[i + 1]}, using default fileformat .csv.", true);
                            }
                            else
                            {
                                _chooseFileFormat = fileFormat;
                            }
                            // The value is consumed whether or not it parsed.
                            i += 1;
                        }
                        break;
                    case "-o":
                        if (CheckValue(args, i + 1, args[i]))
                        {
                            // The output path is split into folder and base name at once;
                            // SetOutputFolder builds on these values later.
                            GetFilepaths(args[i + 1]);
                            i += 1;
                        }
                        break;
                    // A stray value that no flag consumed also ends up here, so it prints help and
                    // stops the search.
                    default:
                        Helper.WriteMessage($"invalid parameter {args[i]} found", true);
                        ShowHelpOptions();
                        break;
                }
            }

            // The format is applied and reported only when parsing finished without showing help.
            if (!_isHelpOption)
            {
                _outputParameters.SetOutputFileFormat(_chooseFileFormat);
                ShowChosenFileFormat(_chooseFileFormat);
            }
        }

        private static void ShowChosenFileFormat(int fformat)
        {
            Helper.WriteMessage(fformat == 2 ? "Using output fileformat .mzid" : "Using output fileformat .csv", true);
        }

        private static void ShowHelpOptions()
        {
            // The flag is set first so the parsing loop and Main stop even though only console
            // output follows.
            _isHelpOption = true;
#pragma warning disable S106 // Standard outputs should not be used directly to log anything
            Console.WriteLine("MS Amanda Stand-Alone version " + Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("Old Usage: MSAmanda.exe spectrumFile proteinDatabase settings.xml [fileformat] [outputfilename]");
            Console.WriteLine("New Usage: MSAmanda.exe -s spectrumFile -d proteinDatabase -e settings.xml [-f fileformat] [-o outputfilename]");
            Console.WriteLine("Required: -s spectrumFile     single .mgf or .mzml file, or folder with multiple .mgf and .mzml files");
            Console.WriteLine("Required: -d proteinDatabase  single .fasta file or folder with multiple .fasta files, which will be combined into one");
            Console.WriteLine("Required: -e settings.xml");
            Console.WriteLine("Optional: -f fileformat       choose 1 for .csv and 2 for .mzid, default value is 1");
            Console.WriteLine("Optional: -o outputfilename   file or folder where the output should be saved, default path is location of spectrum file");
#pragma warning restore S106 // Standard outputs should not be used directly to log anything
        }

        /// <summary>
        /// A value counts as missing when the index runs past the end or the token there is itself
        /// a known flag. For "-s -d db", the -s value is reported missing and skipped, and -d is
        /// handled on the next iteration.
        /// </summary>
        private static bool CheckValue(string[] args, int index, string keyWord)
        {
            if ((args.Length <= index) || MSConstants.ParamList.Contains(args[index]))
            {
                Helper.WriteMessage($"missing value for parameter {keyWord}", true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Positions 0 to 2 are spectra, database and settings. A fourth argument is either a
        /// format number or an output name, and with five arguments the fourth is the format and
        /// the fifth the output. Main accepts up to ten arguments, but positions past the fifth are
        /// not read here.
        /// </summary>
        private static void ParseOldCall(string[] args)
        {
            _fileOrFoldername = args[0];
            _fileOrFoldername = _fileOrFoldername.TrimEnd(MSConstants.LinuxSeparator);
            _dbFilename = args[1];
            _dbFilename = _dbFilename.TrimEnd(MSConstants.LinuxSeparator);
            _settingsFilename = args[2];

            if (args.Length == 3)
            {
                _chooseFileFormat = 1;
            }

            if (args.Length == 4)
            {
                // A non-integer fourth argument is taken as the output path. "a.mgf db.fasta s.xml
                // out.csv" writes csv to out.csv, while "a.mgf db.fasta s.xml 2" selects mzid.
                if (!int.TryParse(args[3], out var fileFormat))
                {
                    GetFilepaths(args[3]);
                    _chooseFileFormat = 1;
                    Helper.WriteMessage("No fileformat choosen, using default fileformat .csv.", true);
                }
                else
                {
                    _chooseFileFormat = fileFormat;
                }
            }

            if (args.Length == 5)
            {
                if (!int.TryParse(args[3], out var fileFormat))
                {
                    _chooseFileFormat = 1;
                    Helper.WriteMessage($"Could not parse fileformat {args[3]}, using default fileformat .csv.", true);
                }
                else
                {
                    _chooseFileFormat = fileFormat;
                }
                GetFilepaths(args[4]);
            }
            _outputParameters.SetOutputFileFormat(_chooseFileFormat);
            ShowChosenFileFormat(_chooseFileFormat);
        }

        /// <summary>
        /// Without -o, output goes next to the input. For a folder input, the folder path is the
        /// input folder itself and the base name is its last segment. For a file input, the folder
        /// is the file's directory, or the active folder for a bare name like "run1.mgf" (base name
        /// "run1"). With -o "results/out.csv" and a file input, the result is folder "results" and
        /// base name "out". With a folder input, the output goes into a subfolder named after the
        /// output base name.
        /// </summary>
        private static void SetOutputFolder()
        {
            if (string.IsNullOrWhiteSpace(_outputParameters.OutputFilename))
            {
                if (_outputParameters.IsFolder)
                {
                    _outputParameters.Folderpath = _fileOrFoldername;
                    _outputParameters.FilenameWithoutExtension = Path.GetFileNameWithoutExtension(_fileOrFoldername);
                }
                else
                {
                    var folder = Path.GetDirectoryName(_fileOrFoldername);
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        folder = MSConstants.ActiveFolder;
                    }

                    _outputParameters.Folderpath = folder;
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                    _outputParameters.FilenameWithoutExtension = Path.GetFileNameWithoutExtension(_fileOrFoldername);
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                }
            }
            else
            {
                var folder = Path.GetDirectoryName(_outputParameters.OutputFilename);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = MSConstants.ActiveFolder;
                    // A bare output name is rewritten to a full path so later directory lookups on
                    // it are not empty.
                    _outputParameters.OutputFilename = Path.Combine(folder, _outputParameters.OutputFilename);
                }

                _outputParameters.Folderpath = folder;
                _outputParameters.FilenameWithoutExtension = Path.GetFileNameWithoutExtension(_outputParameters.OutputFilename);

                if (_outputParameters.IsFolder)
                {
                    _outputParameters.Folderpath = Path.Combine(folder, _outputParameters.FilenameWithoutExtension);
                }
            }

            if (_outputParameters.IsFolder)
            {
                Helper.WriteMessage($"Using output folder '{_outputParameters.Folderpath}'", true);
            }
            else
            {
                Helper.WriteMessage($"Using output filename '{_outputParameters.GetOutputfilename(_fileOrFoldername)}'", true);
            }
        }

        /// <summary>
        /// Write access is probed by creating the target directory and a randomly named
        /// one-byte-buffered file marked DeleteOnClose, so the file is removed when the using block
        /// disposes it. Any exception counts as no permission.
        /// </summary>
        private static bool IsUserAllowedToWriteFiles()
        {
            // In file mode, the probe targets the directory of the computed output file rather
            // than Folderpath.
            var path = _outputParameters.IsFolder ? _outputParameters.Folderpath : Path.GetDirectoryName(_outputParameters.GetOutputfilename(_fileOrFoldername));
            try
            {
                Directory.CreateDirectory(path);
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                Helper.WriteMessage($"Not sufficient permission for '{_outputParameters.Folderpath}'", true);
                return false;
            }
        }

        /// <summary>
        /// Splits the -o value into folder and base name. In folder mode, "out/res" gives folder
        /// path "out/res" and base name "res", and a bare "res" goes under the active folder. In
        /// file mode, "out/res.csv" gives folder "out" and base name "res".
        /// </summary>
        private static void GetFilepaths(string outputFilename)
        {
            outputFilename = outputFilename.TrimEnd(MSConstants.LinuxSeparator);
            _outputParameters.OutputFilename = outputFilename;
            if (_outputParameters.IsFolder)
            {
                var folder = Path.GetDirectoryName(outputFilename);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = MSConstants.ActiveFolder;
                }

                var filenameWithoutExtension = Path.GetFileNameWithoutExtension(outputFilename);
                var folderpath = Path.Combine(folder, filenameWithoutExtension);
                _outputParameters.Folderpath = folderpath;
                _outputParameters.FilenameWithoutExtension = filenameWithoutExtension;
            }
            else
            {
                var folder = Path.GetDirectoryName(_outputParameters.OutputFilename);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = MSConstants.ActiveFolder;
                }

                _outputParameters.Folderpath = folder;
                _outputParameters.FilenameWithoutExtension = Path.GetFileNameWithoutExtension(_outputParameters.OutputFilename);
            }
        }

        /// <summary>
        /// Rejects empty or nonexistent paths. For an existing path, IsFolder is set from the
        /// Directory attribute, which later output and spectra handling rely on.
        /// </summary>
        private static bool CheckFileOrFolderName(string fileOrFolderName)
        {
            if (string.IsNullOrWhiteSpace(fileOrFolderName))
            {
                Helper.WriteMessage("No spectrum file or folder provided", true);
                return false;
            }

            if (!File.Exists(fileOrFolderName) && !Directory.Exists(fileOrFolderName))
            {
                Helper.WriteMessage($"Cannot find spectrum file or folder '{_fileOrFoldername}'", true);
                return false;
            }

            _outputParameters.IsFolder = File.GetAttributes(_fileOrFoldername).HasFlag(FileAttributes.Directory);

            return true;
        }

        /// <summary>
        /// For a folder, only its top-level files are collected, with a case-insensitive .mgf or
        /// .mzml ending, and an empty result fails. For a single file, the extension is checked the
        /// same way, so "A.MGF" is accepted.
        /// </summary>
        private static bool CheckSpectraFile(string fileOrFolderName)
        {
            var isFolder = Directory.Exists(fileOrFolderName);
            if (isFolder)
            {
                _outputParameters.SpectraFiles.AddRange(Directory.EnumerateFiles(fileOrFolderName).Where(t =>
                    t.EndsWith(MSConstants.SpectraEndingMgf, true, System.Globalization.CultureInfo.InvariantCulture) || t.EndsWith(MSConstants.SpectraEndingMzml, true, System.Globalization.CultureInfo.InvariantCulture)));
                if (_outputParameters.SpectraFiles.Count == 0)
                {
                    Helper.WriteMessage("No .mgf or .mzml files found in folder '" + fileOrFolderName + "'", true);
                    return false;
                }
            }
            else
            {
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                if (!Path.GetExtension(fileOrFolderName).EndsWith(MSConstants.SpectraEndingMgf, true, System.Globalization.CultureInfo.InvariantCulture) &&
                    !Path.GetExtension(fileOrFolderName).EndsWith(MSConstants.SpectraEndingMzml, true, System.Globalization.CultureInfo.InvariantCulture))
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                {
                    Helper.WriteMessage("Cannot parse spectrum file: '" + fileOrFolderName + "'. Only .mgf or .mzml files are accepted!", true);
                    return false;
                }
                _outputParameters.SpectraFiles.Add(fileOrFolderName);
            }
            return true;
        }

        /// <summary>
        /// Checks run in order: empty, nonexistent, folder (handed to CombineFastaFiles),
        /// extension, then name length.
        /// </summary>
        private static bool CheckFastaFile(string dbFileName)
        {
            if (string.IsNullOrWhiteSpace(dbFileName))
            {
                Helper.WriteMessage("No database file or folder provided", true);
                return false;
            }

            if (!Directory.Exists(dbFileName) && !File.Exists(dbFileName))
            {
                var sb = new StringBuilder("Cannot find database file or folder");
                sb.Append(": ");
                sb.Append(dbFileName);
                Helper.WriteMessage(sb.ToString(), true);
                return false;
            }

            if (Directory.Exists(dbFileName))
            {
                return CombineFastaFiles(dbFileName);
            }

#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
            if (!Path.GetExtension(dbFileName).EndsWith(MSConstants.FastaEnding, true, System.Globalization.CultureInfo.InvariantCulture))
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
            {
                Helper.WriteMessage("Cannot parse database file: " + dbFileName + ". Only .fasta files are accepted!", true);
                return false;
            }

            var filenameLength = Path.GetFileNameWithoutExtension(dbFileName).Length;
            // The limit applies to the name without its extension; an 81-character base name is
            // rejected.
            if (filenameLength > 80)
            {
                Helper.WriteMessage("Cannot parse database file: " + dbFileName + ". Filename must be shorter than 80 characters!", true);
                return false;
            }


            // DBFile is assigned only if still empty, so an existing value is kept.
            if (string.IsNullOrWhiteSpace(_outputParameters.DBFile))
            {
                _outputParameters.DBFile = dbFileName;
                _outputParameters.FastaFiles.Add(dbFileName);
            }

            return true;
        }

        /// <summary>
        /// Collects top-level fasta files but skips any path containing the combined prefix, so an
        /// earlier combined file is not folded back in. Because Contains tests the whole path, a
        /// prefix in a directory name would exclude every file.
        /// </summary>
        private static bool CombineFastaFiles(string dbFoldername)
        {
            var fastaFiles = Directory.EnumerateFiles(dbFoldername).Where(t => t.EndsWith(MSConstants.FastaEnding, true, System.Globalization.CultureInfo.InvariantCulture)
                                                                               && !t.Contains(MSConstants.FastaCombinedPrefix)).ToList();
            if (!fastaFiles.Any())
            {
                Helper.WriteMessage("No .fasta files found in folder " + dbFoldername, true);
                _outputParameters.DBFile = string.Empty;
                return false;
            }

            // The name is prefix + folder name + hash + ending. For folder "db" and hash -12345,
            // the middle part is "db-12345"; a negative hash puts a minus sign in the name.
            var hashValue = GetSequenceHashCode(fastaFiles.Select(x => new FileInfo(x)));
            var dbFilename = MSConstants.FastaCombinedPrefix + Path.GetFileName(dbFoldername) + hashValue + MSConstants.FastaEnding;
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
            // The combined file is created inside the source folder.
            _outputParameters.DBFile = Path.Combine(dbFoldername, dbFilename);
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)

            // FastaFiles lists the individual source files, not the combined one.
            foreach (var fastaFile in fastaFiles)
            {
                _outputParameters.FastaFiles.Add(fastaFile);
            }

            // If a combined file with this name already exists, it is reused as is. Changing a
            // file's path or write time changes the hash and so produces a new name.
            if (!File.Exists(_outputParameters.DBFile))
            {
                Helper.WriteMessage(fastaFiles.Count + " files found in folder: " + dbFoldername + ". Files will be combined in file " + _outputParameters.DBFile, true);

                using (var fs = File.Create(_outputParameters.DBFile))
                {
                    // A newline goes after each file so the next file's first line cannot run onto
                    // the last line of a file that lacks a trailing newline.
                    var sep = Encoding.ASCII.GetBytes(Environment.NewLine);
                    foreach (var fastaFile in fastaFiles)
                    {
                        if (!fastaFile.Equals(_outputParameters.DBFile))
                        {

                            using (var openedFile = File.OpenRead(fastaFile))
                            {
                                openedFile.CopyTo(fs);
                                fs.Write(sep, 0, sep.Length);
                            }
                        }
                    }
                }
            }

            return true;
        }

        public static int GetSequenceHashCode(IEnumerable<FileInfo> sequence)
        {
            // Each file contributes (path hash * 397) XOR (write-time hash), since * binds tighter
            // than ^. XOR folding makes the result independent of file order, and two identical
            // entries would cancel out. Aggregate without a seed throws on an empty sequence;
            // CombineFastaFiles only calls this with a non-empty list.
            return sequence.Select(item => GetStableHashCode(item.FullName) * 397 ^ item.LastWriteTimeUtc.GetHashCode())
                .Aggregate((total, nextCode) => total ^ nextCode);
        }

        /// <summary>
        /// A deterministic string hash, so combined file names match across runs. The well-known
        /// string.GetHashCode can vary per process. Arithmetic wraps silently under unchecked. For
        /// "ab": 23*31+97 = 810, then 810*31+98 = 25208.
        /// </summary>
        private static int GetStableHashCode(string text)
        {
            unchecked
            {
                var hash = 23;
                foreach (var c in text)
                {
                    hash = hash * 31 + c;
                }
                return hash;
            }
        }

        /// <summary>
        /// Existence is checked first; for a null or blank name, the message omits the path. The
        /// extension is lower-cased before comparing, so ".XML" is accepted.
        /// </summary>
        private static bool CheckSettingsFile(string settingsFileName)
        {
            if (!File.Exists(settingsFileName))
            {
                var sb = new StringBuilder("Cannot find settings file");
                if (!string.IsNullOrWhiteSpace(settingsFileName))
                {
                    sb.Append(": ");
                    sb.Append(settingsFileName);
                }
                Helper.WriteMessage(sb.ToString(), true);
                return false;
            }

            if (!MSConstants.FileEndingXml.Equals(Path.GetExtension(settingsFileName).ToLower()))
            {
                Helper.WriteMessage("Cannot parse settings file: " + settingsFileName + ". Only .xml files are accepted!", true);
                return false;
            }
            return true;
        }
    }
}
