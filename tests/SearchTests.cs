/*
 * Runs complete searches of the example data through the command line and reads the CSV output. It
 * covers identification at rank 1, folders of spectra or databases, single settings that decide
 * whether a peptide is found, the max rank and deisotoping. Each test works in its own Workspace
 * and changes settings by text replacement before running. Columns are read by index: 1 is the
 * spectrum title, 2 the sequence, 4 the protein, 5 the score, 7 the rank and 9 the charge.
 */
using System.Globalization;

namespace MSAmandaCommandLine.Tests
{
    public class SearchTests
    {
        private static readonly string[] Search = { "-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml" };

        private static double Score(string[] row) => double.Parse(row[5], CultureInfo.InvariantCulture);

        [Fact]
        public void ExampleSpectraFindTheirPeptidesAtRankOne()
        {
            using var ws = new Workspace();
            // A 3 Da precursor window with semi-specific digestion gives every spectrum many
            // candidates, so rank 2 hits exist for the score-gap check. Seed 7 keeps the noise
            // spectrum the same on every run.
            ws.Settings(("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"Da\">3</ms1_tol>"), ("specificity=\"FULL\"", "specificity=\"SEMI\""));
            var random = new Random(7);
            var noise = Enumerable.Range(0, 40).Select(_ => (150 + random.NextDouble() * 1000, (double)random.Next(10, 1000))).OrderBy(p => p.Item1);
            File.AppendAllText(ws.PathOf("data/example.mgf"), Spectra.MgfBlock("random", 582.318971, 2, noise));
            ws.Run(Search);

            var rows = ws.Csv("data/example_output.csv");
            // ToDictionary throws if a title has two rank 1 rows, so a tie at the top fails the
            // test.
            var best = rows.Where(r => r[7] == "1").ToDictionary(r => r[1]);
            Assert.Equal(("LVNELTEFAK", "", "sp|Q90001", "2"), (best["plain LVNELTEFAK"][2], best["plain LVNELTEFAK"][3], best["plain LVNELTEFAK"][4], best["plain LVNELTEFAK"][9]));
            // A lower-case letter in the sequence marks a modified residue. Column 3 gives the
            // position, name and mass, and whether the modification is fixed or variable.
            Assert.Equal(("YIcDNQDTISSK", "C3(Carbamidomethyl|57.021464|fixed)", "sp|Q90002"), (best["carbamidomethyl YICDNQDTISSK"][2], best["carbamidomethyl YICDNQDTISSK"][3], best["carbamidomethyl YICDNQDTISSK"][4]));
            Assert.Equal(("GLVDmTEAPYR", "M5(Oxidation|15.994915|variable)", "sp|Q90003", "3"), (best["oxidised GLVDMTEAPYR charge 3"][2], best["oxidised GLVDMTEAPYR charge 3"][3], best["oxidised GLVDMTEAPYR charge 3"][4], best["oxidised GLVDMTEAPYR charge 3"][9]));
            // This spectrum carries no charge in the file, yet it is reported at charge 2.
            Assert.Equal(("QTALVELLK", "sp|Q90004", "2"), (best["no charge QTALVELLK"][2], best["no charge QTALVELLK"][4], best["no charge QTALVELLK"][9]));
            foreach (var title in best.Keys.Where(t => t != "random"))
            {
                Assert.True(Score(best[title]) > 5 * rows.Where(r => r[1] == title && r[7] == "2").Max(Score));
            }
            // The noise spectrum may find nothing. If it does, its best score must stay below a
            // fifth of the weakest real identification.
            Assert.True(!best.ContainsKey("random") || Score(best["random"]) < best.Values.Where(r => r[1] != "random").Min(Score) / 5);
        }

        [Fact]
        public void SpectrumFolderGivesOneOutputPerFile()
        {
            using var ws = new Workspace();
            ws.Write("spectra/a.mgf", ws.Read("data/example.mgf"));
            var (mz, peaks) = Spectra.Ions("LVNELTEFAK", 2);
            ws.Write("spectra/b.mzML", Spectra.MzMl(Spectra.MzMlSpectrum(0, 2, "1", mz, 2, peaks.Select(p => p.Mz).ToArray(), peaks.Select(p => p.Intensity).ToArray(), true, true)));
            ws.Run("-s", "spectra", "-d", "data/example.fasta", "-e", "data/settings.xml");
            Assert.Equal(4, ws.Csv("spectra/a_output.csv").Count);
            Assert.Equal("LVNELTEFAK", ws.Csv("spectra/b_output.csv").Single()[2]);
            // The folder search also leaves a settings copy named after the folder.
            Assert.True(File.Exists(ws.PathOf("spectra/spectra_settings.xml")));
        }

