using System.Collections.Generic;
using System.Linq;
using MSAmanda.Utils;

namespace MSAmanda.Core
{
    /// <summary>
    /// A peptide of the database with one set of modifications and its neutral mass.
    /// </summary>
    public class CandidatePeptide
    {
        public string Sequence;
        public Modification[] Modifications;
        public double Mass;
        public HashSet<int> ProteinKeys;

        /// <summary>
        /// Sequence with its modifications, e.g. "PEPM[4:Oxidation]K"; equal keys are the same
        /// peptide.
        /// </summary>
        public string Key;
    }

    /// <summary>
    /// Digests proteins with the settings' enzyme and adds fixed and variable modifications.
    /// </summary>
    public class PeptideGenerator
    {
        private readonly Settings _settings;
        private readonly bool _mono;

        public PeptideGenerator(Settings settings)
        {
            _settings = settings;
            _mono = settings.ChemicalData.UseMonoisotopicMass;
        }

        /// <summary>
        /// All modified peptides of the proteins (map key -> sequence). A sequence found in several
        /// proteins is one peptide holding all their keys.
        /// </summary>
        public List<CandidatePeptide> Generate(Dictionary<int, string> proteins)
        {
            // sequence and whether it starts a protein -> protein keys
            var digested = new Dictionary<(string, bool), HashSet<int>>();
            foreach (var protein in proteins)
            {
                foreach (var (start, length) in Digest(protein.Value))
                {
                    var key = (protein.Value.Substring(start, length), start == 0);
                    if (!digested.TryGetValue(key, out var keys))
                    {
                        digested[key] = keys = new HashSet<int>();
                    }
                    keys.Add(protein.Key);
                }
            }

            var candidates = new List<CandidatePeptide>();
            foreach (var entry in digested)
            {
                candidates.AddRange(Modify(entry.Key.Item1, entry.Key.Item2, entry.Value));
            }
            return candidates;
        }

        /// <summary>
        /// Start and length of every peptide of the protein that the enzyme, its specificity, the
        /// missed cleavages and the length limits allow.
        /// </summary>
        public IEnumerable<(int Start, int Length)> Digest(string protein)
        {
            var enzyme = _settings.MyEnzyme;
            var anySite = enzyme.CleavageSites == "X" || enzyme.CleavageSites == "";
            var n = protein.Length;
            // isEnd[i]: a peptide may start or end at boundary i (between residue i-1 and i).
            var isEnd = new bool[n + 1];
            var innerSites = new int[n + 1];
            isEnd[0] = isEnd[n] = true;
            for (var i = 1; i < n; i++)
            {
                var site = enzyme.Offset == 1 ? protein[i - 1] : protein[i];
                var other = enzyme.Offset == 1 ? protein[i] : protein[i - 1];
                var cut = anySite || (enzyme.CleavageSites.IndexOf(site) >= 0 && enzyme.CleavageInhibitors.IndexOf(other) < 0);
                isEnd[i] = cut;
                innerSites[i] = innerSites[i - 1] + (cut && !anySite ? 1 : 0);
            }

            for (var start = 0; start < n; start++)
            {
                for (var end = start + _settings.MinimumPepLength; end <= n && end - start <= _settings.MaximumPepLength; end++)
                {
                    if (end > start && innerSites[end - 1] - innerSites[start] > _settings.MissedCleavages)
                    {
                        break;
                    }
                    if (end > start && IsSpecific(isEnd[start], isEnd[end]))
                    {
                        yield return (start, end - start);
                    }
                }
            }
        }

        private bool IsSpecific(bool nTermCleaved, bool cTermCleaved)
        {
            switch (_settings.MyEnzyme.Specificity)
            {
                case Enzyme.CLEAVAGE_SPECIFICITY.SEMI:
                    return nTermCleaved || cTermCleaved;
                case Enzyme.CLEAVAGE_SPECIFICITY.SEMI_N_TERM:
                    return nTermCleaved;
                case Enzyme.CLEAVAGE_SPECIFICITY.SEMI_C_TERM:
                    return cTermCleaved;
                default:
                    return nTermCleaved && cTermCleaved;
            }
        }

