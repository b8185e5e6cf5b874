/*
 * Runs the built program on the sample spectra, database and settings files in a fresh Workspace
 * and checks how it treats its settings file. Each test first edits data/settings.xml by exact
 * text replacement through Workspace.Settings, then runs a search and inspects the combined
 * console output, the log, or the written CSV and settings copy. Invalid values must stop the
 * search with a message and leave no output CSV. Counts out of range are clamped with a message,
 * and the search still finishes.
 */
namespace MSAmandaCommandLine.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The input text is written to the program's standard input before it closes. With the
        /// default empty input, any question the program asks gets end of input. The return value
        /// is standard output followed by standard error.
        /// </summary>
        private static string Search(Workspace ws, string input = "") =>
            ws.RunWithInput(input, "-s", "data/example.mgf", "-d", "data/example.fasta", "-e", "data/settings.xml");

        [Fact]
        public void SettingsCopyHoldsCallAndFilesAndIsNumbered()
        {
            using var ws = new Workspace();
            // The workspace starts without any settings copy or output, so this first search
            // writes the unnumbered example_settings.xml.
            Search(ws);
            var copy = ws.Read("data/example_settings.xml");
            // The pattern fixes the order in the copy: the call starting with the program and its
            // -s argument, a version made of digits and dots, the spectrum file list, the database
            // file list, and then the opening of search_settings.
            Assert.Matches(@"<search_call>MSAmanda.exe -s data/example.mgf .*</search_call>\s*<version>[\d.]+</version>\s*<spectrumfiles>\s*<spectrumfile>data/example.mgf</spectrumfile>\s*</spectrumfiles>\s*<databasefiles>\s*<databasefile>data/example.fasta</databasefile>\s*</databasefiles>\s*<search_settings>", copy);
            // A second search with the same inputs must not overwrite the first results. Both the
            // settings copy and the output CSV get the suffix _1.
            Search(ws);
            Assert.True(File.Exists(ws.PathOf("data/example_settings_1.xml")));
            Assert.True(File.Exists(ws.PathOf("data/example_output_1.csv")));
        }

        /// <summary>
        /// Each row replaces oldText with newText. An empty newText deletes the element outright,
        /// as in the last row, where no answer is given on standard input.
        /// </summary>
        [Theory]
        [InlineData("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"Da\">5</ms1_tol>", "must be between 0.0 and 3.0 Da")]
        [InlineData("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"ppm\">3001</ms1_tol>", "must be between 0.0 and 3000.0 ppm")]
        [InlineData("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"mmu\">-1.5</ms1_tol>", "must be between 0.0 and 3000.0 mmu")]
        [InlineData("<ms1_tol unit=\"ppm\">10</ms1_tol>", "<ms1_tol unit=\"mz\">10</ms1_tol>", "Cannot parse MS1 mass unit")]
        [InlineData("<ms2_tol unit=\"Da\">0.02</ms2_tol>", "<ms2_tol unit=\"Da\">2.5</ms2_tol>", "must be between 0.0 and 2.0 Da")]
        [InlineData("<ms2_tol unit=\"Da\">0.02</ms2_tol>", "<ms2_tol unit=\"ppm\">2001</ms2_tol>", "must be between 0.0 and 2000.0 ppm")]
        [InlineData("Oxidation(M)", "Sulfation(M)", "Cannot find modification Sulfation(M)")]
        [InlineData("Oxidation(M)", "Oxidation(M,K)", "Modification site not found for modification Oxidation(K)")]
        [InlineData("nterm=\"true\" protein=\"true\">Acetyl", "nterm=\"true\" cterm=\"true\">Acetyl", "cannot be both c-terminal and n-terminal")]
        [InlineData("nterm=\"true\" protein=\"true\">Acetyl", "protein=\"true\">Acetyl", "Protein level can only be combined with n-terminal site")]
        [InlineData("<instrument>b, y</instrument>", "<instrument>b, w</instrument>", "Cannot find instrument setting 'b, w'.")]
        [InlineData(">Trypsin</enzyme>", ">Pepsin</enzyme>", "Cannot find enzyme Pepsin in enzyme file!")]
        [InlineData("<minimumpeplength>6</minimumpeplength>", "<minimumpeplength>50</minimumpeplength>", "Cannot parse minimum peptide length parameter value")]
        [InlineData("<max_rank>5</max_rank>", "<max_rank>0</max_rank>", "must be at least 1")]
        [InlineData("data/modifications.xml", "data/none.xml", "Cannot find data/none.xml!")]
        [InlineData("<missed_cleavages>1</missed_cleavages>", "", "Cannot parse new parameter value")]
        public void BadSettingsAreRefused(string oldText, string newText, string message)
        {
            using var ws = new Workspace();
            ws.Settings((oldText, newText));
            var output = Search(ws);
            Assert.Contains(message, output);
            // A refused setting must stop the search before any result file is written.
            Assert.False(File.Exists(ws.PathOf("data/example_output.csv")));
        }

        [Fact]
        public void UnknownIonTypeInInstrumentsFileIsRefused()
        {
            using var ws = new Workspace();
            // Replaces the instruments file with one that has a second setting using an ion letter
            // 'q'. The console only shows the general parse failure, while the detail about the
            // ion type is checked in the log.
            ws.Write("data/instruments.xml", "<instruments><setting name=\"b, y\"/><setting name=\"b, q\"/></instruments>");
            Assert.Contains("Cannot parse instruments file!", Search(ws));
            Assert.Contains("Unknown ion type 'q'", ws.Log());
        }

        [Theory]
        [InlineData("<maxnomodifs>2</maxnomodifs>", "<maxnomodifs>15</maxnomodifs>", "Max No. of same modifs is too high, parameter is set to 10")]
        [InlineData("<maxnumberneutralloss>1</maxnumberneutralloss>", "<maxnumberneutralloss>-1</maxnumberneutralloss>", "Max number of same neutral losses (H2O, NH3) is too low, parameter is set to 0")]
        [InlineData("<maxnumbermodsites>6</maxnumbermodsites>", "<maxnumbermodsites>21</maxnumbermodsites>", "Max. No. modif sites is too high, parameter is set to 20")]
        [InlineData("<loadedspectraatonce>2000</loadedspectraatonce>", "<loadedspectraatonce>10</loadedspectraatonce>", "Number of loaded spectra at once is too low, parameter is set to 1000")]
        [InlineData("<missed_cleavages>1</missed_cleavages>", "", "Could not find settings for parameter missed cleavages")]
        public void OutOfRangeCountsAreClampedAndMissingCleavagesAsked(string oldText, string newText, string message)
        {
            using var ws = new Workspace();
            ws.Settings((oldText, newText));
            // The answer "y" is only needed by the row that deletes missed_cleavages, where the
            // program asks about the missing setting. For the other rows it is unused input.
            var output = Search(ws, "y\n");
            Assert.Contains(message, output);
            // Four result rows after the two header lines show the search ran to the end with the
            // clamped values.
            Assert.Equal(4, ws.Csv("data/example_output.csv").Count);
        }

        [Theory]
        [InlineData("<modification>Oxidation or Hydroxylation(M)</modification>", "M5(Oxidation|15.994915|variable)")]
        [InlineData("<modification delta_mass=\"15.994915\">MyOxidation(M)</modification>", "M5(MyOxidation|15.994915|variable)")]
        public void ModificationsAreFoundByFullNameOrOwnMass(string modification, string expected)
        {
            using var ws = new Workspace();
            // The first row names the modification by its full name. The second gives an unknown
            // name with its own delta_mass. Both must yield the same mass in the fourth
            // tab-separated column of some result row.
            ws.Settings(("<modification>Oxidation(M)</modification>", modification));
            Search(ws);
            Assert.Contains(ws.Csv("data/example_output.csv"), row => row[3] == expected);
        }
    }
}
