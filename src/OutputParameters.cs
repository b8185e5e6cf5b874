/*
 * Works out output and settings file paths for a search run from a folder, a base name and the
 * chosen output format. SetOutputFileFormat must run first, because the appended extension and the
 * IsMzOutput flag both come from it. SetSettingsFilename then picks a free settings name and
 * records how many numbered attempts it took. GetOutputfilename reuses that count, so the output
 * and settings files carry the same number suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MSAmanda.CommandLine
{
    class OutputParameters
    {
        private string _fileExtension;
        /// <summary>
        /// Number suffix found by SetSettingsFilename; 0 means the unnumbered name was free.
        /// </summary>
        private int _settingsIterations;

        public bool IsMzOutput { get; set; }
        public string Folderpath { get; set; }
        public bool IsFolder { get; set; }
        public string OutputFilename { get; set; }
        public string SearchSettingsFilename { get; set; }
        public string FilenameWithoutExtension { get; set; }

        public List<string> SpectraFiles { get; set; }
        public List<string> ValidSpectraFiles { get; set; }
        public List<string> FastaFiles { get; set; }
        public string DBFile { get; set; }

        public OutputParameters()
        {
            IsMzOutput = false;
            Folderpath = string.Empty;
            IsFolder = false;
            OutputFilename = string.Empty;
            SearchSettingsFilename = string.Empty;
            FilenameWithoutExtension = string.Empty;

            SpectraFiles = new List<string>();
            ValidSpectraFiles = new List<string>();
            FastaFiles = new List<string>();
            DBFile = string.Empty;

            _fileExtension = string.Empty;
            _settingsIterations = 0;
        }

        /// <summary>
        /// Only 2 selects mzid; any other value selects CSV, but it does not reset IsMzOutput if 2
        /// was chosen earlier.
        /// </summary>
        public void SetOutputFileFormat(int chooseFileFormat)
        {
            switch (chooseFileFormat)
            {
                case 2:
                    _fileExtension = MSConstants.FileEndingMzid;
                    IsMzOutput = true;
                    break;
                default:
                    _fileExtension = MSConstants.FileEndingCsv;
                    break;
            }
        }

        private string GetExtension(string filename)
        {
            if (filename.EndsWith(_fileExtension))
            {
                return _fileExtension;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A fixed output name wins when not in folder mode. Otherwise the name is built in
        /// Folderpath from the spectra file's name (folder mode) or FilenameWithoutExtension, then
        /// "_output", the settings number and the extension. For example, prefix "run1", count 2
        /// and CSV give "run1_output_2.csv".
        /// </summary>
        public string GetOutputfilename(string spectraName)
        {
            if (!IsFolder && !string.IsNullOrEmpty(OutputFilename))
            {
                var ending = GetExtension(OutputFilename);
                if (!_fileExtension.Equals(ending))
                {
                    // Stores the extended name back, so later calls return it unchanged: "results"
                    // becomes "results.csv" once.
                    return OutputFilename = OutputFilename + _fileExtension;
                    
                }
                else
                {
                    return OutputFilename;
                }
            }

            string prefix = FilenameWithoutExtension;
            if (IsFolder)
            {
                prefix = Path.GetFileNameWithoutExtension(spectraName);
            }
            var filename = Path.Combine(Folderpath, prefix + MSConstants.FileSuffixOutput);
            if (_settingsIterations > 0)
            {
                filename = filename + "_" + _settingsIterations.ToString();
            }
            filename += _fileExtension;

            return filename;
        }

        /// <summary>
        /// Tries "&lt;prefix&gt;_settings.xml", then "_settings_1.xml", "_settings_2.xml" and so
        /// on, until a name does not exist, and keeps the number for GetOutputfilename. In folder
        /// mode the prefix is the folder's own name.
        /// </summary>
        public void SetSettingsFilename()
        {
            var filename = Path.Combine(Folderpath, FilenameWithoutExtension + MSConstants.FileSuffixSettings);

            if (IsFolder)
            {
                var prefix = Path.GetFileName(Folderpath);
                filename = Path.Combine(Folderpath, prefix + MSConstants.FileSuffixSettings);
            }

            var prefixFilename = filename;
            int i = 0;

            while (File.Exists(filename + MSConstants.FileEndingXml))
            {
                i += 1;
                filename = prefixFilename + "_" + i.ToString();
            }
            SearchSettingsFilename = filename + MSConstants.FileEndingXml;
            _settingsIterations = i;
        }
    }
}