        /// <summary>
        /// Fixed modifications go on every slot they fit; variable ones are combined on the first
        /// MaxNumberModSites free slots with at most MaxNoDynModifs per peptide and MaxNoModifs of
        /// one title.
        /// </summary>
        public IEnumerable<CandidatePeptide> Modify(string sequence, bool proteinNTerm, HashSet<int> proteinKeys)
        {
            var length = sequence.Length;
            var mods = new Modification[length + 2];
            var variableSites = new List<(int Slot, List<Modification> Mods)>();
            for (var slot = 0; slot < length + 2; slot++)
            {
                var fitting = _settings.SelectedModifications.Where(m => Fits(m, sequence, slot, proteinNTerm)).ToList();
                mods[slot] = fitting.FirstOrDefault(m => m.Fixed);
                var variable = fitting.Where(m => !m.Fixed).ToList();
                if (mods[slot] == null && variable.Count > 0 && variableSites.Count < _settings.MaxNumberModSites)
                {
                    variableSites.Add((slot, variable));
                }
            }

            var baseMass = ChemicalUtils.Water(_mono);
            foreach (var residue in sequence)
            {
                baseMass += _mono ? ChemicalUtils.AminoAcids[residue].Mono : ChemicalUtils.AminoAcids[residue].Avg;
            }
            return Combine(sequence, proteinKeys, baseMass, mods, variableSites, 0, 0, new Dictionary<string, int>());
        }

        private IEnumerable<CandidatePeptide> Combine(string sequence, HashSet<int> proteinKeys, double baseMass, Modification[] mods,
            List<(int Slot, List<Modification> Mods)> sites, int index, int used, Dictionary<string, int> usedByTitle)
        {
            if (index == sites.Count)
            {
                yield return CreateCandidate(sequence, proteinKeys, baseMass, (Modification[])mods.Clone());
                yield break;
            }

            foreach (var candidate in Combine(sequence, proteinKeys, baseMass, mods, sites, index + 1, used, usedByTitle))
            {
                yield return candidate;
            }
            if (used >= _settings.MaxNoDynModifs)
            {
                yield break;
            }
            var slot = sites[index].Slot;
            foreach (var mod in sites[index].Mods)
            {
                usedByTitle.TryGetValue(mod.Title, out var sameTitle);
                if (sameTitle >= _settings.MaxNoModifs)
                {
                    continue;
                }
                mods[slot] = mod;
                usedByTitle[mod.Title] = sameTitle + 1;
                foreach (var candidate in Combine(sequence, proteinKeys, baseMass, mods, sites, index + 1, used + 1, usedByTitle))
                {
                    yield return candidate;
                }
                usedByTitle[mod.Title] = sameTitle;
                mods[slot] = null;
            }
        }

        private CandidatePeptide CreateCandidate(string sequence, HashSet<int> proteinKeys, double baseMass, Modification[] mods)
        {
            var mass = baseMass;
            var key = new System.Text.StringBuilder(sequence);
            for (var slot = 0; slot < mods.Length; slot++)
            {
                if (mods[slot] != null)
                {
                    mass += mods[slot].Mass(_mono);
                    key.Append('[').Append(slot).Append(':').Append(mods[slot].Title).Append(']');
                }
            }
            return new CandidatePeptide { Sequence = sequence, Modifications = mods, Mass = mass, ProteinKeys = proteinKeys, Key = key.ToString() };
        }

        /// <summary>
        /// Terminal modifications fit slot 0 or L+1 (with their residue, if they name one; protein
        /// N-terminal ones only at the protein's start), the others a residue slot of their amino
        /// acid.
        /// </summary>
        private static bool Fits(Modification mod, string sequence, int slot, bool proteinNTerm)
        {
            var length = sequence.Length;
            if (mod.NTerminal)
            {
                return slot == 0 && (mod.AA == ' ' || mod.AA == sequence[0]) && (!mod.ProteinTerminus || proteinNTerm);
            }
            if (mod.CTerminal)
            {
                return slot == length + 1 && (mod.AA == ' ' || mod.AA == sequence[length - 1]);
            }
            return slot >= 1 && slot <= length && mod.AA == sequence[slot - 1];
        }
    }
}
