/*
 * Reads .mgf spectra in batches. Each ParseNextSpectra call continues from the reader's position
 * and keeps reading until it has the requested number of complete spectra or the file ends. A
 * spectrum is added only at its END IONS line, so a batch always ends right after a whole
 * spectrum, and the next call starts cleanly at the following BEGIN IONS. The id counter and the
 * title map persist across calls, so ids keep counting over the whole file. A spectrum left open
 * at the end of the file is dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MSAmanda.Utils;

namespace MSAmanda.CommandLine
{
    /// <summary>
    /// Reads the spectra between BEGIN IONS and END IONS of an .mgf file. Spectrum ids count the
    /// spectra of the file from 1.
    /// </summary>
    internal class MgfParser : IParserInput
    {
        private readonly StreamReader _reader;
        private readonly MSHelper _helper;
        /// <summary>
        /// Counts every BEGIN IONS seen, across all calls.
        /// </summary>
        private int _spectrumCount;

        public Dictionary<int, string> SpectTitleMap { get; } = new Dictionary<int, string>();

        public MgfParser(string filename, MSHelper helper)
        {
            _reader = new StreamReader(filename);
            _helper = helper;
        }

        public bool ReaderIsActiveAndNotEOF()
        {
            return !_reader.EndOfStream;
        }

        public List<Spectrum> ParseNextSpectra(int numberOfSpectraToRead, out int nrOfParsed)
        {
            var spectra = new List<Spectrum>();
            string line;
            Spectrum spectrum = null;
            string title = null;
            // The count check comes before the read, so no line after a batch-completing END IONS
            // is consumed.
            while (spectra.Count < numberOfSpectraToRead && (line = _reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "BEGIN IONS")
                {
                    // The id is assigned at BEGIN IONS, so a spectrum left open at the end of the
                    // file still uses up an id.
                    spectrum = new Spectrum { SpectrumId = ++_spectrumCount };
                    title = null;
                }
                else if (spectrum == null || line.Length == 0 || line.StartsWith("#"))
                {
                    // Skips lines outside a spectrum, blank lines and lines starting with '#'.
                    continue;
                }
                else if (line == "END IONS")
                {
                    // With no SCANS line, or one that did not parse, the scan number falls back to
                    // the spectrum id.
                    if (spectrum.ScanNumber == 0)
                    {
                        spectrum.ScanNumber = spectrum.SpectrumId;
                    }
                    // Without a TITLE, the spectrum id as invariant text serves as the title.
                    SpectTitleMap[spectrum.SpectrumId] = title ?? spectrum.SpectrumId.ToString(CultureInfo.InvariantCulture);
                    spectra.Add(spectrum);
                    spectrum = null;
                }
                else if (char.IsDigit(line[0]) || line[0] == '-' || line[0] == '.')
                {
                    // A peak line holds m/z, intensity and an optional charge column; without that
                    // column the charge is 0.
                    var values = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    var charge = values.Length > 2 ? ParseCharge(values[2]) : 0;
                    spectrum.FragmentsPeaks.Add(_helper.GenerateFragmentPeak(ParseNumber(values[0], line), ParseNumber(values[1], line), charge));
                }
                else
                {
                    var split = line.IndexOf('=');
                    // Keys are compared upper-cased. A line without '=' uses the whole line as its
                    // key with an empty value, and unknown keys are ignored.
                    var key = split < 0 ? line : line.Substring(0, split).ToUpperInvariant();
                    var value = split < 0 ? "" : line.Substring(split + 1).Trim();
                    switch (key)
                    {
                        case "TITLE":
                            title = value;
                            break;
                        case "PEPMASS":
                            // Only the first token, the m/z, is used; anything after it is
                            // ignored.
                            spectrum.Precursor.MOverZ = ParseNumber(value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[0], line);
                            break;
                        case "CHARGE":
                            // "2+ and 3+" or "2+,3+": the first charge is kept.
                            spectrum.Precursor.Charge = ParseCharge(value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                            break;
                        case "RTINSECONDS":
                            spectrum.RT = ParseNumber(value, line);
                            break;
                        case "SCANS":
                            // A scan range such as "100-105" gives 100; text that does not parse
                            // gives 0.
                            int.TryParse(value.Split('-')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var scan);
                            spectrum.ScanNumber = scan;
                            break;
                    }
                }
            }
            nrOfParsed = spectra.Count;
            return spectra;
        }

        private static double ParseNumber(string text, string line)
        {
            // Invariant culture, so '.' is always the decimal mark.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException("Cannot parse number '" + text + "' in mgf line '" + line + "'");
            }
            return value;
        }

        /// <summary>
        /// "2+" gives 2; text that is no number gives 0, unknown.
        /// </summary>
        private static int ParseCharge(string text)
        {
            // The trim removes '+' at both ends: "2+" and "+2" give 2, while "2-" fails and gives
            // 0.
            int.TryParse(text.Trim('+'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var charge);
            return charge;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
