/*
 * Runs the command-line program end to end inside a temporary Workspace whose Run returns the
 * console output. The tests cover help and usage output, argument checks that must stop before any
 * search, log writing, and whether the flag form and the positional form give identical CSV rows.
 */
namespace MSAmandaCommandLine.Tests
{
    public class CommandLineTests
    {
        private const string Usage = "New Usage: MSAmanda.exe -s spectrumFile";

        /// <summary>
        /// Both "-h" and a bare pair of positional files must print usage.
        /// </summary>
        [Theory]
        [InlineData("-h")]
        [InlineData("a.mgf", "b.fasta")]
        public void HelpPrintsUsageAndRunsNothing(params string[] args)
        {
            // The workspace is disposed when the test ends.
            using var ws = new Workspace();
            var output = ws.Run(args);
            Assert.Contains(Usage, output);
            // Without the "Perform Search" message, no search has run.
            Assert.DoesNotContain("Perform Search", output);
        }

        [Theory]
        [InlineData("missing value for parameter -s", "-s", "-d", "data/example.fasta", "-e", "data/settings.xml")]
        [InlineData("invalid parameter -x found", "-s", "data/example.mgf", "-x", "data/example.fasta", "-e", "data/settings.xml")]
        [InlineData("Cannot find spectrum file or folder 'nothing.mgf'", "-s", "nothing.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml")]
        [InlineData("Only .mgf or .mzml files are accepted!", "-s", "data/enzymes.xml", "-d", "data/example.fasta", "-e", "data/settings.xml")]
        [InlineData("Cannot find database file or folder: nothing.fasta", "-s", "data/example.mgf", "-d", "nothing.fasta", "-e", "data/settings.xml")]
        [InlineData("Filename must be shorter than 80 characters!", "-s", "data/example.mgf", "-d", "LONG", "-e", "data/settings.xml")]
        [InlineData("Cannot find settings file: nothing.xml", "-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "nothing.xml")]
        [InlineData("Only .xml files are accepted!", "-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.json")]
        public void BadArgumentsAreRefusedWithoutSearch(string message, params string[] args)
        {
            using var ws = new Workspace();
            // The file name alone is 87 characters, over the 80 that the expected message allows.
            var longName = "data/" + new string('d', 81) + ".fasta";
            // These copies make the long-named database and the .json settings file exist, so only
            // the length or extension check can fail.
            File.Copy(ws.PathOf("data/example.fasta"), ws.PathOf(longName));
            File.Copy(ws.PathOf("data/settings.xml"), ws.PathOf("data/settings.json"));
            // Any argument equal to "LONG" is replaced by the long file name.
            var output = ws.Run(args.Select(a => a == "LONG" ? longName : a).ToArray());
            Assert.Contains(message, output);
            // No output CSV may appear after a refused call.
            Assert.False(File.Exists(ws.PathOf("data/example_output.csv")));
        }

        [Fact]
        public void MessagesGoToTheMonthlyLog()
        {
            using var ws = new Workspace();
            ws.Run("-s", "nothing.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");
            // The log file is named by the current year and month.
            var log = File.ReadAllText(ws.PathOf($".MSAmanda2.0/Logs/MSAmanda_{DateTime.Today:yyyy-MM}.log"));
            Assert.Contains("Cannot find spectrum file or folder 'nothing.mgf'", log);
        }

        [Fact]
        public void OutputNameAndOldCallGiveTheSameResults()
        {
            using var ws = new Workspace();
            ws.Run("-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml", "-o", "out/result.csv");
            // The positional form gives the spectrum, database and settings files, then "1", then
            // the output name.
            ws.Run("data/example.mgf", "data/example.fasta", "data/settings.xml", "1", "old.csv");
            var flagRows = ws.Csv("out/result.csv");
            // The example files give four rows.
            Assert.Equal(4, flagRows.Count);
            // The settings are written next to the output as <output name>_settings.xml.
            Assert.True(File.Exists(ws.PathOf("out/result_settings.xml")));
            // Rows are joined with tabs, so order and every cell must match.
            Assert.Equal(flagRows.Select(r => string.Join("\t", r)), ws.Csv("old.csv").Select(r => string.Join("\t", r)));
        }
    }
}
