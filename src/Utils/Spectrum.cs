using System.Collections.Generic;

namespace MSAmanda.Utils
{
    public class AMassCentroid
    {
        public double Position { get; set; }
        public double Intensity { get; set; }
        public short Charge { get; set; }
    }

    /// <summary>
    /// A precursor: for a spectrum its m/z and charge (0 = unknown); for a match also the
    /// peptide's calculated neutral mass.
    /// </summary>
    public class Precursor
    {
        public double MOverZ { get; set; }
        public int Charge { get; set; }
        public double UnChargedMass { get; set; }
    }

    public class Spectrum
    {
        /// <summary>
        /// Key of the reader's SpectTitleMap.
        /// </summary>
        public int SpectrumId { get; set; }
        public int ScanNumber { get; set; }

        /// <summary>
        /// Retention time in seconds.
        /// </summary>
        public double RT { get; set; }
        public Precursor Precursor { get; set; } = new Precursor();
        public List<AMassCentroid> FragmentsPeaks { get; set; } = new List<AMassCentroid>();
    }

    public class Peptide
    {
        public byte[] Sequence { get; set; }

        /// <summary>
        /// Length of the sequence plus 2: slot 0 is the N-terminus, 1..L the residues, L+1 the
        /// C-terminus.
        /// </summary>
        public Modification[] Modifications { get; set; }

        /// <summary>
        /// Database file -> peptide sequence -> protein keys of the map file.
        /// </summary>
        public Dictionary<string, Dictionary<byte[], HashSet<int>>> ProteinReferences { get; set; } = new Dictionary<string, Dictionary<byte[], HashSet<int>>>();
        public int MSAmandaRank { get; set; }
        public int MatchedIons { get; set; }
    }
}
