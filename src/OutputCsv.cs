/*
 * Writes search results as tab-separated text: a line with the assembly version, a column header,
 * then one line per peptide match. InitCsvWriter must be called before WriteHeader and
 * WriteResults, because both write through the writer it opens, and Dispose closes it. Results are
 * emitted in ascending spectrum-key order, and only matches in resultsFirstSearchTarget are
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MSAmanda.CommandLine
{
    internal class OutputCsv
    {
        /// <summary>
        /// Opened by InitCsvWriter and closed by Dispose; every write method needs it open.
        /// </summary>
        private StreamWriter _writer;
        /// <summary>
        /// Chooses which mass GetModificationInfo writes for each modification.
        /// </summary>
        private bool _useMonoIsotopic;

        public void InitCsvWriter(string outputFilename, bool useMonoIsotopic, string spectraName, bool isFolder = false)
        {
            // The StreamWriter path constructor creates the file or overwrites an existing one.
            _writer = new StreamWriter(outputFilename);
            _useMonoIsotopic = useMonoIsotopic;
        }

        public void Dispose()
        {
            _writer.Close();
        }

        public void WriteHeader()
        {
            _writer.WriteLine("#version: " + Assembly.GetExecutingAssembly().GetName().Version);
            // Thirteen tab-separated columns, in the same order GetResultString appends its
            // values.
            _writer.WriteLine("Scan Number\tTitle\tSequence\tModifications\tProtein Accessions\tAmanda Score\tWeighted Probability\tRank\tm/z\tCharge\tRT\tNr of matched peaks\tFilename");
        }

        public void WriteResults(Dictionary<int, SpectrumMatchesResultCollection> results, Dictionary<int, string> mappingIdentifier, Dictionary<int, string> specTitleMap, string spectrumFileName, bool isDecoy = false)
        {
            // Sorting by key gives a stable output order. Spectra with no first-search target
            // matches produce no lines.
            foreach (var kvp in results.OrderBy(x => x.Key).ToList())
            {
                if (kvp.Value.resultsFirstSearchTarget.Count > 0)
                {
                    _writer.Write(GetResultString(kvp.Value.resultsFirstSearchTarget, spectrumFileName, mappingIdentifier, specTitleMap, kvp.Value.spectrum));
                }
            }
        }

        /// <summary>
        /// Emits one line per match under each score key, so all matches sharing a score get the
        /// same two score columns.
        /// </summary>
        private string GetResultString(PrecusorResults2 results, string spectrumFileName, Dictionary<int, string> mappingIdentifier, Dictionary<int, string> specTitleMap, Utils.Spectrum spec)
        {
            var b = new StringBuilder();
            foreach (var score in results.Keys)
            {
                foreach (var match in results[score])
                {
                    var strModification = GetModificationString(match.Peptide.Sequence, match.Peptide.Modifications, out var strSequence);
                    b.Append(spec.ScanNumber).Append("\t");
                    // A spectrum id missing from specTitleMap throws KeyNotFoundException.
                    b.Append(specTitleMap[spec.SpectrumId]).Append("\t");
                    b.Append(strSequence).Append("\t");
                    b.Append(strModification).Append("\t");
                    b.Append(GetProteinString(match.Peptide.ProteinReferences, mappingIdentifier)).Append("\t");
                    // Converts the score to -10*log10; 0.01 becomes 20, and a score of 0 gives
                    // infinity.
                    b.Append(-10 * Math.Log10(score)).Append("\t");
                    b.Append(score).Append("\t");
                    b.Append(match.Peptide.MSAmandaRank).Append("\t");
                    b.Append(match.Precursor.MOverZ).Append("\t");
                    b.Append(match.Precursor.Charge).Append("\t");
                    b.Append(spec.RT).Append("\t");
                    b.Append(match.Peptide.MatchedIons).Append("\t");
                    // Lines end with "\n" regardless of platform.
                    b.Append(spectrumFileName).Append("\n");
                }
            }

            return b.ToString();
        }

        /// <summary>
        /// Flattens database file -&gt; sequence -&gt; id sets into one ";"-joined list of mapped
        /// identifiers. For example, ids {3,7} mapped to "P1","P2" give "P1;P2". An id appearing
        /// under several keys is repeated. A missing id in mappingIdentifier throws.
        /// </summary>
        private string GetProteinString(Dictionary<string, Dictionary<byte[], HashSet<int>>> proteinReferences, Dictionary<int, string> mappingIdentifier)
        {
            return proteinReferences.Keys.Select(dbFile => new { dbFile, sequences = proteinReferences[dbFile] }).SelectMany(entry => entry.sequences.Keys, (entry, sequence) => new { entry, sequence })
                .SelectMany(pair => pair.entry.sequences[pair.sequence], (pair, proteinKey) => proteinKey).Aggregate("", (current, proteinKey) => current + (mappingIdentifier[proteinKey] + ";")).TrimEnd(';');
        }

        /// <summary>
        /// The modifications array is read as index 0 for the N-terminus, the last index for the
        /// C-terminus, and index i in between for residue i-1 (1-based position i). Modified
        /// residues are lower-cased in newSeq, and so is the residue right after an N-terminal
        /// modification. For "PEPK" with six slots and modifications at 0 and 4, newSeq is "pEPk"
        /// and the text is "N-Term(...);K4(...)".
        /// </summary>
        private string GetModificationString(byte[] seq, Utils.Modification[] modifications, out string newSeq)
        {
            var seqString = Encoding.UTF8.GetString(seq);
            newSeq = "";
            var strModification = "";
            var termFlag = false;
            for (var i = 0; i < modifications.Length; i++)
            {
                if (modifications[i] != null)
                {
                    if (i == 0)
                    {
                        strModification = strModification + "N-Term(" + GetModificationInfo(modifications[i]);
                        termFlag = true;
                    }
                    else if (i == modifications.Length - 1)
                    {
                        strModification = strModification + "C-Term(" + GetModificationInfo(modifications[i]);
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                        // Keeps the first Length-1 characters built so far and lower-cases the
                        // last residue to mark the C-terminal modification.
                        newSeq = newSeq.Substring(0, seqString.Length - 1) + seqString[seqString.Length - 1].ToString().ToLower();
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                    }
                    else
                    {
                        var str = seqString[i - 1] + i.ToString() + "(" + GetModificationInfo(modifications[i]);
                        strModification += str;
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                        newSeq = newSeq + seqString[i - 1].ToString().ToLower();
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                        termFlag = false;
                    }
                }
                else if ((i > 0) && (i <= seqString.Length))
                {
                    if (termFlag)
                    {
#pragma warning disable S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                        newSeq = newSeq + seqString[i - 1].ToString().ToLower();
#pragma warning restore S3220 // Method calls should not resolve ambiguously to overloads with "params" (overrides some other method parameter that is not a "params" arguments)
                    }
                    else
                    {
                        newSeq = newSeq + seqString[i - 1];
                    }
                    termFlag = false;
                }
            }
            // Removes the ';' left by the final GetModificationInfo entry.
            strModification = strModification.TrimEnd(';');
            return strModification;
        }

        /// <summary>
        /// Produces "Title|mass|fixed);" or "Title|mass|variable);". The ")" closes the "(" opened
        /// by the caller, and ";" separates entries.
        /// </summary>
        private string GetModificationInfo(Utils.Modification m)
        {
            var strModification = m.Title + "|";
            strModification += m.Mass(_useMonoIsotopic);
            if (m.Fixed)
            {
                strModification += "|fixed);";
            }
            else
            {
                strModification += "|variable);";
            }
            return strModification;
        }
    }
}
