/*
 * Builds an mzIdentML search-result document in stages, spilling the bulk data to XML files under
 * a working directory so it is not all held in memory at once. Protein sequences go to one
 * database file. Each WriteResults call writes one peptide file and one spectrum file, numbered by
 * counters. GenerateMzIdentMl then serializes the header object graph with empty sequence and
 * analysis-data collections, copies that text line by line while expanding those placeholders from
 * the spilled files, gzips the copy and removes the intermediates. The expected call order is the
 * two parse calls, CreateDbSequences, CreateSpectraInputsNode, WriteResults any number of times,
 * GenerateMzIdentMl and finally Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using MSAmanda.MzMl;
using MSAmanda.Utils;
using MSAmanda.Utils.Output;

namespace MSAmanda.CommandLine
{
    /// <summary>
    /// Keeps the object graph, the parsed vocabularies, the working-file paths and the running
    /// counters as instance state shared by every call. Nothing is reset between calls except the
    /// per-batch buffers, so one instance serves one output document.
    /// </summary>
    class OutputMzid
    {
        /// <summary>
        /// Root object that GenerateMzIdentMl serializes; its header parts are attached in
        /// WriteHeader rather than at construction.
        /// </summary>
        MzIdentMLType _mzIdentMl;
        /// <summary>
        /// Created by the first CreateDbSequences call. CreateSpectraInputsNode and
        /// CreateAnalysisCollection dereference it, so a database must be registered before either
        /// runs.
        /// </summary>
        InputsType _inputs;
        AnalysisProtocolCollectionType _analysisProtocolCollection;
        AnalysisCollectionType _analysisCollection;
        /// <summary>
        /// Holds Unimod accession to name, filled by ParseOboFiles; modification titles are
        /// searched among its values to recover the accession key.
        /// </summary>
        Dictionary<string, string> _unimodDictionary;
        /// <summary>
        /// Holds PSI-MS accession to name, filled by ParsePsiFile. The search-database and terminus
        /// terms index it directly, so a missing accession throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> _psiDictionary;

        /// <summary>
        /// Working directory under which all spilled files and the intermediate serialized document
        /// are placed.
        /// </summary>
        string _fileDirectory;
        string _dbSequenceFilepath;
        string _pepFolder;
        string _specFolder;

        /// <summary>
        /// File-name suffixes for the peptide and spectrum files. One of each is written per
        /// WriteResults call, and neither counter is reset, so names never collide within a run.
        /// </summary>
        int _pepFileCounter = 0;
        int _specFileCounter = 0;

        /// <summary>
        /// Per-batch buffers: allocated at the start of WriteResults, filled by CreatePeptide, and
        /// set to null once saved to disk.
        /// </summary>
        PeptideCollection _peptides;
        List<SpectrumIdentificationResultType> _spectrumIdentification;
        /// <summary>
        /// Accumulates DBSequence entries across every CreateDbSequences call. The whole list is
        /// re-saved on each call, so the file ends up holding target and decoy sequences together.
        /// </summary>
        List<DBSequenceType> _dbSeq;
        /// <summary>
        /// Maps the decoy flag to the SearchDatabase id created for it, so at most one target and
        /// one decoy database can be registered. A second registration with the same flag throws
        /// ArgumentException from Dictionary.Add.
        /// </summary>
        Dictionary<bool, string> _dbDictionary; 

        /// <summary>
        /// Running number for SpectrumIdentificationItem ids, starting at 1. It is never reset, so
        /// ids stay unique across all WriteResults calls.
        /// </summary>
        int _countSpecItems = 1;

        /// <summary>
        /// Read when items are created in WriteResults and when the header is built in
        /// GenerateMzIdentMl, so it must be filled before the first WriteResults call.
        /// </summary>
        public Settings Settings { get; set; }

        public OutputMzid(string fileDirectory)
        {
            // The dictionaries start empty here and are replaced by the parse calls.
            // _fileDirectory must be assigned before CreateTempFiles, which builds every working
            // path from it and clears leftovers from an earlier run.
            InitMzIdentMlFile();
            _fileDirectory = fileDirectory;

            this.Settings = new Settings();
            CreateTempFiles();
        }

        /// <summary>
        /// Parse Unimod file to get Full-Names
        /// </summary>
        /// <param name="filepathUnimod"></param>
        /// <returns></returns>
        public bool ParseOboFiles(string filepathUnimod)
        {
            LibParser parserUnimod = new LibParser();
            // The dictionary is assigned whether or not parsing succeeded; the returned flag is
            // the parser's own success indicator.
            _unimodDictionary = parserUnimod.ParseLib(filepathUnimod, out var resUnimod);

            return resUnimod;
        }

        /// <summary>
        /// Parses the PSI file
        /// </summary>
        /// <param name="filepathPsi"></param>
        /// <returns></returns>
        public bool ParsePsiFile(string filepathPsi)
        {
            LibParser parserPsi = new LibParser();
            // Must run before a target database is registered, because CreateDbInputsNode reads
            // the search-database term name from this dictionary.
            _psiDictionary = parserPsi.ParseLib(filepathPsi, out var resPsi);

            return resPsi;
        }

        /// <summary>
        /// Create DBSequences
        /// </summary>
        /// <param name="dbSeqDictionary"></param>
        public void CreateDbSequences(Dictionary<int, ProteinDB> dbSeqDictionary, string dbFilename, bool isDecoy = false)
        {
            // The first call sets up the inputs node, the sequence list and the decoy map; later
            // calls append to them.
            if (_inputs == null)
            {
                InitInputs();
            }

            // Registers the database first so that _dbDictionary already holds its id for the
            // searchDatabase_ref set below.
            CreateDbInputsNode(dbFilename, isDecoy);

            foreach (KeyValuePair<int, ProteinDB> pair in dbSeqDictionary)
            {
                // DBSequence ids are DbSeqPrefix plus the protein identifier.
                // GeneratePeptideEvidenceType builds dBSequence_ref the same way from
                // mappingIdentifier, which is how evidence links to these entries and how
                // WriteDBSequences later selects them.
                DBSequenceType dbSequence = new DBSequenceType
                {
                    accession = pair.Value.Identifier,
                    id = MSConstants.DbSeqPrefix + pair.Value.Identifier,
                    searchDatabase_ref = _dbDictionary[isDecoy],
                    Seq = pair.Value.Sequence,
                    cvParam = new List<CVParamType>
                    {
                        new CVParamType{ accession = MSConstants.ProteinDescAccession, name = MSConstants.ProteinDescName, cvRef = MSConstants.PsiMsId}
                    }
                };
                _dbSeq.Add(dbSequence);
            }

            // Overwrites the database file with every sequence gathered so far, including those
            // from earlier calls.
            DBCollection dbC = new DBCollection { DbSequenceTypes = _dbSeq };
            dbC.SaveDBCollection(_dbSequenceFilepath);
        }

        /// <summary>
        /// Creates SpectraInputs-Node
        /// </summary>
        /// <param name="spectrumFile"></param>
        public void CreateSpectraInputsNode(string spectrumFile)
        {
            // Deletes any peptide and spectrum files from an earlier run and recreates empty
            // folders. This must precede WriteResults, or results already spilled would be
            // deleted.
            CreateResultsFiles();

            string filename = Path.GetFullPath(spectrumFile);
            // Replaces rather than appends, so only the last spectrum file passed is recorded. The
            // fixed id is the same spectraData_ref set on every result.
            _inputs.SpectraData = new List<SpectraDataType>()
            {
                new SpectraDataType()
                {
                    id = MSConstants.SpectraPrefix,
                    location = new Uri(filename).ToString(),
                    SpectrumIDFormat = new SpectrumIDFormatType()
                    {
                        cvParam = new CVParamType()
                        {
                            accession = MSConstants.SpectraAccession,
                            name = MSConstants.SpectraName,
                            cvRef = MSConstants.PsiMsId
                        }
                    },
                    FileFormat = new FileFormatType()
                    {
                        cvParam = new CVParamType()
                        {
                            cvRef = MSConstants.PsiMsId,
                            accession = MSConstants.SpectraFileAccession,
                            name = MSConstants.SpectraFilename
                        }
                    }
                }
            };   
        }

        /// <summary>
        /// Write Results
        /// </summary>
        /// <param name="results"></param>
        /// <param name="specTitleMap"></param>
        /// <param name="isDecoy"></param>
        public void WriteResults(Dictionary<int, SpectrumMatchesResultCollection> results, Dictionary<int, string> mappingIdentifier, Dictionary<int, string> specTitleMap, bool isDecoy = false)
        {
            _peptides = new PeptideCollection();
            _spectrumIdentification = new List<SpectrumIdentificationResultType>();

            // Sorting by key writes spectra in ascending key order within each batch file. Only
            // first-search target matches are used, and spectra with none are skipped entirely.
            foreach (KeyValuePair<int, SpectrumMatchesResultCollection> pair in results.OrderBy(x => x.Key).ToList())
            {
                if (pair.Value.resultsFirstSearchTarget.Count > 0)
                {
                    CreatePeptide(pair.Value.resultsFirstSearchTarget, mappingIdentifier, pair.Value.spectrum, specTitleMap, isDecoy);
                }
            }

            //Save Peptide Information seperately
            string pepSaveName = MSConstants.FilepathPeptides + _pepFileCounter + MSConstants.FileEndingXml;
            // The counter makes each call's file name distinct: the third call, for example, uses
            // counter value 2.
            string directoryName = Path.Combine(_pepFolder, pepSaveName);
            _peptides.SavePepCollection(directoryName);

            _pepFileCounter++;
            // Dropped after saving so the batch's objects are not kept alive between calls; the
            // next WriteResults call allocates fresh buffers.
            _peptides = null;

            //Save Specs seperately
            SpectrumIdentification spectrumIdentificationMatches = new SpectrumIdentification();
            // Spectrum results are saved the same way, numbered by their own counter, which
            // advances in step with the peptide counter.
            string fileName = MSConstants.FilepathSpec + _specFileCounter + MSConstants.FileEndingXml;
            string filePath = Path.Combine(_specFolder, fileName);
            spectrumIdentificationMatches.SpectrumIdentificationResult.AddRange(_spectrumIdentification);
            spectrumIdentificationMatches.SaveSpecCollection(filePath);
            _specFileCounter++;
            _spectrumIdentification = null;
        }

        /// <summary>
        /// Genertes the Output-files
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="noOfTotalSpectra"></param>
        public void GenerateMzIdentMl(string filename, int noOfTotalSpectra)
        {
            // The header is built here because it reads Settings and the complete inputs.
            // InitCollections must follow WriteHeader because it writes into the DataCollection
            // that WriteHeader creates.
            WriteHeader();
            InitCollections();

            // For filename out/run.mzid.gz, newName is the working directory plus run.mzid,
            // fileToCreate is out/run.mzid, and the final archive is out/run.mzid.gz. For
            // out/run.mzid the archive becomes out/run.gz.
            string nameFile = Path.GetFileName(filename);
            string newName = Path.Combine(_fileDirectory, Path.GetFileNameWithoutExtension(nameFile));

            // CopyContent relies on SequenceCollection and AnalysisData appearing in this output
            // on lines that contain both the start tag and "/>". If they do not, they are copied
            // unchanged and stay empty.
            _mzIdentMl.SaveXML(newName);

            string fileToCreate = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
            CopyContent(newName, fileToCreate);

            // The uncompressed copy and the intermediate file are deleted only after compression.
            // If a step throws, the deletes below are not reached.
            CompressFile(fileToCreate);
            File.Delete(fileToCreate);
            File.Delete(newName);

            // Removes the spilled peptide and spectrum folders; the database sequence file remains
            // until Dispose.
            DeleteSpecResults();
        }

        /// <summary>
        /// Disposes all not used Files
        /// </summary>
        public void Dispose()
        {
            // Removes the database sequence file as well as any remaining peptide and spectrum
            // folders.
            DeleteTempFiles();
        }

        #region Private Methods

        /// <summary>
        /// Initialize MzIdentMlFile
        /// </summary>
        private void InitMzIdentMlFile()
        {
            // With empty dictionaries in place, indexing them before parsing fails with
            // KeyNotFoundException rather than NullReferenceException.
            _mzIdentMl = new MzIdentMLType();
            _unimodDictionary = new Dictionary<string, string>();
            _psiDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Write mzIdentML - Header
        /// </summary>
        private void WriteHeader()
        {
            _mzIdentMl.id = MSConstants.MzIdentMlId;
            // Stamped in UTC at generation time, not at construction.
            _mzIdentMl.creationDate = DateTime.UtcNow;
            _mzIdentMl.version = MSConstants.MzIdentMlVersion;
            _mzIdentMl.creationDateSpecified = true;
            // These ids are the cvRef values used throughout: PsiMsId on most terms, UnimodId on
            // known modifications, and UoId on unit attributes.
            List<cvType> cvList = new List<cvType>()
            {
                new cvType()
                {
                    id = MSConstants.PsiMsId,
                    fullName = MSConstants.PsiMsFullname,
                    uri = MSConstants.PsiMsUri,
                    version = MSConstants.PsiMsVersion
                },
                new cvType()
                {
                    id = MSConstants.UnimodId,
                    fullName = "UNIMOD",
                    uri = MSConstants.UnimodUri
                },
                new cvType()
                {
                    id = MSConstants.UoId,
                    fullName = MSConstants.UoFullName,
                    uri = MSConstants.UoUri
                }
            };
            _mzIdentMl.cvList = cvList;

            List<AnalysisSoftwareType> analysisSoftwareList = new List<AnalysisSoftwareType>()
            {
                new AnalysisSoftwareType()
                {
                    // The version comes from the executing assembly, so it reflects the build that
                    // wrote the file.
                    id = MSConstants.AnalysisSwId,
                    uri = "http://ms.example/?goto=msamanda",
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    SoftwareName = new ParamType {Item = new CVParamType {name = MSConstants.SoftwareName, accession = MSConstants.SoftwareAccession, cvRef = MSConstants.PsiMsId}}
                }
            };
            _mzIdentMl.AnalysisSoftwareList = analysisSoftwareList;

            // Shares the _inputs object, so the databases and spectra data registered earlier
            // appear in the output.
            _mzIdentMl.DataCollection = new DataCollectionType {Inputs = _inputs};

            // The protocol and analysis collections are rebuilt on each call from the current
            // Settings and inputs.
            CreateAnalysisProtocolCollection();
            _mzIdentMl.AnalysisProtocolCollection = _analysisProtocolCollection;
            CreateAnalysisCollection();
            _mzIdentMl.AnalysisCollection = _analysisCollection;
        }

        /// <summary>
        /// Initialize Collections
        /// </summary>
        private void InitCollections()
        {
            // These empty lists are placeholders that CopyContent fills from the spilled files,
            // keeping peptides, evidence, sequences and results out of the in-memory graph.
            _mzIdentMl.SequenceCollection = new SequenceCollectionType
            {
                Peptide = new List<PeptideType>(),
                PeptideEvidence = new List<PeptideEvidenceType>(),
                DBSequence = new List<DBSequenceType>()
            };

            // Replaces the AnalysisData on the DataCollection that WriteHeader just created.
            _mzIdentMl.DataCollection.AnalysisData = new AnalysisDataType {SpectrumIdentificationList = new List<SpectrumIdentificationListType>()};
        }

        /// <summary>
        /// Prepares Temp-Files
        /// </summary>
        private void CreateTempFiles()
        {
            // The paths are set before DeleteTempFiles, which needs them. File.Delete does not
            // throw for a missing file, and DeleteSpecResults checks that each folder exists
            // first, so a fresh directory is handled.
            _dbSequenceFilepath = Path.Combine(_fileDirectory, MSConstants.FilenameDbSequences);
            _pepFolder = Path.Combine(_fileDirectory, MSConstants.FolderpathPeptides);
            _specFolder = Path.Combine(_fileDirectory, MSConstants.FolderpathSpec);

            DeleteTempFiles();

            Directory.CreateDirectory(_pepFolder);
            Directory.CreateDirectory(_specFolder);
        }

        /// <summary>
        /// Creates Results for the Results-Xmls
        /// </summary>
        private void CreateResultsFiles()
        {
            // Recomputes the same two folder paths that CreateTempFiles set.
            _pepFolder = Path.Combine(_fileDirectory, MSConstants.FolderpathPeptides);
            _specFolder = Path.Combine(_fileDirectory, MSConstants.FolderpathSpec);

            DeleteSpecResults();

            Directory.CreateDirectory(_pepFolder);
            Directory.CreateDirectory(_specFolder);
        }

        /// <summary>
        /// Deletes Files which are not needed anymore
        /// </summary>
        private void DeleteTempFiles()
        {
            File.Delete(_dbSequenceFilepath);
            DeleteSpecResults();
        }

        /// <summary>
        /// Deletes Spec-Results from last Run.
        /// </summary>
        private void DeleteSpecResults()
        {
            // Recursive deletion removes the files from every WriteResults call along with the
            // folder.
            if (Directory.Exists(_pepFolder))
            {
                Directory.Delete(_pepFolder, true);
            }
           
            if (Directory.Exists(_specFolder))
            {
                Directory.Delete(_specFolder, true);
            }
        }

        /// <summary>
        /// Initialize Inputs
        /// </summary>
        private void InitInputs()
        {
            // Called once; the decoy map, inputs node and sequence list then persist for the life
            // of the instance.
            _dbDictionary = new Dictionary<bool, string>();
            _inputs = new InputsType {SearchDatabase = new List<SearchDatabaseType>()};
            _dbSeq = new List<DBSequenceType>();
        }

        /// <summary>
        /// Copies the content and fills in the empty collections
        /// </summary>
        /// <param name="fromFile"></param>
        /// <param name="toFile"></param>
        private void CopyContent(string fromFile, string toFile)
        {
            // Streams the intermediate file line by line so the large sections are never built as
            // one document. Ordinary lines go to the StreamWriter untouched, while each
            // placeholder line is replaced by elements written through the XmlWriter wrapped
            // around that same StreamWriter.
            StreamReader sr = new StreamReader(fromFile);


            StreamWriter sw = new StreamWriter(toFile);
            XmlTextWriter xw = new XmlTextWriter(sw)
            {
                Formatting = Formatting.Indented
            };

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // A placeholder is matched only when the start tag and "/>" share a line, as in
                // "<SequenceCollection />". A line with separate opening and closing tags is
                // copied as is.
                if (line != null && (line.Contains("<SequenceCollection") && line.Contains("/>")))
                {
                    // Peptides and evidence are written first because WritePeptides returns the
                    // DBSequence ids that WriteDBSequences filters by.
                    xw.WriteStartElement("SequenceCollection");
                    HashSet<string> dbDictionary = WritePeptides(xw);
                    WriteDBSequences(xw, dbDictionary);
                    xw.WriteEndElement();
                }
                else if (line != null && (line.Contains("<AnalysisData") && line.Contains("/>")))
                {
                    xw.WriteStartElement("AnalysisData");
                    WriteSpecCollection(xw);
                    xw.WriteEndElement();
                }
                else
                {
                    sw.WriteLine(line);
                }
            }

            // Closing the XmlWriter first flushes what it holds before the StreamWriter and reader
            // are closed.
            xw.Close();
            sw.Close();
            sr.Close();
        }

        /// <summary>
        /// Compress the given FIle.
        /// </summary>
        /// <param name="filename"></param>
        private void CompressFile(string filename)
        {
            // Writes the given path plus ".gz" next to the source and leaves the source for the
            // caller to delete. Hidden files and files already ending in .gz are skipped, and no
            // archive is produced for them.
            FileInfo fi = new FileInfo(filename);
            using (FileStream originalFileStream = fi.OpenRead())
            {
                // The non-short-circuit | evaluates both conditions, but the result is the same as
                // with ||.
                if ((File.GetAttributes(fi.FullName) & FileAttributes.Hidden) == FileAttributes.Hidden | fi.Extension == ".gz")
                {
                    return;
                }

                // FileInfo converts to the path it was created with, so the archive name is that
                // path with .gz appended.
                using (FileStream compressedFileStream = File.Create(fi + ".gz"))
                {
                    // Disposing the GZipStream before its file stream writes the remaining
                    // compressed data and the trailer.
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        originalFileStream.CopyTo(compressionStream);
                    }
                }
            }
        }

        /// <summary>
        /// Writes PeptideRefElements into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="pepE"></param>
        private void WritePeptideRefElement(XmlWriter xw, PeptideEvidenceType pepE)
        {
            xw.WriteStartElement("PeptideEvidence");
            // The dBSequence_ref written here is also collected by WritePeptides to decide which
            // DBSequence entries are output.
            xw.WriteAttributeString("id", pepE.id);
            xw.WriteAttributeString("dBSequence_ref", pepE.dBSequence_ref);
            xw.WriteAttributeString("peptide_ref", pepE.peptide_ref);
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes PeptideElements into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="pep"></param>
        private void WritePeptideElement(XmlWriter xw, PeptideType pep)
        {
            xw.WriteStartElement("Peptide");
            xw.WriteAttributeString("id", pep.id);
            xw.WriteElementString("PeptideSequence", pep.PeptideSequence);
            // Modification elements follow PeptideSequence inside each Peptide, in slot order.
            foreach (ModificationType modif in pep.Modification)
            {
                WriteModificationElement(xw, modif);
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes ModificationElements into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="mod"></param>
        private void WriteModificationElement(XmlWriter xw, ModificationType mod)
        {
            xw.WriteStartElement("Modification");
            // The location is the slot index assigned in CreateModificationType.
            xw.WriteAttributeString("location", mod.location.ToString(CultureInfo.InvariantCulture));

            // A null residue list is written as "." ; otherwise the residues are concatenated, so
            // {"M"} gives "M".
            if (mod.residues == null)
            {
                xw.WriteAttributeString("residues", ".");
            }
            else
            {
                xw.WriteAttributeString("residues", string.Concat(mod.residues));
            }

            // Invariant culture writes a period as the decimal separator on any locale.
            xw.WriteAttributeString("monoisotopicMassDelta", mod.monoisotopicMassDelta.ToString(CultureInfo.InvariantCulture));

            foreach (CVParamType cv in mod.cvParam)
            {
                WriteCvParam(xw, cv);
            }

            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes CVParam-Flag into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="cv"></param>
        /// <param name="rt"></param>
        private void WriteCvParam(XmlWriter xw, CVParamType cv, bool rt = false)
        {
            xw.WriteStartElement("cvParam");
            xw.WriteAttributeString("name", cv.name);
            xw.WriteAttributeString("value", cv.value);
            xw.WriteAttributeString("cvRef", cv.cvRef);
            xw.WriteAttributeString("accession", cv.accession);

            // Callers pass true only for the retention-time parameter, so other parameters are
            // written without unit attributes even if their unit fields are set.
            if (rt)
            {
                xw.WriteAttributeString("unitCvRef", cv.unitCvRef);
                xw.WriteAttributeString("unitAccession", cv.unitAccession);
                xw.WriteAttributeString("unitName", cv.unitName);
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes Peptides into filestream
        /// </summary>
        /// <param name="xw"></param>
        private HashSet<string> WritePeptides(XmlWriter xw)
        {
            // HashSet.Add returns false for an id already seen, which drops the duplicates
            // CreatePeptide keeps when the same peptide matches several spectra or batches.
            HashSet<string> peptideIds = new HashSet<string>();
            HashSet<string> peptideEvidenceIds = new HashSet<string>();

            HashSet<string> evidenceList = new HashSet<string>();

            DirectoryInfo directory = new DirectoryInfo(_pepFolder);
            // Both passes use the same file array, so every file is loaded twice. This places all
            // Peptide elements before any PeptideEvidence element without holding every file in
            // memory at once.
            FileInfo[] files = directory.GetFiles();

            foreach (FileInfo file in files)
            {
                PeptideCollection pCollection = PeptideCollection.LoadPepCollection(file.FullName);
                foreach (PeptideType pep in pCollection.PeptideTypes)
                {
                    if (peptideIds.Add(pep.id))
                    {
                        WritePeptideElement(xw, pep);
                    }
                }
            }

            foreach (FileInfo file in files)
            {
                PeptideCollection pCollection = PeptideCollection.LoadPepCollection(file.FullName);
                foreach (PeptideEvidenceType pepE in pCollection.PeptideEvidenceTypes)
                {
                    if (peptideEvidenceIds.Add(pepE.id))
                    {
                        WritePeptideRefElement(xw, pepE);
                        // Only evidence actually written contributes its database reference to the
                        // returned set.
                        evidenceList.Add(pepE.dBSequence_ref);
                    }
                }
            }

            return evidenceList;
        }

        /// <summary>
        /// Writes DBSequences into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="evidenceList"></param>
        private void WriteDBSequences(XmlWriter xw, HashSet<string> evidenceList)
        {
            // Loads every stored sequence, target and decoy, then keeps only those referenced by
            // at least one written evidence. Proteins without hits are omitted.
            DBCollection dbCollection = DBCollection.LoadDBCollection(_dbSequenceFilepath);

            IEnumerable<DBSequenceType> sequences = dbCollection.DbSequenceTypes.Where(x => evidenceList.Contains(x.id));

            foreach (DBSequenceType sequence in sequences.ToList())
            {
                xw.WriteStartElement("DBSequence");
                xw.WriteAttributeString("id", sequence.id);
                xw.WriteAttributeString("searchDatabase_ref", sequence.searchDatabase_ref);
                xw.WriteAttributeString("accession", sequence.accession);
                xw.WriteElementString("Seq", sequence.Seq);
                foreach (CVParamType type in sequence.cvParam)
                {
                    WriteCvParam(xw, type);
                }
                xw.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes all Spectrum-Identification-Results to the filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="specList"></param>
        private void WriteSpecList(XmlWriter xw, SpectrumIdentification specList)
        {
            // All results go into a single list with a fixed id, the same
            // spectrumIdentificationList_ref used by every entry in the analysis collection.
            xw.WriteStartElement("SpectrumIdentificationList");
            xw.WriteAttributeString("id",MSConstants.SpectrumIdentificationListRef);
            foreach (SpectrumIdentificationResultType result in specList.SpectrumIdentificationResult)
            {
                WriteSpecResultItem(xw, result);
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes SpectrumResults into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="specResult"></param>
        private void WriteSpecResultItem(XmlWriter xw, SpectrumIdentificationResultType specResult)
        {
            xw.WriteStartElement("SpectrumIdentificationResult");
            xw.WriteAttributeString("id", specResult.id);

            // The stored spectrumID is the bare number; the SpectrumIndex prefix is added only on
            // output.
            xw.WriteAttributeString("spectrumID", MSConstants.SpectrumIndex + specResult.spectrumID);
            xw.WriteAttributeString("spectraData_ref", specResult.spectraData_ref);
            xw.WriteAttributeString("name", specResult.name);

            foreach (SpectrumIdentificationItemType specItem in specResult.SpectrumIdentificationItem)
            {
                WriteSpecItem(xw, specItem);
            }

            foreach (CVParamType cv in specResult.cvParam)
            {
                // Only the retention-time parameter, matched by name, is written with its unit
                // attributes.
                if (cv.name.Equals(MSConstants.RtName))
                {
                    WriteCvParam(xw, cv, true);
                }
                else
                {
                    WriteCvParam(xw, cv);
                }
            }
            
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes SpectrumItems into filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="specItem"></param>
        private void WriteSpecItem(XmlWriter xw, SpectrumIdentificationItemType specItem)
        {
            xw.WriteStartElement("SpectrumIdentificationItem");
            xw.WriteAttributeString("id", specItem.id);
            xw.WriteAttributeString("chargeState", specItem.chargeState.ToString(CultureInfo.InvariantCulture));
            xw.WriteAttributeString("experimentalMassToCharge", specItem.experimentalMassToCharge.ToString(CultureInfo.InvariantCulture));
            xw.WriteAttributeString("calculatedMassToCharge", specItem.calculatedMassToCharge.ToString(CultureInfo.InvariantCulture));
            xw.WriteAttributeString("peptide_ref", specItem.peptide_ref);
            xw.WriteAttributeString("rank", specItem.rank.ToString(CultureInfo.InvariantCulture));
            // XmlConvert writes the boolean in XML form, lowercase true or false, rather than
            // Boolean.ToString's True or False.
            xw.WriteAttributeString("passThreshold", XmlConvert.ToString(specItem.passThreshold));

            foreach (PeptideEvidenceRefType type in specItem.PeptideEvidenceRef)
            {
                WritePepEvidenceInSpecItem(xw, type);
            }

            foreach (CVParamType cv in specItem.cvParam)
            {
                WriteCvParam(xw, cv);
            }
            
            xw.WriteEndElement();
        }

        /// <summary>
        /// Write Peptide-Evidence in SpecItem into the filestream
        /// </summary>
        /// <param name="xw"></param>
        /// <param name="refType"></param>
        private void WritePepEvidenceInSpecItem(XmlWriter xw, PeptideEvidenceRefType refType)
        {
            xw.WriteStartElement("PeptideEvidenceRef");
            xw.WriteAttributeString("peptideEvidence_ref", refType.peptideEvidence_ref);
            xw.WriteEndElement();
        }

        /// <summary>
        /// Writes Spec-Collection into filestream
        /// </summary>
        /// <param name="xw"></param>
        private void WriteSpecCollection(XmlWriter xw)
        {
            // Merges every spectrum file into one in-memory list before writing, in the order
            // GetFiles returns the files, which is not guaranteed to follow the counter.
            DirectoryInfo directory = new DirectoryInfo(_specFolder);
            FileInfo[] files = directory.GetFiles();

            SpectrumIdentification wholeSpecResultTypes = new SpectrumIdentification();

            foreach (FileInfo file in files)
            {
                SpectrumIdentification specListTmp = SpectrumIdentification.LoadSpecCollection(file.FullName);
                wholeSpecResultTypes.SpectrumIdentificationResult.AddRange(specListTmp.SpectrumIdentificationResult);
            }
            WriteSpecList(xw, wholeSpecResultTypes);
        }

        /// <summary>
        /// Generate InputsNode for db-Files
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="isDecoy"></param>
        private void CreateDbInputsNode(string dbFile, bool isDecoy = false)
        {
            // Ids count from 1 using the current list size. The database registered first gets
            // SearchDBPrefix plus 1, and the next one SearchDBPrefix plus 2.
            string nodeId = MSConstants.SearchDBPrefix + (_inputs.SearchDatabase.Count + 1);
            string filename = Path.GetFullPath(dbFile);
            _inputs.SearchDatabase.Add(new SearchDatabaseType
            {
                id = nodeId,
                location = new Uri(filename).ToString(),
                DatabaseName =  new ParamType {Item = new UserParamType {name = new FileInfo(dbFile).Name}},
                FileFormat = new FileFormatType
                {
                    cvParam = new CVParamType
                    {
                        cvRef = MSConstants.PsiMsId,
                        accession = MSConstants.FastaFileAccession,
                        name = MSConstants.FastaFilename
                    }
                }
            });

            // The cvParam is set on the entry just added, the last in the list. Decoy databases
            // get the decoy term, and target databases get the search-database term.
            if (isDecoy)
            {
                _inputs.SearchDatabase[_inputs.SearchDatabase.Count - 1].cvParam = new List<CVParamType>()
                {
                    new CVParamType()
                    {
                        accession = MSConstants.DecoyDbAccession,
                        name = MSConstants.DecoyName,
                        cvRef = MSConstants.PsiMsId
                    }
                };
            }
            else
            {
                // The target term name comes from the parsed PSI file, so ParsePsiFile must have
                // loaded SearchDBAccession before this runs.
                _inputs.SearchDatabase[_inputs.SearchDatabase.Count - 1].cvParam = new List<CVParamType>()
                {
                    new CVParamType()
                    {
                        accession = MSConstants.SearchDBAccession, 
                        name = _psiDictionary[MSConstants.SearchDBAccession], 
                        cvRef = MSConstants.PsiMsId
                    }
                };
            }
            
            // Recorded once the entry is complete; CreateDbSequences reads it for each sequence's
            // searchDatabase_ref.
            _dbDictionary.Add(isDecoy, nodeId);
        }

        /// <summary>
        /// Creates the analysis-Collection
        /// </summary>
        private void CreateAnalysisCollection()
        {
            // Builds one SpectrumIdentification per pair of spectra data and database. One
            // spectrum file with a target and a decoy database gives two entries, numbered 1 and
            // 2. SpectraData must already be set by CreateSpectraInputsNode, or the loop throws.
            _analysisCollection = new AnalysisCollectionType {SpectrumIdentification = new List<SpectrumIdentificationType>()};
            int counterId = 1;

            foreach (SpectraDataType spDataType in _inputs.SpectraData)
            {
                foreach (SearchDatabaseType dbType in _inputs.SearchDatabase)
                {
                    SpectrumIdentificationType specIdType = new SpectrumIdentificationType()
                    {
                        id = MSConstants.SpectrumIdentificationIdPrefix + counterId,
                        spectrumIdentificationProtocol_ref = MSConstants.SpecIdentProtocol,
                        spectrumIdentificationList_ref = MSConstants.SpectrumIdentificationListRef,
                        InputSpectra = new List<InputSpectraType>()
                        {
                            new InputSpectraType() {spectraData_ref = spDataType.id}
                        },
                        SearchDatabaseRef = new List<SearchDatabaseRefType>()
                        {
                            new SearchDatabaseRefType() {searchDatabase_ref = dbType.id}
                        }
                    };
                    _analysisCollection.SpectrumIdentification.Add(specIdType);
                    counterId++;
                }
            }
        }

        /// <summary>
        /// Creates the analysis-Protocol 
        /// </summary>
        private void CreateAnalysisProtocolCollection()
        {
            _analysisProtocolCollection = new AnalysisProtocolCollectionType {SpectrumIdentificationProtocol = new List<SpectrumIdentificationProtocolType>()};
            SpectrumIdentificationProtocolType specProType = new SpectrumIdentificationProtocolType
            {
                Threshold = new ParamListType(),
                id = MSConstants.SpecIdentProtocol,
                analysisSoftware_ref = MSConstants.AnalysisSwId,
                SearchType = new ParamType
                {
                    Item = new CVParamType
                    {
                        accession = MSConstants.MsMsSearchAccession,
                        name = MSConstants.MsMsSearchName,
                        cvRef = MSConstants.PsiMsId
                    }
                }
            };

            // Records selected search settings as named user parameters.
            specProType.AdditionalSearchParams = AddUserParamsToAdditionalSearchParams();

            // Declares that no score threshold was applied, consistent with every item being
            // written with passThreshold set to true.
            CVParamType cv = new CVParamType {name = MSConstants.NoThresholdName, accession = MSConstants.NoThresholdAccession, cvRef = MSConstants.PsiMsId};
            specProType.Threshold.Items = new List<AbstractParamType> {cv};

            // Added to the list before its remaining properties are set. The list holds the same
            // object, so the later assignments still appear in the output.
            _analysisProtocolCollection.SpectrumIdentificationProtocol.Add(specProType);

            specProType.ModificationParams = AddModificationToAnalysisProtocol();
            specProType.Enzymes = AddEnzymeToAnalysisProtocol();

            // Fragment tolerance comes from the MS2 setting and parent tolerance from the MS1
            // setting.
            specProType.FragmentTolerance = GetToleranceBorders(Settings.Ms2Tolerance);
            specProType.ParentTolerance = GetToleranceBorders(Settings.Ms1Tolerance);
        }

        /// <summary>
        /// Add user-params to the analysis protocol
        /// </summary>
        private ParamListType AddUserParamsToAdditionalSearchParams()
        {
            ParamListType plt = new ParamListType {Items = new List<AbstractParamType>()};

            // Values are converted with ToString using the current culture.
            plt.Items.Add(new UserParamType { name = "TargetDecoyApproach", value = Settings.GenerateDecoyDb.ToString() });
            plt.Items.Add(new UserParamType { name = "NumMatchesPerSpec", value = Settings.MaxRank.ToString() });
            plt.Items.Add(new UserParamType { name = "MaxNumModifications", value = Settings.MaxNoModifs.ToString() });
            plt.Items.Add(new UserParamType { name = "MinPepLength", value = Settings.MinimumPepLength.ToString() });
            plt.Items.Add(new UserParamType { name = "MaxPepLength", value = Settings.MaximumPepLength.ToString() });
            // The charge bounds come from the considered charges, so charges 2, 3 and 4 give
            // MinCharge 2 and MaxCharge 4.
            plt.Items.Add(new UserParamType { name = "MinCharge", value = Settings.ConsideredCharges.Min().ToString() });
            plt.Items.Add(new UserParamType { name = "MaxCharge", value = Settings.ConsideredCharges.Max().ToString() });

            return plt;
        }

        /// <summary>
        /// Add the chosen Enzyme to the Analysis protocol
        /// </summary>
        /// <returns></returns>
        private EnzymesType AddEnzymeToAnalysisProtocol()
        {
            // A single enzyme is written, with the fixed id Enz1.
            EnzymesType eType = new EnzymesType {independent = false, Enzyme = new List<EnzymeType>()};

            EnzymeType enz = new EnzymeType();

            enz.name = Settings.MyEnzyme.Name;
            enz.id = "Enz1";

            enz.missedCleavagesSpecified = true;
            enz.missedCleavages = Settings.MissedCleavages;

            enz.semiSpecificSpecified = true;
            // Any specificity other than FULL is reported as semi-specific.
            enz.semiSpecific = Settings.MyEnzyme.Specificity != Enzyme.CLEAVAGE_SPECIFICITY.FULL;

            enz.EnzymeName = new ParamListType {Items = new List<AbstractParamType>()};
            // The accession is found by searching the PSI dictionary for the enzyme's name, so it
            // depends on that name matching a PSI term exactly.
            enz.EnzymeName.Items.Add(new CVParamType
            {
                cvRef = MSConstants.PsiMsId, 
                name = Settings.MyEnzyme.Name, 
                accession = _psiDictionary.FindKeyByValue(Settings.MyEnzyme.Name)
            });

            eType.Enzyme.Add(enz);

            return eType;
        }

        /// <summary>
        /// Add all used Modifications to Analysis Protocoll.
        /// </summary>
        private List<SearchModificationType> AddModificationToAnalysisProtocol()
        {
            List<SearchModificationType> psmList = new List<SearchModificationType>();
            // One search modification is written per selected modification. Its mass is chosen by
            // the monoisotopic-mass setting and narrowed to float.
            foreach (Modification mod in Settings.SelectedModifications)
            {
                SearchModificationType psmTmp = new SearchModificationType
                {
                    residues = mod.AA.ToString(), massDelta = (float) mod.Mass(Settings.ChemicalData.UseMonoisotopicMass), 
                    fixedMod = mod.Fixed
                };

                // A blank amino acid is written as ".", the same marker WriteModificationElement
                // uses for a null residue list.
                if (psmTmp.residues == " ")
                {
                    psmTmp.residues = ".";
                }

                // The title is searched among Unimod names. A result equal to AccNotFound falls
                // back to the PSI-MS unknown-modification accession with the title as its name.
                // Any other result is used as a Unimod accession under the Unimod cvRef.
                string accession = _unimodDictionary.FindKeyByValue(mod.Title);

                if (accession.Equals(MSConstants.AccNotFound))
                {
                    psmTmp.cvParam = new List<CVParamType>()
                    {
                        new CVParamType()
                        {
                            accession = MSConstants.AccUnknownModif,
                            name = mod.Title,
                            cvRef = MSConstants.PsiMsId
                        }
                    };
                }
                else
                {
                    psmTmp.cvParam = new List<CVParamType>()
                    {
                        new CVParamType()
                        {
                            accession = accession,
                            name = mod.Title,
                            cvRef = MSConstants.UnimodId
                        }
                    };
                }

                // Modifications tied to neither terminus get no SpecificityRules and are added
                // directly.
                if (!mod.NTerminal && !mod.CTerminal)
                {
                    psmList.Add(psmTmp);
                    continue;
                }

                // A modification can carry both an N-terminal and a C-terminal rule.
                // ProteinTerminus selects protein-terminal instead of peptide-terminal accessions
                // for both, and every rule name is read from the PSI dictionary.
                psmTmp.SpecificityRules = new List<CVParamType>();
                if (mod.NTerminal)
                {
                    CVParamType cv = new CVParamType {cvRef = MSConstants.PsiMsId};
                    if (mod.ProteinTerminus)
                    {
                        cv.accession = MSConstants.AccProtNterm;
                        cv.name = _psiDictionary[MSConstants.AccProtNterm];  
                    }
                    else
                    {
                        cv.accession = MSConstants.AccNterm;
                        cv.name = _psiDictionary[MSConstants.AccNterm];
                    }
                    psmTmp.SpecificityRules.Add(cv);
                }

                if (mod.CTerminal)
                {
                    CVParamType cv = new CVParamType {cvRef = MSConstants.PsiMsId};
                    if (mod.ProteinTerminus)
                    {
                        cv.accession = MSConstants.AccProtCterm;
                        cv.name = _psiDictionary[MSConstants.AccProtCterm];
                    }
                    else
                    {
                        cv.accession = MSConstants.AccCterm;
                        cv.name = _psiDictionary[MSConstants.AccCterm];
                    }
                    
                    psmTmp.SpecificityRules.Add(cv);
                }

                psmList.Add(psmTmp);
            }

            return psmList;
        }

        /// <summary>
        /// Get Borders of given tolerance
        /// </summary>
        /// <param name="tol"></param>
        /// <returns></returns>
        private List<CVParamType> GetToleranceBorders(Tolerance tol)
        {
            // Produces the upper bound followed by the lower bound, both with the same value and
            // unit; only the accession and the name fragment differ.
            List<CVParamType> cvList = new List<CVParamType>();

            CVParamType tolCv = GetToleranceBorder(tol, MSConstants.ToleranceUpperString);
            tolCv.accession = MSConstants.ToleranceUpperAcc;
            cvList.Add(tolCv);

            CVParamType tolCvMinus = GetToleranceBorder(tol, MSConstants.ToleranceLowerString);
            tolCvMinus.accession = MSConstants.ToleranceLowerAcc;
            cvList.Add(tolCvMinus);
            return cvList;
        }

        /// <summary>
        /// Get Borders of given tolerance for the given forName
        /// </summary>
        /// <param name="tol"></param>
        /// <param name="forName"></param>
        /// <returns></returns>
        private CVParamType GetToleranceBorder(Tolerance tol, string forName)
        {
            CVParamType cv = new CVParamType {cvRef = MSConstants.PsiMsId, unitCvRef = MSConstants.UoId};

            // DA and MMU map to their own units; every other unit is written as ppm.
            switch (tol.Unit)
            {
                case MassUnit.DA:
                    cv.unitName = MSConstants.UnitNameDa;
                    cv.unitAccession = MSConstants.AccDa;
                    break;
                case MassUnit.MMU:
                    cv.unitName = MSConstants.UnitNameMmu;
                    cv.unitAccession = MSConstants.AccMmu;
                    break;
                default:
                    cv.unitName = MSConstants.UnitNamePpm;
                    cv.unitAccession = MSConstants.AccPpm;
                    break;
            }

            // The name is assembled around forName, which is the upper or lower marker.
            cv.name = MSConstants.ToleranceValueStringP1 + forName + MSConstants.ToleranceValueStringP2;
            cv.value = tol.Value.ToString(CultureInfo.InvariantCulture);

            return cv;
        }

        /// <summary>
        /// Fills Pep and PepEvidence collection
        /// </summary>
        /// <param name="results"></param>
        /// <param name="mappingIdentifier"></param>
        /// <param name="spec"></param>
        /// <param name="specTitleMap"></param>
        /// <param name="isDecoy"></param>
        private void CreatePeptide(PrecusorResults2 results, Dictionary<int, string> mappingIdentifier, Spectrum spec, Dictionary<int, string> specTitleMap, bool isDecoy = false)
        {
            // One result object is created per spectrum and kept only if at least one item was
            // added. Each peptide yields one item per database-file key in ProteinReferences, and
            // that item holds an evidence ref for every protein key across the file's sequences.
            // For example, two file keys listing two protein keys and one protein key give two
            // items, with two refs and one ref.
            SpectrumIdentificationResultType specResult = CreateSpectrumIdentificationResultType(spec, specTitleMap, isDecoy);

            foreach (double score in results.Keys)
            {
                List<PeptideWithPrecursor> value = results[score];
                foreach (PeptideWithPrecursor pep in value)
                {
                    PeptideType peptideType = CreateNewPeptide(pep.Peptide);

                    // Added once per occurrence, so repeats across spectra are kept here and
                    // removed by id in WritePeptides.
                    _peptides.PeptideTypes.Add(peptideType);

                    foreach (string dbFile in pep.Peptide.ProteinReferences.Keys)
                    {
                        // Each item takes the current _countSpecItems, which is incremented only
                        // after the item is added to the result.
                        SpectrumIdentificationItemType item = CreateSpectrumIdentificationItemType(peptideType, pep, score);
                        Dictionary<byte[], HashSet<int>> references = pep.Peptide.ProteinReferences[dbFile];

                        foreach (byte[] sequence in pep.Peptide.ProteinReferences[dbFile].Keys)
                        {
                            foreach (int proteinKey in references[sequence])
                            {
                                PeptideEvidenceType pepE = GeneratePeptideEvidenceType(mappingIdentifier, proteinKey, peptideType, isDecoy);

                                // Duplicate evidence is kept here as well and removed by id when
                                // written.
                                _peptides.PeptideEvidenceTypes.Add(pepE);

                                PeptideEvidenceRefType peptideEvidenceRefType = new PeptideEvidenceRefType
                                {
                                    peptideEvidence_ref = pepE.id
                                };
                                item.PeptideEvidenceRef.Add(peptideEvidenceRefType);
                            }
                        }

                        specResult.SpectrumIdentificationItem.Add(item);
                        _countSpecItems++;
                    }
                }
            }

            if (specResult.SpectrumIdentificationItem.Count > 0)
            {
                _spectrumIdentification.Add(specResult);
            }
        }

        /// <summary>
        /// Generates the PeptideEvidence for the PepType
        /// </summary>
        /// <param name="mappingIdentifier"></param>
        /// <param name="proteinKey"></param>
        /// <param name="peptideType"></param>
        /// <param name="isDecoy"></param>
        /// <returns></returns>
        private PeptideEvidenceType GeneratePeptideEvidenceType(Dictionary<int, string> mappingIdentifier, int proteinKey, PeptideType peptideType, bool isDecoy)
        {
            // mappingIdentifier must contain every protein key, or the indexer throws
            // KeyNotFoundException. The evidence id is the peptide id, the separator and the
            // protein identifier, so the same peptide in the same protein always produces the same
            // id.
            PeptideEvidenceType pepE = new PeptideEvidenceType
            {
                dBSequence_ref = MSConstants.DbSeqPrefix + mappingIdentifier[proteinKey],
                peptide_ref = peptideType.id,
                isDecoy = isDecoy
            };
            pepE.id = pepE.peptide_ref + MSConstants.MsSeparator + mappingIdentifier[proteinKey];
            return pepE;
        }

        /// <summary>
        /// Create the Spectrum Identification Result-Type
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="specTitleMap"></param>
        /// <param name="isDecoy"></param>
        /// <returns></returns>
        private static SpectrumIdentificationResultType CreateSpectrumIdentificationResultType(Spectrum spec, Dictionary<int, string> specTitleMap, bool isDecoy = false)
        {
            // spectrumID is the invariant-culture text of SpectrumId. The result id adds the decoy
            // or target prefix to it, so decoy and target results for the same spectrum get
            // different ids.
            SpectrumIdentificationResultType specResult = new SpectrumIdentificationResultType
            {
                spectrumID = spec.SpectrumId.ToString(CultureInfo.InvariantCulture)
            };

            specResult.id = isDecoy ? MSConstants.SpecIdentDecoyResultPrefix + specResult.spectrumID : MSConstants.SpecIdentResultPrefix + specResult.spectrumID;
            specResult.spectraData_ref = MSConstants.SpectraPrefix;
            specResult.name = spec.ScanNumber.ToString();
            specResult.SpectrumIdentificationItem = new List<SpectrumIdentificationItemType>();

            // specTitleMap must contain the spectrum's id, or the indexer throws. The
            // retention-time parameter carries unit fields that WriteSpecResultItem writes because
            // its name equals RtName.
            specResult.cvParam = new List<CVParamType>
            {
                new CVParamType
                {
                    cvRef = MSConstants.PsiMsId,
                    accession = MSConstants.SpecTitleAccession,
                    name = MSConstants.SpecTitleName,
                    value = specTitleMap[spec.SpectrumId]
                },
                new CVParamType
                {
                    cvRef = MSConstants.PsiMsId,
                    accession = MSConstants.RtAccession,
                    name = MSConstants.RtName,
                    value = spec.RT.ToString(CultureInfo.InvariantCulture),
                    unitCvRef = MSConstants.UoId,
                    unitAccession = MSConstants.RtUnitAccession,
                    unitName = MSConstants.RtUnitName
                },
            };

            return specResult;
        }

        /// <summary>
        /// Creates Spectrum-Identification-ItemType
        /// </summary>
        /// <param name="peptideType"></param>
        /// <param name="pep"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        private SpectrumIdentificationItemType CreateSpectrumIdentificationItemType(PeptideType peptideType, PeptideWithPrecursor pep, double score)
        {
            // The calculated m/z is recomputed from the precursor's charge and uncharged mass
            // using the monoisotopic-mass setting. passThreshold is always true because no
            // threshold is applied.
            return new SpectrumIdentificationItemType
            {
                id = MSConstants.SpecItemIdPrefix + _countSpecItems,
                peptide_ref = peptideType.id,
                chargeState = pep.Precursor.Charge,
                experimentalMassToCharge = pep.Precursor.MOverZ,
                calculatedMassToChargeSpecified = true,
                calculatedMassToCharge = ChemicalUtils.CalculatePrecursorMassToCharge(pep.Precursor.Charge, pep.Precursor.UnChargedMass, Settings.ChemicalData.UseMonoisotopicMass),
                rank = pep.Peptide.MSAmandaRank,
                passThreshold = true,
                PeptideEvidenceRef = new List<PeptideEvidenceRefType>(),
                cvParam = new List<CVParamType>()
                {
                    new CVParamType()
                    {
                        // The score is written as -10 times log10(score): 0.001 gives 30 and 1
                        // gives 0. A score of 0 gives positive infinity.
                        accession = MSConstants.AmandaScoreAccession, name = MSConstants.AmandaScoreName, cvRef = MSConstants.PsiMsId,
                        value = (-10 * Math.Log10(score)).ToString(CultureInfo.InvariantCulture)
                    },
                    new CVParamType()
                    {
                        accession = MSConstants.MatchedPeaksAccession, name = MSConstants.MatchedPeaksName, cvRef = MSConstants.PsiMsId,
                        value = pep.Peptide.MatchedIons.ToString()
                    }
                }
            };
        }

        /// <summary>
        /// Generates new Peptide out of Pep
        /// </summary>
        /// <param name="pep"></param>
        /// <returns></returns>
        private PeptideType CreateNewPeptide(Utils.Peptide pep)
        {
            // PeptideSequence decodes the sequence bytes as UTF-8.
            PeptideType peptideType = new PeptideType
            {
                PeptideSequence = Encoding.UTF8.GetString(pep.Sequence), Modification = new List<ModificationType>()
            };

            // The id is the sequence, the separator, and one digit per modification slot, with 1
            // where a modification is present. For sequence PEPK with slots [null, mod, null,
            // null], the id is PEPK, the separator and 0100, and the modification gets location 1.
            string pepId = peptideType.PeptideSequence + MSConstants.MsSeparator;
            for (int i = 0; i < pep.Modifications.Length; i++)
            {
                if (pep.Modifications[i] == null)
                {
                    pepId += "0";
                    continue;
                }

                pepId += "1";

                ModificationType modification = CreateModificationType(pep, i);

                // When the modification names no specific amino acid, the residue is taken from
                // the sequence at the same index i, so slot 1 of PEPK gives E.
                if (!pep.Modifications[i].AA.Equals(' '))
                {
                    modification.residues = new[] {pep.Modifications[i].AA.ToString()};
                }
                else
                {
                    string converted = Encoding.Default.GetString(pep.Sequence);
                    modification.residues = new[] {converted[i].ToString()};
                }
                
                peptideType.Modification.Add(modification);
            }

            peptideType.id = pepId;

            return peptideType;
        }

        /// <summary>
        /// Creates Modification-Type out of Pep
        /// </summary>
        /// <param name="pep"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private ModificationType CreateModificationType(Utils.Peptide pep, int i)
        {
            // A title without a Unimod entry gets the PSI-MS unknown-modification term, as in the
            // search modifications.
            string accession = _unimodDictionary.FindKeyByValue(pep.Modifications[i].Title);
            bool unknown = accession.Equals(MSConstants.AccNotFound);
            // location is the slot index i, the same index that set this modification's digit in
            // the peptide id.
            return new ModificationType
            {
                locationSpecified = true,
                monoisotopicMassDeltaSpecified = true,
                location = i,
                monoisotopicMassDelta = pep.Modifications[i].Mass(Settings.ChemicalData.UseMonoisotopicMass),
                cvParam = new List<CVParamType>
                {
                    new CVParamType
                    {
                        accession = unknown ? MSConstants.AccUnknownModif : accession,
                        name = pep.Modifications[i].Title,
                        cvRef = unknown ? MSConstants.PsiMsId : MSConstants.UnimodId
                    }
                }
            };
        }
        
        #endregion
    }
}
