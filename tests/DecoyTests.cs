/*
 * Runs the command-line search with decoy generation switched on and checks which target and
 * reversed-protein hits reach the CSV, once with the report-both setting on and once with it off,
 * and whether decoy map files appear in the .MSAmanda2.0 folder. SearchWithDecoys hands its
 * Workspace out to the caller, which must dispose it after reading the rows.
 */
namespace MSAmandaCommandLine.Tests
{
    public class DecoyTests
    {
        /// <summary>
        /// The example spectra plus one made from a peptide of the reversed first protein.
        /// </summary>
        private static List<string[]> SearchWithDecoys(string reportBoth, out Workspace ws)
        {
            ws = new Workspace();
            // Each pair gives settings text as written and its replacement; reportBoth is spliced
            // in as the new text value.
            ws.Settings(("<generate_decoy>false", "<generate_decoy>true"), ("<reportbothbesthitsfortd>false", "<reportbothbesthitsfortd>" + reportBoth));
            // reversed "...FAKLVNELTEFAKTCVADESHAGCEK": KECGAHSEDAVCTK|AFETLENVLK|...
            File.AppendAllText(ws.PathOf("data/example.mgf"), Spectra.Mgf("decoy", "ECGAHSEDAVCTK", 2, shifts: new Dictionary<int, double> { { 1, 57.021464 }, { 10, 57.021464 } }));
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");
            return ws.Csv("data/example_output.csv");
        }

        [Fact]
        public void BothSidesAreReportedWhenAsked()
        {
            var rows = SearchWithDecoys("true", out var ws);
            using (ws)
            {
                Assert.Contains(rows, r => r[1] == "plain LVNELTEFAK" && r[4] == "sp|Q90001");
                Assert.Contains(rows, r => r[1] == "plain LVNELTEFAK" && r[4] == "REV_sp|Q90001");
                Assert.Contains(rows, r => r[1] == "decoy" && r[2] == "EcGAHSEDAVcTK" && r[4] == "REV_sp|Q90001");
                Assert.Equal(2, Directory.GetFiles(ws.PathOf(".MSAmanda2.0"), "*_decoy_map.*").Length);
            }
        }

        [Fact]
        public void OnlyTheBetterSideIsKeptOtherwise()
        {
            var rows = SearchWithDecoys("false", out var ws);
            using (ws)
            {
                Assert.All(rows.Where(r => r[1] != "decoy"), r => Assert.DoesNotContain("REV_", r[4]));
                // Four target rank 1 rows, one for each example spectrum other than the added one,
                // and none of them may name a REV_ protein.
                Assert.Equal(4, rows.Count(r => r[1] != "decoy" && r[7] == "1"));
                Assert.All(rows.Where(r => r[1] == "decoy"), r => Assert.StartsWith("REV_", r[4]));
                Assert.Single(rows, r => r[1] == "decoy" && r[7] == "1");
            }
        }

        [Fact]
        public void NoDecoyMapWithoutDecoySearch()
        {
            using var ws = new Workspace();
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");
            Assert.Empty(Directory.GetFiles(ws.PathOf(".MSAmanda2.0"), "*_decoy_map.*"));
            Assert.Equal(2, Directory.GetFiles(ws.PathOf(".MSAmanda2.0"), "*_map.*").Length);
        }
    }
}
