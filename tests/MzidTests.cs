/*
 * Runs the command line with output format 2, reads back the gzip-compressed mzIdentML 1.2 file it
 * writes, and checks it in several ways: against the CSV of the same search, against the decoy
 * database, for unknown modifications and for per-file output. It also tests the obo term parser
 * on small files. Unzip and Param are shared XML helpers. Every element lookup goes through the
 * Mzid namespace, since unqualified names would match nothing.
 */
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using System.Xml.Serialization;
using MSAmanda.MzMl;
using MSAmanda.Utils.Output;

namespace MSAmandaCommandLine.Tests
{
    public class MzidTests
    {
        private static readonly XNamespace Mzid = "http://psidev.info/psi/pi/mzIdentML/1.2";

        private static XDocument Unzip(string path)
        {
            using var stream = new GZipStream(File.OpenRead(path), CompressionMode.Decompress);
            return XDocument.Load(stream);
        }

        /// <summary>
        /// Single throws when the named cvParam is missing or repeated, so each name must appear
        /// exactly once under the element.
        /// </summary>
        private static string Param(XElement element, string name) => element.Elements(Mzid + "cvParam").Single(c => (string)c.Attribute("name") == name).Attribute("value").Value;

        [Fact]
        public void MzIdentMLAgreesWithCsvAndLeavesNoTemporaryFiles()
        {
            using var ws = new Workspace();
            // The same search is written once as mzIdentML with -f 2 and once with -f 1, whose CSV
            // is then read as example_output_1.csv.
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "2");
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "1");
            var csv = ws.Csv("data/example_output_1.csv");
            var doc = Unzip(ws.PathOf("data/example_output.mzid.gz"));

            Assert.Equal("MzIdentML", doc.Root.Name.LocalName);
            // Deserializing with XmlSerializer checks that the file fits the MzIdentMLType
            // classes, beyond being well-formed XML.
            using (var reader = doc.CreateReader())
                Assert.True(((MzIdentMLType)new XmlSerializer(typeof(MzIdentMLType)).Deserialize(reader)).DataCollection.AnalysisData.SpectrumIdentificationList[0].SpectrumIdentificationResult[0].SpectrumIdentificationItem[0].passThreshold);
            Assert.Equal(new[] { "cvList", "AnalysisSoftwareList", "SequenceCollection", "AnalysisCollection", "AnalysisProtocolCollection", "DataCollection" },
                doc.Root.Elements().Select(e => e.Name.LocalName));
            var results = doc.Descendants(Mzid + "SpectrumIdentificationResult").ToList();
            Assert.Equal(csv.Count, results.Count);
            // Zip pairs CSV rows with results by position, so both must list spectra in the same
            // order. The calculated m/z only needs to agree to two decimals, the experimental one
            // to six.
            foreach (var (row, result) in csv.Zip(results))
            {
                var item = result.Element(Mzid + "SpectrumIdentificationItem");
                Assert.Equal(row[0], (string)result.Attribute("name"));
                Assert.Equal((row[7], row[9]), ((string)item.Attribute("rank"), (string)item.Attribute("chargeState")));
                Assert.Equal(double.Parse(row[8], CultureInfo.InvariantCulture), (double)item.Attribute("experimentalMassToCharge"), 6);
                Assert.Equal(double.Parse(row[8], CultureInfo.InvariantCulture), (double)item.Attribute("calculatedMassToCharge"), 2);
                Assert.Equal(double.Parse(row[5], CultureInfo.InvariantCulture), double.Parse(Param(item, "Amanda:AmandaScore"), CultureInfo.InvariantCulture), 6);
            }
            var modification = doc.Descendants(Mzid + "Modification").First(m => (string)m.Attribute("residues") == "M");
            // GLVDMTEAPYR has its M at index 4, so location 5 shows that mzIdentML positions are
            // counted from 1.
            Assert.Equal(("5", "UNIMOD:35"), ((string)modification.Attribute("location"), (string)modification.Element(Mzid + "cvParam").Attribute("accession")));
            Assert.Equal(4, doc.Descendants(Mzid + "PeptideEvidence").Count());
            Assert.Equal(new[] { "sp|Q90001", "sp|Q90002", "sp|Q90003", "sp|Q90004" }, doc.Descendants(Mzid + "DBSequence").Select(d => (string)d.Attribute("accession")));
            Assert.EndsWith("data/example.fasta", (string)doc.Descendants(Mzid + "SearchDatabase").Single().Attribute("location"));
            Assert.EndsWith("data/example.mgf", (string)doc.Descendants(Mzid + "SpectraData").Single().Attribute("location"));
            var protocol = doc.Descendants(Mzid + "SpectrumIdentificationProtocol").Single();
            Assert.Equal("MS:1001251", (string)protocol.Descendants(Mzid + "EnzymeName").Single().Element(Mzid + "cvParam").Attribute("accession"));
            Assert.Equal(6, protocol.Descendants(Mzid + "SearchModification").Count());
            // The value 10 matches the ppm MS1 tolerance of the example settings.
            Assert.Equal("10", (string)protocol.Element(Mzid + "ParentTolerance").Elements().First().Attribute("value"));

