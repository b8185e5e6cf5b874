/*
 * Provides shared services for the command line search: a monthly log file, loading a FASTA
 * database into numbered identifier, sequence and protein tables, and caching those tables on disk
 * under names hashed from the FASTA path. It also reads instrument names from XML and parses
 * numbers leniently. InitLogWriter must run before any logging or FASTA reading, because
 * ReadInFasta reports sequence errors through WriteMessage. CheckForMappingFile fills the three
 * per-instance dictionaries through ReadInFasta and writes them with SaveFastaMap and
 * SaveMappingFile; GetMappingFile reads the binary id map back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using MSAmanda.Utils;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Globalization;

namespace MSAmanda.CommandLine
{
    class MSHelper
    {
        /// <summary>
        /// Name suffixes that keep target and decoy cache files of the same FASTA path apart.
        /// </summary>
        private string _mapAdditive = "_map";
        private string _decoyAdditive = "_decoy_map";
        private const string IdentifierRev = "REV_";
        private const string _logSubDirName = "Logs";

        /// <summary>
        /// Static, so every MSHelper instance writes to the one log opened last; InitLogWriter
        /// replaces it without closing an earlier writer.
        /// </summary>
        private static StreamWriter _logFileWriter = null;

        /// <summary>
        /// The three tables share keys: entry n of the FASTA file gets key n in all of them,
        /// starting at 1.
        /// </summary>
        private Dictionary<int, string> _identifierMapping;
        private Dictionary<int, string> _fastaMap;
        private Dictionary<int, ProteinDB> _proteins;


        #region logfile io
        /// <summary>
        /// Opens or creates the Logs subfolder of baseDir and the month's log file, which is
        /// appended to rather than overwritten.
        /// </summary>
        public void InitLogWriter(string baseDir)
        {
            var folder = Path.Combine(baseDir, _logSubDirName);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var today = DateTime.Today;
            // The name carries only year and month, so all runs within one calendar month share
            // one log file.
            var filename = "MSAmanda_" + today.ToString("yyyy-MM") + ".log";

            _logFileWriter = new StreamWriter(Path.Combine(folder, filename), append: true);
        }

        /// <summary>
        /// Closing flushes buffered text; any later WriteMessage or WriteEmptyLine throws because
        /// the writer is disposed.
        /// </summary>
        public void CloseLogWriter()
        {
            _logFileWriter.Close();
        }

        /// <summary>
        /// The console line is optional, but the log always gets the message, prefixed with the
        /// current time in the current culture's format.
        /// </summary>
        public void WriteMessage(string message, bool consoleOutput = true)
        {
            if (consoleOutput)
            {
                Console.WriteLine(message);
            }
            _logFileWriter.Write(DateTime.Now.ToString() + " ");
            _logFileWriter.WriteLine(message);
        }

        /// <summary>
        /// The "\n" plus WriteLine's own line break leaves two line breaks in the log and nothing
        /// on the console.
        /// </summary>
        public void WriteEmptyLine()
        {
            _logFileWriter.WriteLine("\n");
        }
        #endregion

        #region fasta files
        /// <summary>
        /// Always reads the FASTA file and hands the protein table to the optional parser, but
        /// rewrites the cache files only when one of them is missing or the map FASTA is older than
        /// the FASTA file. The id map file's own timestamp is not checked.
        /// </summary>
        public void CheckForMappingFile(string fastaFileName, string fastaMapFile, string mappingFile,
            OutputMzid parser = null, bool isDecoy = false)
        {
            // Read before parsing so the comparison uses the FASTA file's state as of this call.
            var fastaDate = File.GetLastWriteTime(fastaFileName);

            ReadInFasta(fastaFileName, isDecoy);
            parser?.CreateDbSequences(_proteins, fastaFileName, isDecoy);
            
            if ((!File.Exists(fastaMapFile)) || (!File.Exists(mappingFile)) ||
                (File.GetLastWriteTime(fastaMapFile) < fastaDate))
            {
                SaveFastaMap(fastaMapFile);
                SaveMappingFile(mappingFile);
            }
        }

        /// <summary>
        /// Reads the format SaveMappingFile writes: an Int32 count, then count pairs of Int32 key
        /// and length-prefixed UTF-8 string. A repeated key makes Add throw, and a file shorter
        /// than its count makes the reader throw at end of stream.
        /// </summary>
        public Dictionary<int, string> GetMappingFile(string mappingFile)
        {
            var file = new FileInfo(mappingFile);
            Dictionary<int, string> map;

            using (var fs = file.OpenRead())
            using (var reader = new BinaryReader(fs, Encoding.UTF8))
            {
                var count = reader.ReadInt32();
                map = new Dictionary<int, string>();
                for (int i = 0; i < count; i++)
                {
                    var key = reader.ReadInt32();
                    map.Add(key, reader.ReadString());
                }
            }

            return map;
        }

        /// <summary>
        /// Writes each sequence as a one-line FASTA entry whose header is its numeric key, such as
        /// "&gt;1" followed by the sequence, overwriting any existing file.
        /// </summary>
        private void SaveFastaMap(string fastaMapFile)
        {
            using (StreamWriter tw = new StreamWriter(fastaMapFile, false))
            {
                foreach (var key in _fastaMap.Keys)
                {
                    tw.WriteLine(">" + key);
                    tw.WriteLine(_fastaMap[key]);
                }
            }
        }

        /// <summary>
        /// Null identifiers are written as empty strings so that every pair keeps the
        /// key-then-string layout GetMappingFile expects.
        /// </summary>
        private void SaveMappingFile(string mappingFile)
        {
            var file = new FileInfo(mappingFile);
            using (var fs = file.Create())
            using (var writer = new BinaryWriter(fs, Encoding.UTF8))
            {
                writer.Write(_identifierMapping.Count);
                foreach (var pair in _identifierMapping)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value ?? string.Empty);
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Parses a FASTA file into the three keyed tables, replacing whatever an earlier call
        /// loaded. Decoy mode prefixes identifiers and reverses sequences. The reader is closed
        /// even when parsing throws.
        /// </summary>
        private void ReadInFasta(string fastaFileName, bool isDecoy = false)
        {
            var streamReader = new StreamReader(fastaFileName);
            try
            {
                _proteins = new Dictionary<int, ProteinDB>();
                _identifierMapping = new Dictionary<int, string>();
                _fastaMap = new Dictionary<int, string>();

                var line = "";
                var currentSequence = "";
                var currentIdent = "";
                // Only entries that are accepted consume a number, so keys run from 1 to n without
                // gaps.
                var identCounter = 1;
                while ((line = streamReader.ReadLine()) != null)
                {
                    // A header closes the entry collected so far; a header with no sequence lines
                    // after it is dropped, and the next header replaces its identifier.
                    if (line.StartsWith(">"))
                    {
                        // new sequence starts, add the read in sequence to the db
                        if (!string.IsNullOrWhiteSpace(currentSequence))
                        {
                            // The sequence is already uppercase, so this fails on digits, spaces,
                            // '*' or any other letter outside the set; for example "PEPTIDE*"
                            // fails.
                            if (Regex.IsMatch(currentSequence, "[^ARNDCEQGHILKMFPSTUWYVXBZJOU]"))
                            {
                                var msg = new StringBuilder("Cannot parse ");
                                if (isDecoy)
                                {
                                    msg.Append("decoy ");
                                }
                                msg.Append("fasta file at identifier " + currentIdent + ". Sequence error. ");
                                WriteMessage(msg.ToString(), true);

                                currentSequence = string.Empty;
                                currentIdent = string.Empty;

                                // Reading stops at the first bad sequence: entries already added
                                // stay, this one is not added, and the final block sees an empty
                                // sequence and adds nothing more.
                                break;
                            }

                            // The decoy change happens after validation, so the check runs on the
                            // sequence as read.
                            if (isDecoy)
                            {
                                currentIdent = GetIdentifierForDecoy(currentIdent);
                                currentSequence = ReverseSequence(currentSequence);
                            }

                            _identifierMapping.Add(identCounter, currentIdent);
                            _fastaMap.Add(identCounter, currentSequence);
                            _proteins.Add(identCounter, new ProteinDB(currentIdent, currentSequence, fastaFileName));
                            currentSequence = "";
                            identCounter++;
                        }

                        // The identifier runs from after '>' to the first space or '|'. If that
                        // token has no digit, it grows to the next separator, separators included.
                        // For ">sp|P12345|NAME desc", "sp" has no digit, so it grows to
                        // "sp|P12345" and stops.
                        var index = line.IndexOfAny(new char[] { ' ', '|' }, 0);
                        if (index == -1)
                        {
                            currentIdent = line.Substring(1);
                        }
                        else
                        {
                            currentIdent = line.Substring(1, index - 1);
                            var containsNum = currentIdent.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                            while (containsNum == -1)
                            {
                                index = line.IndexOfAny(new char[] { ' ', '|' }, index + 1);
                                if (index == -1)
                                {
                                    currentIdent = line.Substring(1);
                                    break;
                                }

                                currentIdent = line.Substring(1, index - 1);
                                containsNum = currentIdent.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                            }
                        }
                    }
                    else
                    {
                        // Sequence lines are uppercased and joined without separators. Lines
                        // before the first header become an entry with an empty identifier.
                        currentSequence += line.ToUpper();
                    }
                }

                // add the last one
                if (!string.IsNullOrWhiteSpace(currentSequence))
                {
                    // At end of file a bad sequence is only logged and left out; there is nothing
                    // left to stop reading.
                    if (Regex.IsMatch(currentSequence, "[^ARNDCEQGHILKMFPSTUWYVXBZJOU]"))
                    {
                        var msg = new StringBuilder("Cannot parse ");
                        if (isDecoy)
                        {
                            msg.Append("decoy ");
                        }
                        msg.Append("fasta file at identifier " + currentIdent + ". Sequence error. ");
                        WriteMessage(msg.ToString(), true);
                    }
                    else
                    {
                        if (isDecoy)
                        {
                            currentIdent = GetIdentifierForDecoy(currentIdent);
                            currentSequence = ReverseSequence(currentSequence);
                        }

                        _identifierMapping.Add(identCounter, currentIdent);
                        _fastaMap.Add(identCounter, currentSequence);
                        _proteins.Add(identCounter, new ProteinDB(currentIdent, currentSequence, fastaFileName));
                        currentSequence = "";
                        identCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs a generic message and rethrows, so the caller still sees the failure.
                WriteMessage("Fasta file error", true);
                throw ex;
            }
            finally
            {
                streamReader.Close();
            }
        }

        /// <summary>
        /// For example "P12345" becomes "REV_P12345".
        /// </summary>
        private string GetIdentifierForDecoy(string ident)
        {
            return IdentifierRev + ident;
        }

        /// <summary>
        /// Reverses by UTF-16 char, so "PEPTIDE" becomes "EDITPEP".
        /// </summary>
        private string ReverseSequence(string seq)
        {
            char[] charArray = seq.ToCharArray();
            System.Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// The name comes from the hash of the path text, so the same path string always maps to
        /// the same file, while a differently spelled path to the same file gives another name. The
        /// result looks like "&lt;guid&gt;_map.fasta" or "&lt;guid&gt;_decoy_map.fasta".
        /// </summary>
        public string GetFastaMapFileName(string folder, string fastaFileName, bool isDecoy = false)
        {
            var filename = StringToGUID(fastaFileName).ToString();
            filename += isDecoy ? _decoyAdditive : _mapAdditive;
            filename += MSConstants.FastaEnding;

            return Path.Combine(folder, filename);
        }

        /// <summary>
        /// Same hashed name as the map FASTA, with an ".idmap" extension for the binary id map.
        /// </summary>
        public string GetFastaMappingFileName(string folder, string fastaFileName, bool isDecoy = false)
        {
            var filename = StringToGUID(fastaFileName).ToString();
            filename += isDecoy ? _decoyAdditive : _mapAdditive;
            filename += ".idmap";

            return Path.Combine(folder, filename);
        }
        #endregion

        /// <summary>
        /// MD5 yields exactly 16 bytes, which is the length the Guid byte constructor needs. The
        /// Guid constructor reorders the first three groups, so the text is not the hash's hex in
        /// byte order. The bytes hashed depend on Encoding.Default.
        /// </summary>
        public string StringToGUID(string value)
        {
            MD5 md5Hasher = MD5.Create();
            var hashed = md5Hasher.ComputeHash(Encoding.Default.GetBytes(value));
            var ivalue = new Guid(hashed);
            return ivalue.ToString();
        }

        /// <summary>
        /// Collects the value of every "name" attribute on any element named "setting", in document
        /// order, and throws when the file does not exist.
        /// </summary>
        public string[] InitializeInstruments(string instrumentsFile)
        {
            var instruments = new List<string>();
            if (!File.Exists(instrumentsFile))
            {
                throw new Exception("Cannot find file " + instrumentsFile);
            }
            var reader = new XmlTextReader(instrumentsFile);
            // With no resolver, external DTDs and entities are not fetched while reading.
            reader.XmlResolver = null;

            try
            {
                while (reader.Read())
                {
                    // End tags also match this name, but they have no attributes, so no names are
                    // added twice.
                    if (reader.Name.Equals("setting"))
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.Name.Equals("name"))
                            {
                                instruments.Add(reader.Value);
                            }
                        }
                    }
                }
            }
            finally
            {
                reader.Close();
            }
            return instruments.ToArray();
        }

        /// <summary>
        /// The charge is narrowed to short to fit the centroid's Charge property.
        /// </summary>
        public AMassCentroid GenerateFragmentPeak(double position, double intensity, int charge)
        {
            var centroid = new AMassCentroid()
            {
                Position = position,
                Intensity = intensity,
                Charge = (short)charge
            };

            return centroid;
        }

        /// <summary>
        /// Returns -1 for null, empty or unparsable text, so a real value of -1 cannot be told
        /// apart from a failure.
        /// </summary>
        public double GetDoubleFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            try
            {
                double value;
                // Text with a period is parsed with invariant rules. Otherwise commas become the
                // current culture's separator, so in an en-US culture "2,5" becomes "2.5" and
                // parses as 2.5.
                if (text.Contains("."))
                {
                    value = double.Parse(text, CultureInfo.InvariantCulture);
                }
                else
                {
                    value = double.Parse(ReplaceDecimalSeperator(text));
                }
                return value;
            }
            catch (Exception)
            {
                return -1;
            }

        }

        /// <summary>
        /// Parses with the current culture and returns -1 for empty or invalid input or on
        /// overflow, the same sentinel as GetDoubleFromString.
        /// </summary>
        public int GetIntFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            try
            {
                return int.Parse(text);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Both comma and period become the current decimal separator, so text using one of them as
        /// a thousands separator ends up with two decimal separators.
        /// </summary>
        public string ReplaceDecimalSeperator(string toReplace)
        {
            return toReplace.Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                            .Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
        }
    }
}
