/*
 * Reads small spectrum files written on the spot through MgfParser and MzMlParser and checks the
 * fields they fill, batch by batch. Both parsers are disposable readers taking a path and an
 * MSHelper. ParseNextSpectra returns up to the requested number of spectra and gives the real
 * count as an out value. SpectTitleMap keeps each spectrum's title under its id.
 */
using MSAmanda.CommandLine;

namespace MSAmandaCommandLine.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void MgfIsReadInBatches()
        {
            using var ws = new Workspace();
            // Edge cases: the first PEPMASS carries an intensity after the m/z, and only the
            // second peak names a charge. The second spectrum has no CHARGE line, and the third
            // lists two charges, of which 3 is taken.
            ws.Write("three.mgf", "BEGIN IONS\nTITLE=first\nPEPMASS=500.25 1234\nCHARGE=2+\n100.5 10\n200.25 20 1\nEND IONS\n"
                + "BEGIN IONS\nTITLE=second\nPEPMASS=600.5\n300 30\nEND IONS\n"
                + "BEGIN IONS\nTITLE=third\nPEPMASS=700.75\nCHARGE=3+ and 4+\nRTINSECONDS=12.5\nSCANS=77\n400.125 40\nEND IONS\n");
            using var reader = new MgfParser(ws.PathOf("three.mgf"), new MSHelper());

            var first = reader.ParseNextSpectra(2, out var firstCount);
            Assert.Equal(2, firstCount);
            Assert.Equal((500.25, 2, 1), (first[0].Precursor.MOverZ, first[0].Precursor.Charge, first[0].ScanNumber));
            Assert.Equal(new[] { (100.5, 10.0, (short)0), (200.25, 20.0, (short)1) }, first[0].FragmentsPeaks.Select(p => (p.Position, p.Intensity, p.Charge)));
            Assert.Equal(0, first[1].Precursor.Charge);
            Assert.True(reader.ReaderIsActiveAndNotEOF());

            // Ids continue across batches, so the third spectrum gets 3, and a batch asking for 2
            // returns the 1 left. Afterwards the reader reports end of file.
            var second = reader.ParseNextSpectra(2, out var secondCount);
            Assert.Equal(1, secondCount);
            Assert.Equal((3, 3, 77, 12.5, 700.75), (second[0].SpectrumId, second[0].Precursor.Charge, second[0].ScanNumber, second[0].RT, second[0].Precursor.MOverZ));
            Assert.Equal(new[] { "first", "second", "third" }, reader.SpectTitleMap.OrderBy(t => t.Key).Select(t => t.Value));
            Assert.False(reader.ReaderIsActiveAndNotEOF());
        }

        [Fact]
        public void MgfPeakThatIsNoNumberIsRefused()
        {
            using var ws = new Workspace();
            ws.Write("bad.mgf", "BEGIN IONS\nTITLE=t\nPEPMASS=500\n100.5 ten\nEND IONS\n");
            using var reader = new MgfParser(ws.PathOf("bad.mgf"), new MSHelper());
            Assert.Throws<FormatException>(() => reader.ParseNextSpectra(10, out _));
        }

        [Fact]
        public void MzMlGivesMs2SpectraWithDecodedArrays()
        {
            using var ws = new Workspace();
            var mz = new[] { 150.123456789, 250.5, 1024.0625 };
            var intensity = new[] { 10.5, 2000.0, 3.25 };
            // Spectrum 0 is MS1 and is skipped, so only two spectra come back, with ids 1 and 2.
            // The 2.5 under the second unit accession is read as 150.0, a factor of 60.
            ws.Write("run.mzML", Spectra.MzMl(
                Spectra.MzMlSpectrum(0, 1, "1.0\" unitAccession=\"UO:0000010", 0, 0, mz, intensity, true, true),
                Spectra.MzMlSpectrum(1, 2, "30.5\" unitAccession=\"UO:0000010", 512.25, 2, mz, intensity, true, true),
                Spectra.MzMlSpectrum(2, 2, "2.5\" unitAccession=\"UO:0000031", 612.75, 3, mz, intensity, false, false)));
            using var reader = new MzMlParser(ws.PathOf("run.mzML"), new MSHelper());

            var spectra = reader.ParseNextSpectra(10, out var count);
            Assert.Equal(2, count);
            Assert.Equal(new[] { (1, 101, 30.5, 512.25, 2), (2, 102, 150.0, 612.75, 3) },
                spectra.Select(s => (s.SpectrumId, s.ScanNumber, s.RT, s.Precursor.MOverZ, s.Precursor.Charge)));
            Assert.Equal(mz, spectra[0].FragmentsPeaks.Select(p => p.Position));
            Assert.Equal(intensity, spectra[0].FragmentsPeaks.Select(p => p.Intensity));
            // The last spectrum was written with both flags false, and its positions come back
            // only to float precision.
            Assert.Equal(mz.Select(v => (double)(float)v), spectra[1].FragmentsPeaks.Select(p => p.Position));
            Assert.Equal("controllerType=0 controllerNumber=1 scan=102", reader.SpectTitleMap[2]);
        }
    }
}