            // Only the Logs folder may remain in .MSAmanda2.0. No XML or mzid files, and no
            // uncompressed output next to the data, may be left behind.
            Assert.Equal(new[] { "Logs" }, Directory.GetDirectories(ws.PathOf(".MSAmanda2.0")).Select(Path.GetFileName));
            Assert.Empty(Directory.GetFiles(ws.PathOf(".MSAmanda2.0"), "*.xml").Concat(Directory.GetFiles(ws.PathOf(".MSAmanda2.0"), "*.mzid")));
            Assert.False(File.Exists(ws.PathOf("data/example_output.mzid")));
        }

        [Fact]
        public void DecoyResultsPointAtTheDecoyDatabase()
        {
            using var ws = new Workspace();
            // Decoys must be generated and both best hits reported so that a decoy result, SIRD_1,
            // exists in the file.
            ws.Settings(("<generate_decoy>false", "<generate_decoy>true"), ("<reportbothbesthitsfortd>false", "<reportbothbesthitsfortd>true"));
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "2");
            var doc = Unzip(ws.PathOf("data/example_output.mzid.gz"));

            // The chain runs from result to PeptideEvidenceRef, PeptideEvidence, DBSequence and
            // SearchDatabase; the reversed protein must belong to SearchDB_2.
            var decoyEvidence = doc.Descendants(Mzid + "PeptideEvidence").Where(e => (string)e.Attribute("dBSequence_ref") == "DBSeq_REV_sp|Q90001").Select(e => (string)e.Attribute("id"));
            var decoyResult = doc.Descendants(Mzid + "SpectrumIdentificationResult").Single(r => (string)r.Attribute("id") == "SIRD_1");
            Assert.Contains((string)decoyResult.Descendants(Mzid + "PeptideEvidenceRef").First().Attribute("peptideEvidence_ref"), decoyEvidence);
            Assert.Equal("SearchDB_2", (string)doc.Descendants(Mzid + "DBSequence").Single(d => (string)d.Attribute("id") == "DBSeq_REV_sp|Q90001").Attribute("searchDatabase_ref"));
            Assert.Equal("MS:1001195", (string)doc.Descendants(Mzid + "SearchDatabase").Single(d => (string)d.Attribute("id") == "SearchDB_2").Element(Mzid + "cvParam").Attribute("accession"));
        }

        [Fact]
        public void ModificationWithoutUnimodEntryGetsTheUnknownModificationTerm()
        {
            using var ws = new Workspace();
            // Giving a delta mass under a new name, MyOxidation, leaves the modification without a
            // UNIMOD entry.
            ws.Settings(("<modification>Oxidation(M)</modification>", "<modification delta_mass=\"15.994915\">MyOxidation(M)</modification>"));
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "2");
            var modification = Unzip(ws.PathOf("data/example_output.mzid.gz")).Descendants(Mzid + "Modification").First(m => (string)m.Attribute("residues") == "M").Element(Mzid + "cvParam");
            Assert.Equal(("MS:1001460", "PSI-MS"), ((string)modification.Attribute("accession"), (string)modification.Attribute("cvRef")));
        }

        [Fact]
        public void SpectrumFolderGivesOneMzIdentMLPerFile()
        {
            using var ws = new Workspace();
            ws.Write("spectra/a.mgf", ws.Read("data/example.mgf"));
            ws.Write("spectra/b.mgf", Spectra.Mgf("one", "QTALVELLK", 2));
            // A folder passed as -s gives one mzid.gz per spectrum file, written next to that file
            // and named after it.
            ws.Run("-s", "spectra", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "2");
            Assert.Equal(4, Unzip(ws.PathOf("spectra/a_output.mzid.gz")).Descendants(Mzid + "SpectrumIdentificationResult").Count());
            Assert.Equal("QTALVELLK", Unzip(ws.PathOf("spectra/b_output.mzid.gz")).Descendants(Mzid + "PeptideSequence").Single().Value);
        }

        [Fact]
        public void MissingOboFileIsRefused()
        {
            using var ws = new Workspace();
            // Pointing the obo path at a file that does not exist must stop mzIdentML output with
            // a message, and no output file may be written.
            ws.Settings(("data/unimod.obo", "data/none.obo"));
            var output = ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-f", "2");
            Assert.Contains("Cannot find data/none.obo!", output);
            Assert.False(File.Exists(ws.PathOf("data/example_output.mzid.gz")));
        }

        /// <summary>
        /// A file counts as valid only with at least one [Term] that holds both an id and a name.
        /// The first file also has a [Typedef] that adds nothing to the result. The second splits
        /// id and name over two terms, and the third has no term at all.
        /// </summary>
        [Theory]
        [InlineData("[Term]\nid: UNIMOD:35\nname: Oxidation\n\n[Typedef]\nid: part_of\n", true)]
        [InlineData("[Term]\nid: UNIMOD:35\n\n[Term]\nname: Oxidation\n", false)]
        [InlineData("format-version: 1.2\n", false)]
        public void OboTermsAreReadAndBrokenFilesReported(string obo, bool ok)
        {
            using var ws = new Workspace();
            ws.Write("t.obo", obo);
            var terms = new LibParser().ParseLib(ws.PathOf("t.obo"), out var parsed);
            Assert.Equal(ok, parsed);
            if (ok)
            {
                Assert.Equal(new Dictionary<string, string> { { "UNIMOD:35", "Oxidation" } }, terms);
            }
        }
    }
}