        [Fact]
        public void DatabaseFolderIsCombinedOnceAndReused()
        {
            using var ws = new Workspace();
            var lines = File.ReadAllLines(ws.PathOf("data/example.fasta"));
            ws.Write("db/first.fasta", string.Join("\n", lines.Take(5)));
            ws.Write("db/second.fasta", string.Join("\n", lines.Skip(5)));
            // The FASTA is split after its fifth line into two files, and -d points at their
            // folder.
            ws.Run(Search.Select(a => a == "data/example.fasta" ? "db" : a).ToArray());
            var combined = Directory.GetFiles(ws.PathOf("db"), "MSAmanda_combined_db*.fasta").Single();
            var written = File.GetLastWriteTimeUtc(combined);
            Assert.Equal(new[] { "sp|Q90001", "sp|Q90002", "sp|Q90003", "sp|Q90004" }, ws.Csv("data/example_output.csv").Select(r => r[4]));

            var output = ws.Run(Search.Select(a => a == "data/example.fasta" ? "db" : a).ToArray());
            // The second run must reuse the combined file: no combining message appears and the
            // write time is unchanged.
            Assert.DoesNotContain("Files will be combined", output);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Directory.GetFiles(ws.PathOf("db"), "MSAmanda_combined_db*.fasta").Single()));
        }

        /// <summary>
        /// One spectrum of the peptide (precursor shifted by ppm) is found with the first setting
        /// and not with the second.
        /// </summary>
        [Theory]
        [InlineData("<missed_cleavages>1</missed_cleavages>", "<missed_cleavages>0</missed_cleavages>", "QTALVELLKHKPK", true, 0)]
        [InlineData("<ms1_tol unit=\"ppm\">30</ms1_tol>", "<ms1_tol unit=\"ppm\">10</ms1_tol>", "QTALVELLK", true, 20)]
        [InlineData("<ms1_tol unit=\"mmu\">25</ms1_tol>", "<ms1_tol unit=\"mmu\">15</ms1_tol>", "QTALVELLK", true, 20)]
        [InlineData("<minimumpeplength>9</minimumpeplength>", "<minimumpeplength>10</minimumpeplength>", "QTALVELLK", true, 0)]
        [InlineData("<considered_charges>2+</considered_charges>", "<considered_charges>3+</considered_charges>", "QTALVELLK", false, 0)]
        [InlineData("<combine_considered_charges>true</combine_considered_charges>", "<combine_considered_charges>false</combine_considered_charges>", "QTALVELLK", true, 0)]
        public void SettingsDecideWhetherAPeptideIsFound(string finds, string misses, string peptide, bool writeCharge, double ppm)
        {
            // Takes the element name from the first tag. For <ms1_tol unit="ppm">30</ms1_tol>, the
            // text up to '>' is split at the space, which yields <ms1_tol and drops the attribute.
            var element = finds.Substring(0, finds.IndexOf('>') + 1).Split(' ')[0].TrimEnd('>');
            foreach (var (setting, found) in new[] { (finds, true), (misses, false) })
            {
                using var ws = new Workspace();
                var text = ws.Read("data/settings.xml");
                var start = text.IndexOf(element);
                // Adding the name length plus 2 moves past the closing tag, because </ms1_tol> is
                // two characters longer than <ms1_tol. The whole element is then replaced,
                // whatever value it had.
                var end = text.IndexOf("</" + element.TrimStart('<') + ">", start) + element.Length + 2;
                ws.Settings((text.Substring(start, end - start), setting));
                // the combine case: a charge 3 spectrum is searched as 2 only when combined
                var charge = finds.Contains("combine") ? 3 : 2;
                var (mz, peaks) = Spectra.Ions(peptide, 2);
                // For the mmu case, a 20 ppm shift of the neutral mass near 1013.6 Da is about
                // 20.3 mmu, between 15 and 25. QTALVELLKHKPK needs one missed cleavage, since the
                // K before P does not cut.
                ws.Write("one.mgf", Spectra.MgfBlock("one", mz * (1 + ppm / 1e6), writeCharge ? charge : 0, peaks));
                ws.Run("-s", "one.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");
                Assert.Equal(found, ws.Csv("one_output.csv").Any(r => r[2] == peptide && r[7] == "1"));
            }
        }

        [Fact]
        public void MaxRankLimitsTheRanksWritten()
        {
            using var ws = new Workspace();
            ws.Settings(("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"Da\">3</ms1_tol>"), ("specificity=\"FULL\"", "specificity=\"SEMI\""), ("<max_rank>5</max_rank>", "<max_rank>2</max_rank>"));
            ws.Run(Search);
            var ranks = ws.Csv("data/example_output.csv").GroupBy(r => r[1]).Select(g => g.Max(r => int.Parse(r[7])));
            // Every spectrum's highest written rank must be exactly 2, so each has at least two
            // candidates under the widened search.
            Assert.All(ranks, rank => Assert.Equal(2, rank));
        }

        [Fact]
        public void DeisotopingDropsPeaksOneIsotopeAboveAStrongerPeak()
        {
            var (mz, peaks) = Spectra.Ions("QTALVELLK", 2);
            // every ion sits one isotope step above a stronger peak
            var withIsotopes = peaks.Concat(peaks.Select(p => (p.Mz - 1.00335, p.Intensity * 2))).OrderBy(p => p.Item1);
            var matched = new List<int>();
            foreach (var deisotope in new[] { "false", "true" })
            {
                using var ws = new Workspace();
                ws.Settings(("<performdeisotoping>true</performdeisotoping>", "<performdeisotoping>" + deisotope + "</performdeisotoping>"));
                ws.Write("one.mgf", Spectra.MgfBlock("one", mz, 2, withIsotopes));
                ws.Run("-s", "one.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");
                // Each real ion lies 1.00335 above a stronger added peak, so deisotoping drops the
                // ions. When no rank 1 row remains, DefaultIfEmpty gives 0, and Single allows at
                // most one such row.
                matched.Add(ws.Csv("one_output.csv").Where(r => r[7] == "1").Select(r => int.Parse(r[11])).DefaultIfEmpty(0).Single());
            }
            Assert.Equal(16, matched[0]);
            Assert.Equal(0, matched[1]);
        }
    }
}
