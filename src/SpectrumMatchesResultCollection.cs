using System.Collections.Generic;

namespace MSAmanda
{
    /// <summary>
    /// The ranked matches of one spectrum.
    /// </summary>
    public class SpectrumMatchesResultCollection
    {
        public Utils.Spectrum spectrum;
        public PrecusorResults2 resultsFirstSearchTarget = new PrecusorResults2();
    }

    /// <summary>
    /// Weighted probability -> the matches with that probability, ascending, so the best
    /// (lowest) comes first.
    /// </summary>
    public class PrecusorResults2 : SortedDictionary<double, List<PeptideWithPrecursor>>
    {
    }

    public class PeptideWithPrecursor
    {
        public Utils.Peptide Peptide { get; set; }
        public Utils.Precursor Precursor { get; set; }
    }
}
