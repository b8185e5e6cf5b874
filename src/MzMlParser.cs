/*
 * Streams the spectrum elements of an .mzML file through a forward-only XmlReader. Each
 * ParseNextSpectra call moves to the next spectrum element and reads it through a subtree reader.
 * Per spectrum it tracks whether it is inside the precursor and the encoding of the current binary
 * array. Encoding cvParams are collected as they appear, and each binary block is decoded right
 * away with the settings seen so far. Only MS level 2 spectra are returned, and only they count
 * toward the batch size, so one call may pass over many other spectra.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using MSAmanda.Utils;

namespace MSAmanda.CommandLine
{
    /// <summary>
    /// Streams the MS2 spectra of an .mzML file. Spectrum ids are the spectra's index attribute.
    /// </summary>
    internal class MzMlParser : IParserInput
    {
        private readonly XmlReader _reader;
        private readonly MSHelper _helper;

        public Dictionary<int, string> SpectTitleMap { get; } = new Dictionary<int, string>();

        public MzMlParser(string filename, MSHelper helper)
        {
            // DTDs are ignored and no resolver is set, so no external resource is fetched while
            // reading.
            _reader = XmlReader.Create(filename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            _helper = helper;
        }

        public bool ReaderIsActiveAndNotEOF()
        {
            return !_reader.EOF;
        }

        public List<Spectrum> ParseNextSpectra(int numberOfSpectraToRead, out int nrOfParsed)
        {
            var spectra = new List<Spectrum>();
            // ReadToFollowing returns false once no further spectrum element exists, which ends
            // the batch early.
            while (spectra.Count < numberOfSpectraToRead && _reader.ReadToFollowing(MSConstants.SpectrumElement))
            {
                // The subtree reader is confined to this element, and closing it leaves the outer
                // reader past the element.
                var spectrum = ReadSpectrum(_reader.ReadSubtree());
                if (spectrum != null)
                {
                    spectra.Add(spectrum);
                }
            }
            nrOfParsed = spectra.Count;
            return spectra;
        }

        /// <summary>
        /// Reads one spectrum element; returns null for spectra of another MS level.
        /// </summary>
        private Spectrum ReadSpectrum(XmlReader reader)
        {
            // The first Read positions the subtree reader on the spectrum element itself, so its
            // attributes can be read.
            reader.Read();
            var spectrum = new Spectrum { SpectrumId = int.Parse(reader.GetAttribute(MSConstants.IndexAttribute), CultureInfo.InvariantCulture) };
            var nativeId = reader.GetAttribute(MSConstants.IdAttribute) ?? "";
            var scanIndex = nativeId.IndexOf("scan=", StringComparison.Ordinal);
            spectrum.ScanNumber = spectrum.SpectrumId;
            // The scan number is the text after "scan=" up to the next space; "controllerType=0
            // controllerNumber=1 scan=1234" gives 1234. Otherwise the index is kept.
            if (scanIndex >= 0 && int.TryParse(nativeId.Substring(scanIndex + 5).Split(' ')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var scan))
            {
                spectrum.ScanNumber = scan;
            }

            string title = null;
            var msLevel = 0;
            // Precursor m/z and charge cvParams count only inside a precursor element.
            var inPrecursor = false;
            bool is64Bit = false, zlib = false;
            string arrayType = null;
            double[] mz = null, intensity = null;
            while (reader.Read())
            {
                // Checked before the element filter below, because that filter skips end elements.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == MSConstants.PrecursorElement)
                {
                    inPrecursor = false;
                }
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (reader.Name)
                {
                    case MSConstants.PrecursorElement:
                        inPrecursor = true;
                        break;
                    case MSConstants.BinaryDataArrayElement:
                        // Each binary array starts as 32-bit and uncompressed until its own
                        // cvParams say otherwise.
                        is64Bit = zlib = false;
                        arrayType = null;
                        break;
                    case MSConstants.BinaryElement:
                        // Decoded at once, so the encoding and array-type cvParams must come
                        // before the binary element.
                        var values = Decode(reader.ReadElementContentAsString(), is64Bit, zlib);
                        // Arrays of any other type are decoded and then discarded.
                        if (arrayType == MSConstants.MsMzArray)
                        {
                            mz = values;
                        }
                        else if (arrayType == MSConstants.MsIntensityArray)
                        {
                            intensity = values;
                        }
                        break;
                    case MSConstants.CvParamElement:
                        var accession = reader.GetAttribute(MSConstants.AccessionAttribute);
                        var value = reader.GetAttribute(MSConstants.ValueAttribute);
                        switch (accession)
                        {
                            case MSConstants.MSLevel:
                                msLevel = int.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            case MSConstants.MsTitle:
                                title = value;
                                break;
                            case MSConstants.MsRt:
                                // The retention time is converted to seconds according to its unit
                                // accession.
                                spectrum.RT = ToSeconds(double.Parse(value, CultureInfo.InvariantCulture), reader.GetAttribute(MSConstants.UnitAccessionAttribute));
                                break;
                            case MSConstants.MsMOverZ when inPrecursor:
                                spectrum.Precursor.MOverZ = double.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            case MSConstants.MsCharge when inPrecursor:
                                spectrum.Precursor.Charge = int.Parse(value, CultureInfo.InvariantCulture);
                                break;
                            case MSConstants.Ms64Bit:
                                is64Bit = true;
                                break;
                            case MSConstants.Ms32Bit:
                                is64Bit = false;
                                break;
                            case MSConstants.MsZLibCompression:
                                zlib = true;
                                break;
                            case MSConstants.MsNoCompression:
                                zlib = false;
                                break;
                            case MSConstants.MsMzArray:
                            case MSConstants.MsIntensityArray:
                                arrayType = accession;
                                break;
                        }
                        break;
                }
            }
            // Closing the subtree reader hands control back to the outer reader.
            reader.Close();

            // A missing MS level stays 0, so that spectrum is skipped as well.
            if (msLevel != 2)
            {
                return null;
            }
            // Peaks are paired up to the shorter array; if either array is missing, the spectrum
            // has no peaks. Peak charge is 0, meaning unknown.
            for (var i = 0; mz != null && intensity != null && i < Math.Min(mz.Length, intensity.Length); i++)
            {
                spectrum.FragmentsPeaks.Add(_helper.GenerateFragmentPeak(mz[i], intensity[i], 0));
            }
            // Without a title cvParam, the native id is used, which may be empty.
            SpectTitleMap[spectrum.SpectrumId] = title ?? nativeId;
            return spectrum;
        }

        private static double ToSeconds(double time, string unitAccession)
        {
            switch (unitAccession)
            {
                // 2.5 minutes gives 150 seconds.
                case MSConstants.UOMinute:
                    return time * 60;
                case MSConstants.UOMilliSecond:
                    return time / 1000;
                // An unknown or missing unit is taken as seconds.
                default:
                    return time;
            }
        }

        /// <summary>
        /// Base64 text, zlib-compressed or not, of little-endian 32- or 64-bit floats.
        /// </summary>
        private static double[] Decode(string base64, bool is64Bit, bool zlib)
        {
            var bytes = Convert.FromBase64String(base64.Trim());
            if (zlib)
            {
                using (var input = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    bytes = output.ToArray();
                }
            }
            var size = is64Bit ? 8 : 4;
            // Trailing bytes that do not fill a whole value are ignored.
            var values = new double[bytes.Length / size];
            for (var i = 0; i < values.Length; i++)
            {
                // 32-bit values are read as float and widened to double.
                values[i] = is64Bit ? BitConverter.ToDouble(bytes, i * size) : BitConverter.ToSingle(bytes, i * size);
            }
            return values;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
