/*
 * Saves and loads intermediate mzIdentML data as XML files through XmlSerializer. XmlFile does the
 * generic work, and each collection class wraps one or two lists of mzIdentML types with its own
 * save and load methods, so saving one and loading it back returns its public properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MSAmanda.MzMl;

namespace MSAmanda.Utils.Output
{
    /// <summary>
    /// Temporary files of the mzIdentML writer: each collection is saved to and loaded from XML
    /// with XmlSerializer.
    /// </summary>
    public static class XmlFile
    {
        public static void Save<T>(T value, string path)
        {
            // File.Create overwrites an existing file at this path.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public static T Load<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // The file must hold XML serialized from T, or deserialization fails.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public class PeptideCollection
    {
        /// <summary>
        /// Lists start empty rather than null, so a new collection saves as valid empty XML.
        /// </summary>
        public List<PeptideType> PeptideTypes { get; set; } = new List<PeptideType>();
        public List<PeptideEvidenceType> PeptideEvidenceTypes { get; set; } = new List<PeptideEvidenceType>();

        public void SavePepCollection(string path) => XmlFile.Save(this, path);

        public static PeptideCollection LoadPepCollection(string path) => XmlFile.Load<PeptideCollection>(path);
    }

    public class DBCollection
    {
        /// <summary>
        /// Also starts empty, so an unfilled collection still round-trips.
        /// </summary>
        public List<DBSequenceType> DbSequenceTypes { get; set; } = new List<DBSequenceType>();

        public void SaveDBCollection(string path) => XmlFile.Save(this, path);

        public static DBCollection LoadDBCollection(string path) => XmlFile.Load<DBCollection>(path);
    }

    public class SpectrumIdentification
    {
        /// <summary>
        /// Saved and loaded through the same XmlFile helpers as the other collections.
        /// </summary>
        public List<SpectrumIdentificationResultType> SpectrumIdentificationResult { get; set; } = new List<SpectrumIdentificationResultType>();

        public void SaveSpecCollection(string path) => XmlFile.Save(this, path);

        public static SpectrumIdentification LoadSpecCollection(string path) => XmlFile.Load<SpectrumIdentification>(path);
    }
}
