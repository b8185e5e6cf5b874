namespace MSAmanda.Utils
{
    /// <summary>
    /// A modification of one residue (AA) or of a terminus (AA is ' ' for any residue).
    /// </summary>
    public class Modification
    {
        private readonly double _monoMass;
        private readonly double _avgMass;

        public string Title { get; set; }
        public string FullName { get; set; }
        public char AA { get; set; }
        public bool Fixed { get; set; }
        public bool NTerminal { get; set; }
        public bool CTerminal { get; set; }
        public bool ProteinTerminus { get; set; }
        public double[] NeutralLosses { get; set; }

        /// <summary>
        /// id and isLabel are passed by the catalogue reader (0 and false) and not used by the
        /// search.
        /// </summary>
        public Modification(string title, string fullName, double monoMass, double avgMass, char aa, bool isFixed, double[] neutralLosses,
            bool nTerminal, bool cTerminal, int id, bool proteinTerminus, bool isLabel)
        {
            Title = title;
            FullName = fullName;
            _monoMass = monoMass;
            _avgMass = avgMass;
            AA = aa;
            Fixed = isFixed;
            NeutralLosses = neutralLosses;
            NTerminal = nTerminal;
            CTerminal = cTerminal;
            ProteinTerminus = proteinTerminus;
        }

        public Modification(Modification other)
            : this(other.Title, other.FullName, other._monoMass, other._avgMass, other.AA, other.Fixed, other.NeutralLosses,
                other.NTerminal, other.CTerminal, 0, other.ProteinTerminus, false)
        {
        }

        public double Mass(bool monoisotopic)
        {
            return monoisotopic ? _monoMass : _avgMass;
        }
    }
}
