using System;
using System.Collections.Generic;

namespace MSAmanda.Utils
{
    public enum MassUnit
    {
        DA,
        MMU,
        PPM
    }

    /// <summary>
    /// A mass tolerance; ppm is taken relative to the mass it is applied to.
    /// </summary>
    public class Tolerance
    {
        public double Value { get; set; }
        public MassUnit Unit { get; set; }

        public Tolerance(double value, MassUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// The tolerance in Dalton at the given mass, e.g. 10 ppm at 1000 gives 0.01.
        /// </summary>
        public double InDalton(double mass)
        {
            switch (Unit)
            {
                case MassUnit.PPM:
                    return mass * Value / 1000000.0;
                case MassUnit.MMU:
                    return Value / 1000.0;
                default:
                    return Value;
            }
        }
    }

    public class Enzyme
    {
        public enum CLEAVAGE_SPECIFICITY
        {
            FULL,
            SEMI,
            SEMI_N_TERM,
            SEMI_C_TERM
        }

        public string Name { get; set; } = "";
        public string CleavageSites { get; set; } = "";
        public string CleavageInhibitors { get; set; } = "";

        /// <summary>
        /// 0 cuts before a cleavage site residue, 1 after it.
        /// </summary>
        public int Offset { get; set; }
        public CLEAVAGE_SPECIFICITY Specificity { get; set; }
    }

    /// <summary>
    /// Mass mode and the ion types of the instrument settings. An instrument is named by its ion
    /// list, e.g. "b, y, -H2O, -NH3".
    /// </summary>
    public class ChemicalData
    {
        public static readonly string[] IonTokens = { "a", "b", "c", "x", "y", "z", "z+1", "z+2", "-H2O", "-NH3" };

        public bool UseMonoisotopicMass { get; set; } = true;
        public Dictionary<string, HashSet<string>> Instruments { get; } = new Dictionary<string, HashSet<string>>();
        public HashSet<string> CurrentInstrumentSetting { get; set; } = new HashSet<string>();

        /// <summary>
        /// Each name is a comma-separated ion list; an unknown token throws.
        /// </summary>
        public void ReadIonSettingsFromString(string[] instruments)
        {
            foreach (var name in instruments)
            {
                var ions = new HashSet<string>();
                foreach (var token in name.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ion = token.Trim();
                    if (Array.IndexOf(IonTokens, ion) < 0)
                    {
                        throw new ArgumentException("Unknown ion type '" + ion + "' in instrument setting '" + name + "'");
                    }
                    ions.Add(ion);
                }
                Instruments[name] = ions;
            }
        }
    }

    /// <summary>
    /// Search settings; values not given in the settings file keep these defaults.
    /// </summary>
    public class Settings
    {
        public ChemicalData ChemicalData { get; set; } = new ChemicalData();
        public Enzyme MyEnzyme { get; set; } = new Enzyme();
        public List<Modification> SelectedModifications { get; set; } = new List<Modification>();
        public List<int> ConsideredCharges { get; set; } = new List<int>();
        public bool CombineConsideredCharges { get; set; }
        public string FolderName { get; set; } = "DEFAULT";
        public int MissedCleavages { get; set; }
        public Tolerance Ms1Tolerance { get; set; } = new Tolerance(0, MassUnit.DA);
        public Tolerance Ms2Tolerance { get; set; } = new Tolerance(0, MassUnit.DA);
        public int MaxRank { get; set; } = 1;
        public bool GenerateDecoyDb { get; set; }
        public bool ReportBothBestHitsForTD { get; set; }
        public bool PerformDeisotoping { get; set; }
        public int MaxNoModifs { get; set; }
        public int MaxNoDynModifs { get; set; }
        public int MaxNumberModSites { get; set; }
        public int MaxNumberNeutralLoss { get; set; }
        public int MaxNumberNeutralLossModifications { get; set; }
        public int MinimumPepLength { get; set; } = 6;
        public int MaximumPepLength { get; set; } = 20;
        public int LoadedProteinsAtOnce { get; set; } = 1000;
        public int LoadedSpectraAtOnce { get; set; } = 1000;
    }
}
