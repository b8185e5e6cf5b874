/*
 * Runs the built program as a child dotnet process inside a throwaway folder, and builds spectrum
 * input text for tests. Workspace copies the repository's data folder into a new temporary
 * directory, lets tests edit, read and write files there, runs the program with that folder as
 * working directory and HOME, and deletes everything on Dispose. Spectra computes singly charged b
 * and y fragment peaks for a peptide, with optional mass shifts. It writes them as MGF blocks, or
 * as mzML spectra with base64 arrays that can be zlib-compressed.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using MSAmanda.Utils;

namespace MSAmandaCommandLine.Tests
{
    /// <summary>
    /// A fresh temporary folder holding a copy of data/, used as working directory and HOME of the
    /// built program, which runs as a separate process.
    /// </summary>
    public sealed class Workspace : IDisposable
    {
        /// <summary>
        /// Each instance gets its own new directory, so tests never see each other's files.
        /// </summary>
        public string Dir { get; } = Directory.CreateTempSubdirectory("amanda").FullName;

        public Workspace()
        {
            var root = AppContext.BaseDirectory;
            // Walks up from the test binary folder until it reaches the folder whose data
            // subfolder holds settings.xml.
            while (!File.Exists(Path.Combine(root, "data", "settings.xml")))
            {
                root = Path.GetDirectoryName(root);
            }
            Directory.CreateDirectory(Path.Combine(Dir, "data"));
            // outputs of earlier example runs stay behind
            foreach (var file in Directory.GetFiles(Path.Combine(root, "data")).Where(f => !f.Contains("_output") && !f.Contains("_settings")))
            {
                // Since no _output or _settings file is copied, the first search in a test writes
                // unnumbered names.
                File.Copy(file, Path.Combine(Dir, "data", Path.GetFileName(file)));
            }
        }

        public string PathOf(string relative) => Path.Combine(Dir, relative);

        public void Write(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relative)));
            File.WriteAllText(PathOf(relative), text);
        }

        public string Read(string relative) => File.ReadAllText(PathOf(relative));

        /// <summary>
        /// Writes data/settings.xml with each (old, new) text replaced and returns its path.
        /// </summary>
        public string Settings(params (string Old, string New)[] edits)
        {
            var text = Read("data/settings.xml");
            foreach (var (oldText, newText) in edits)
            {
                // Fails the test if the old text is absent, so a typo cannot turn into a silent
                // no-op edit. Replace then changes every occurrence, and later edits see the
                // result of earlier ones.
                Assert.Contains(oldText, text);
                text = text.Replace(oldText, newText);
            }
            Write("data/settings.xml", text);
            return "data/settings.xml";
        }

        public string Run(params string[] args) => RunWithInput("", args);

        public string RunWithInput(string input, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MSAmanda.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // The program's per-user folder, which Log reads under .MSAmanda2.0/Logs, lands in the
            // workspace. XDG_DOCUMENTS_DIR is dropped from the inherited environment.
            start.Environment["HOME"] = Dir;
            start.Environment.Remove("XDG_DOCUMENTS_DIR");
            using var process = Process.Start(start);
            process.StandardInput.Write(input);
            // Closing standard input right after the text means a prompt the program shows reads
            // end of input instead of waiting.
            process.StandardInput.Close();
            // Both pipes are drained asynchronously before waiting, so a full buffer on one stream
            // cannot block the child while the other is read.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(TimeSpan.FromSeconds(30)))
            {
                // Kills the whole process tree, then Assert.Fail throws to end the test.
                process.Kill(true);
                Assert.Fail("The program did not end.");
            }
            return output.Result + error.Result;
        }

        public string Log() => string.Concat(Directory.GetFiles(PathOf(".MSAmanda2.0/Logs"), "MSAmanda_*.log").Select(File.ReadAllText));

        /// <summary>
        /// The result rows of a CSV output, without its two header lines.
        /// </summary>
        public List<string[]> Csv(string relative) => File.ReadAllLines(PathOf(relative)).Skip(2).Select(l => l.Split('\t')).ToList();

        /// <summary>
        /// Recursive delete removes the copied data together with all outputs and logs.
        /// </summary>
        public void Dispose() => Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Spectra made from peptides: the singly charged b and y ions of the sequence with the given
    /// residue mass shifts (index = residue position from 0).
    /// </summary>
    public static class Spectra
    {
        public static double Residue(char aa) => ChemicalUtils.AminoAcids[aa].Mono;

        public static (double Mz, List<(double Mz, double Intensity)> Peaks) Ions(string peptide, int charge, Dictionary<int, double> shifts = null)
        {
            // Residue mass plus its shift at that 0-based position. A null shifts dictionary, or a
            // missing position, adds 0.
            var residues = peptide.Select((aa, i) => Residue(aa) + (shifts != null && shifts.TryGetValue(i, out var s) ? s : 0)).ToArray();
            var mass = residues.Sum() + 18.010565;
            var peaks = new List<(double, double)>();
            // Starting at 1 and stopping before Length gives n-1 b and n-1 y ions. A 6-residue
            // peptide yields 10 peaks, and a single residue yields none.
            for (var i = 1; i < residues.Length; i++)
            {
                // Intensity is 300 + (97*i % 500), because % binds before +. For i=1 this is 397,
                // and for i=6, 582 % 500 gives 382.
                peaks.Add((residues.Take(i).Sum() + ChemicalUtils.Proton, 300 + 97 * i % 500));
                peaks.Add((residues.Skip(i).Sum() + 18.010565 + ChemicalUtils.Proton, 400 + 131 * i % 700));
            }
            // The precursor m/z is (mass + charge·proton)/charge. For charge 2, that is half of
            // the mass plus two protons.
            return ((mass + charge * ChemicalUtils.Proton) / charge, peaks.OrderBy(p => p.Item1).ToList());
        }

        public static string Mgf(string title, string peptide, int charge, bool writeCharge = true, Dictionary<int, double> shifts = null)
        {
            var (mz, peaks) = Ions(peptide, charge, shifts);
            // Passing 0 makes MgfBlock leave out the CHARGE line.
            return MgfBlock(title, mz, writeCharge ? charge : 0, peaks);
        }

        public static string MgfBlock(string title, double mz, int charge, IEnumerable<(double Mz, double Intensity)> peaks)
        {
            // Round-trip format keeps PEPMASS exact, and the invariant culture writes a decimal
            // point whatever the machine locale. Peak m/z values are rounded to five decimals
            // below.
            var text = new StringBuilder("BEGIN IONS\nTITLE=" + title + "\nPEPMASS=" + mz.ToString("R", CultureInfo.InvariantCulture) + "\n");
            if (charge > 0)
            {
                text.Append("CHARGE=" + charge + "+\n");
            }
            foreach (var (peakMz, intensity) in peaks)
            {
                text.Append(peakMz.ToString("F5", CultureInfo.InvariantCulture) + " " + intensity.ToString(CultureInfo.InvariantCulture) + "\n");
            }
            return text.Append("END IONS\n\n").ToString();
        }

        /// <summary>
        /// An mzML spectrum element; MS2 spectra carry the precursor.
        /// </summary>
        public static string MzMlSpectrum(int index, int msLevel, string rt, double precursorMz, int charge, double[] mz, double[] intensity, bool is64Bit, bool zlib)
        {
            // MS1 spectra get no precursor list at all. The scan number in the id is index + 100,
            // so index 0 becomes scan=100.
            var precursor = msLevel == 1 ? "" : $@"<precursorList count=""1""><precursor><selectedIonList count=""1""><selectedIon>
<cvParam cvRef=""MS"" accession=""MS:1000744"" name=""selected ion m/z"" value=""{precursorMz.ToString("R", CultureInfo.InvariantCulture)}""/>
<cvParam cvRef=""MS"" accession=""MS:1000041"" name=""charge state"" value=""{charge}""/></selectedIon></selectedIonList></precursor></precursorList>";
            return $@"<spectrum index=""{index}"" id=""controllerType=0 controllerNumber=1 scan={index + 100}"" defaultArrayLength=""{mz.Length}"">
<cvParam cvRef=""MS"" accession=""MS:1000511"" name=""ms level"" value=""{msLevel}""/>
<scanList count=""1""><scan><cvParam cvRef=""MS"" accession=""MS:1000016"" name=""scan start time"" value=""{rt}""/></scan></scanList>
{precursor}<binaryDataArrayList count=""2"">{BinaryArray(mz, "MS:1000514", is64Bit, zlib)}{BinaryArray(intensity, "MS:1000515", is64Bit, zlib)}</binaryDataArrayList>
</spectrum>
";
        }

        private static string BinaryArray(double[] values, string accession, bool is64Bit, bool zlib)
        {
            // Each value takes 8 bytes as double, or 4 bytes after narrowing to float, in the
            // machine's byte order.
            var bytes = values.SelectMany(v => is64Bit ? BitConverter.GetBytes(v) : BitConverter.GetBytes((float)v)).ToArray();
            if (zlib)
            {
                using var output = new MemoryStream();
                // The inner using block must end before ToArray, so that disposing the ZLibStream
                // writes its final compressed data into output.
                using (var compress = new ZLibStream(output, CompressionLevel.Optimal))
                {
                    compress.Write(bytes);
                }
                bytes = output.ToArray();
            }
            // The precision and compression entries are chosen by the same flags that shaped the
            // bytes.
            return $@"<binaryDataArray encodedLength=""0""><cvParam cvRef=""MS"" accession=""{(is64Bit ? "MS:1000523" : "MS:1000521")}"" name=""float""/>
<cvParam cvRef=""MS"" accession=""{(zlib ? "MS:1000574" : "MS:1000576")}"" name=""compression""/><cvParam cvRef=""MS"" accession=""{accession}"" name=""array""/>
<binary>{Convert.ToBase64String(bytes)}</binary></binaryDataArray>";
        }

        /// <summary>
        /// Wraps the given spectrum elements in one run. The spectrumList count equals the number
        /// of strings passed.
        /// </summary>
        public static string MzMl(params string[] spectra) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<mzML xmlns=\"http://psi.hupo.org/ms/mzml\" version=\"1.1.0\"><run id=\"r\"><spectrumList count=\"" + spectra.Length + "\">\n"
            + string.Concat(spectra) + "</spectrumList></run></mzML>\n";
    }
}
