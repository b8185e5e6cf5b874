/*
 * Searches prepared spectra against peptide candidates and ranks the hits by a weighted
 * probability where lower is better. The constructor prepares every spectrum once: it sorts and
 * optionally deisotopes the peaks, ranks them by intensity inside 100 m/z windows and picks the
 * precursor charges to try. SearchProteins may be called once per protein batch, and all calls add
 * to the same hit store. A candidate that is already stored for a spectrum and charge is not
 * scored again; its protein keys are merged instead. GetResults reads that store, and
 * CompeteTargetDecoy then compares the outputs of two separate searches, one over targets and one
 * over decoys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MSAmanda.Utils;

namespace MSAmanda.Core
{
    /// <summary>
    /// Searches one batch of spectra against one database, protein batch by protein batch, and
    /// ranks the merged hits.
    /// </summary>
    public class SpectraSearch
    {
        /// <summary>
        /// Number of depths scored; KeptIntensity is sized MaxDepth + 1 so that it can be indexed
        /// by depth directly, and index 0 stays unused.
        /// </summary>
        private const int MaxDepth = 10;
        /// <summary>
        /// A peak at m/z 250.3 falls in window floor(250.3 / 100) = 2.
        /// </summary>
        private const double WindowWidth = 100.0;

        /// <summary>
        /// Mz, Intensity and WindowRank are parallel arrays in ascending m/z order, which
        /// LowerBound needs.
        /// </summary>
        private class PreparedSpectrum
        {
            public Spectrum Spectrum;
            public double[] Mz;
            public double[] Intensity;
            /// <summary>Intensity rank of each peak within its 100 m/z window, from 1.</summary>
            public int[] WindowRank;
            /// <summary>Kept intensity per depth 1..10.</summary>
            public double[] KeptIntensity;
            /// <summary>
            /// Distinct precursor charges to try; a known charge comes first.
            /// </summary>
            public List<int> Charges;
        }

        /// <summary>
        /// One candidate at one charge for one spectrum; ProteinKeys grows whenever the same
        /// peptide comes from another protein or batch.
        /// </summary>
        private class Hit
        {
            public CandidatePeptide Candidate;
            public int Charge;
            public double Score;
            public int MatchedIons;
            public HashSet<int> ProteinKeys;
        }

        private readonly Settings _settings;
        private readonly bool _mono;
        private readonly string _dbFile;
        private readonly List<PreparedSpectrum> _spectra;
        /// <summary>
        /// Maps spectrum id to hits keyed by "candidate key/charge". The store lives across
        /// SearchProteins calls, which is what lets later batches merge protein keys instead of
        /// scoring again.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, Hit>> _hits = new Dictionary<int, Dictionary<string, Hit>>();

        public SpectraSearch(Settings settings, List<Spectrum> spectra, string dbFile)
        {
            _settings = settings;
            _mono = settings.ChemicalData.UseMonoisotopicMass;
            _dbFile = dbFile;
            // Settings read by Prepare, such as deisotoping and considered charges, take effect
            // only here, at construction.
            _spectra = spectra.Select(Prepare).ToList();
        }

        /// <summary>
        /// Scores every peptide of the proteins (map key -> sequence) whose mass fits a spectrum
        /// and keeps the hits until GetResults.
        /// </summary>
        public void SearchProteins(Dictionary<int, string> proteins)
        {
            var candidates = new PeptideGenerator(_settings).Generate(proteins);
            // Sorting by mass lets LowerBound find the first candidate at the lower tolerance
            // edge; the loop below stops at the upper edge.
            candidates.Sort((a, b) => a.Mass.CompareTo(b.Mass));
            var masses = candidates.Select(c => c.Mass).ToArray();

            foreach (var spectrum in _spectra)
            {
                foreach (var charge in spectrum.Charges)
                {
                    // Neutral mass from the precursor m/z: m/z 500.5 at charge 2 gives (500.5 −
                    // proton) × 2, about 998.985.
                    var measured = (spectrum.Spectrum.Precursor.MOverZ - ChemicalUtils.Proton) * charge;
                    // The tolerance is converted to Dalton at the measured mass, so each charge
                    // gets its own window.
                    var tolerance = _settings.Ms1Tolerance.InDalton(measured);
                    // Both window edges are inclusive.
                    for (var i = LowerBound(masses, measured - tolerance); i < masses.Length && masses[i] <= measured + tolerance; i++)
                    {
                        AddHit(spectrum, candidates[i], charge);
                    }
                }
            }
        }

        private void AddHit(PreparedSpectrum spectrum, CandidatePeptide candidate, int charge)
        {
            if (!_hits.TryGetValue(spectrum.Spectrum.SpectrumId, out var hits))
            {
                _hits[spectrum.Spectrum.SpectrumId] = hits = new Dictionary<string, Hit>();
            }
            // The charge is part of the key, so the same peptide at charges 2 and 3 gives two
            // separate hits.
            var key = candidate.Key + "/" + charge;
            if (hits.TryGetValue(key, out var known))
            {
                // A duplicate only adds protein keys; the stored score and matched ions are kept.
                known.ProteinKeys.UnionWith(candidate.ProteinKeys);
                return;
            }

            var ions = FragmentIons(candidate, charge);
            var score = Score(spectrum, ions, out var matched);
            // Candidates with no matched ion are not stored, so a later batch meeting the same key
            // scores it again.
            if (matched > 0)
            {
                // The protein keys are copied into a new set, so later UnionWith calls leave the
                // candidate's own set unchanged.
                hits[key] = new Hit { Candidate = candidate, Charge = charge, Score = score, MatchedIons = matched, ProteinKeys = new HashSet<int>(candidate.ProteinKeys) };
            }
        }

        /// <summary>
        /// The ranked hits by spectrum id: ranks 1..MaxRank over distinct weighted probabilities,
        /// lowest first; equal probabilities share a rank. Spectra without hits are left out.
        /// </summary>
        public Dictionary<int, SpectrumMatchesResultCollection> GetResults()
        {
            var results = new Dictionary<int, SpectrumMatchesResultCollection>();
            foreach (var spectrum in _spectra)
            {
                if (!_hits.TryGetValue(spectrum.Spectrum.SpectrumId, out var hits) || hits.Count == 0)
                {
                    continue;
                }
                var collection = new SpectrumMatchesResultCollection { spectrum = spectrum.Spectrum };
                var rank = 0;
                // Hits with exactly equal scores form one group, and groups run from the lowest
                // score up. Scores 1e-5, 1e-5, 3e-4 get ranks 1, 1, 2.
                foreach (var group in hits.Values.GroupBy(h => h.Score).OrderBy(g => g.Key))
                {
                    // Rank counts groups, not hits. With MaxRank below 1, no group is kept, but
                    // the spectrum still gets an empty collection.
                    if (++rank > _settings.MaxRank)
                    {
                        break;
                    }
                    // ToList runs the projection now. This matters because the lambda captures the
                    // shared rank variable, and deferred evaluation would see a later rank. Within
                    // a group, hits are ordered by candidate key.
                    collection.resultsFirstSearchTarget[group.Key] = group.OrderBy(h => h.Candidate.Key).Select(h => ToResult(h, rank, spectrum.Spectrum)).ToList();
                }
                results[spectrum.Spectrum.SpectrumId] = collection;
            }
            return results;
        }

        private PeptideWithPrecursor ToResult(Hit hit, int rank, Spectrum spectrum)
        {
            // These ASCII bytes serve as both the peptide sequence and the key of its protein
            // references.
            var sequence = Encoding.ASCII.GetBytes(hit.Candidate.Sequence);
            var peptide = new Peptide
            {
                Sequence = sequence,
                Modifications = hit.Candidate.Modifications,
                MSAmandaRank = rank,
                MatchedIons = hit.MatchedIons
            };
            // Protein keys are filed under the database file name given to the constructor.
            peptide.ProteinReferences[_dbFile] = new Dictionary<byte[], HashSet<int>> { { sequence, new HashSet<int>(hit.ProteinKeys.OrderBy(k => k)) } };
            return new PeptideWithPrecursor
            {
                Peptide = peptide,
                Precursor = new Precursor { MOverZ = spectrum.Precursor.MOverZ, Charge = hit.Charge, UnChargedMass = hit.Candidate.Mass }
            };
        }

        /// <summary>
        /// Target-decoy competition: per spectrum only the side with the better (lower) best
        /// weighted probability keeps its hits; a tie keeps the target.
        /// </summary>
        public static void CompeteTargetDecoy(Dictionary<int, SpectrumMatchesResultCollection> target, Dictionary<int, SpectrumMatchesResultCollection> decoy)
        {
            // Only spectra with results on both sides compete. ToList snapshots the ids, because
            // removing entries while Intersect still enumerates target.Keys would fail.
            foreach (var id in target.Keys.Intersect(decoy.Keys).ToList())
            {
                // Compares the first keys, which GetResults inserts as each side's lowest score.
                // The strict < leaves ties to the target.
                if (decoy[id].resultsFirstSearchTarget.Keys.First() < target[id].resultsFirstSearchTarget.Keys.First())
                {
                    target.Remove(id);
                }
                else
                {
                    decoy.Remove(id);
                }
            }
        }

        private PreparedSpectrum Prepare(Spectrum spectrum)
        {
            // Ascending m/z order is needed by the binary searches in Deisotope and Score.
            var peaks = spectrum.FragmentsPeaks.OrderBy(p => p.Position).ToList();
            if (_settings.PerformDeisotoping)
            {
                // Deisotoping runs before ranking, so dropped peaks take no window rank.
                peaks = Deisotope(peaks);
            }

            var prepared = new PreparedSpectrum
            {
                Spectrum = spectrum,
                Mz = peaks.Select(p => p.Position).ToArray(),
                Intensity = peaks.Select(p => p.Intensity).ToArray(),
                WindowRank = new int[peaks.Count],
                KeptIntensity = new double[MaxDepth + 1]
            };
            foreach (var window in Enumerable.Range(0, peaks.Count).GroupBy(i => (int)Math.Floor(prepared.Mz[i] / WindowWidth)))
            {
                var rank = 0;
                // Rank 1 is the most intense peak in its window. OrderByDescending is stable, so
                // equal intensities keep their m/z order.
                foreach (var i in window.OrderByDescending(i => prepared.Intensity[i]))
                {
                    prepared.WindowRank[i] = ++rank;
                    // A peak of rank r counts toward every depth from r to 10. Rank 3 adds to
                    // KeptIntensity[3..10], and ranks above 10 add nothing.
                    for (var depth = rank; depth <= MaxDepth; depth++)
                    {
                        prepared.KeptIntensity[depth] += prepared.Intensity[i];
                    }
                }
            }

            var charges = new List<int>();
            // Charge 0 or below means unknown.
            if (spectrum.Precursor.Charge > 0)
            {
                charges.Add(spectrum.Precursor.Charge);
            }
            // Considered charges are tried when the charge is unknown or combining is on. Known
            // charge 2 with considered {2, 3} and combining gives [2, 3].
            if (spectrum.Precursor.Charge <= 0 || _settings.CombineConsideredCharges)
            {
                charges.AddRange(_settings.ConsideredCharges);
            }
            prepared.Charges = charges.Distinct().ToList();
            return prepared;
        }

        /// <summary>
        /// Drops each peak that lies one isotope step (1.00335 / charge, charge 1 when unknown)
        /// above a more intense peak, within the MS2 tolerance.
        /// </summary>
        private List<AMassCentroid> Deisotope(List<AMassCentroid> peaks)
        {
            // peaks are sorted by m/z, so only the few around one step below each peak are looked at
            var positions = peaks.Select(p => p.Position).ToArray();
            // Each peak is judged against the full original list, so dropping one peak never
            // changes the decision for another.
            return peaks.Where(peak =>
            {
                // Charge 0 or below counts as 1. A peak at 500.0 with charge 2 is checked one half
                // isotope step lower, near 499.498.
                var below = peak.Position - ChemicalUtils.IsotopeStep / Math.Max((int)peak.Charge, 1);
                // The tolerance is taken at the peak's own m/z.
                var tolerance = _settings.Ms2Tolerance.InDalton(peak.Position);
                for (var i = LowerBound(positions, below - tolerance); i < positions.Length && positions[i] <= below + tolerance; i++)
                {
                    // Only a strictly more intense peak removes this one; equal intensities keep
                    // both.
                    if (peaks[i].Intensity > peak.Intensity)
                    {
                        return false;
                    }
                }
                return true;
            }).ToList();
        }

        /// <summary>
        /// m/z of every theoretical fragment ion of the instrument's ion types, with the neutral
        /// losses the settings allow, at charges 1..max(1, precursor charge - 1).
        /// </summary>
        public List<double> FragmentIons(CandidatePeptide peptide, int precursorCharge)
        {
            var ionTypes = _settings.ChemicalData.CurrentInstrumentSetting;
            // Modification slots: index 0 is the N-terminus, 1..length are the residues and length
            // + 1 is the C-terminus.
            var mods = peptide.Modifications;
            var length = peptide.Sequence.Length;
            var residues = new double[length];
            for (var i = 0; i < length; i++)
            {
                var aa = ChemicalUtils.AminoAcids[peptide.Sequence[i]];
                residues[i] = (_mono ? aa.Mono : aa.Avg) + (mods[i + 1]?.Mass(_mono) ?? 0);
            }

            var water = ChemicalUtils.Water(_mono);
            var ammonia = ChemicalUtils.Ammonia(_mono);
            var co = ChemicalUtils.CarbonMonoxide(_mono);
            var hydrogen = ChemicalUtils.Hydrogen(_mono);
            var singlyCharged = new List<double>();
            // A peptide of length n has n − 1 cut sites; length 1 yields no fragments.
            for (var cut = 1; cut < length; cut++)
            {
                // N-terminal fragment of cut residues, C-terminal fragment of the rest
                var b = (mods[0]?.Mass(_mono) ?? 0) + residues.Take(cut).Sum() + ChemicalUtils.Proton;
                // The C-terminal fragment carries the C-terminal modification, water and a proton.
                var y = (mods[length + 1]?.Mass(_mono) ?? 0) + residues.Skip(cut).Sum() + water + ChemicalUtils.Proton;
                // The N-terminal fragment takes slots 0..cut (terminus plus its residues), and the
                // C-terminal fragment takes the rest, including the C-terminal slot.
                var nLosses = ModificationLosses(mods.Take(cut + 1));
                var cLosses = ModificationLosses(mods.Skip(cut + 1));
                var ions = new List<(string Type, double Mass, List<double> Losses)>
                {
                    ("a", b - co, nLosses), ("b", b, nLosses), ("c", b + ammonia, nLosses),
                    ("x", y + co - 2 * hydrogen, cLosses), ("y", y, cLosses), ("z", y - ammonia, cLosses),
                    ("z+1", y - ammonia + hydrogen, cLosses), ("z+2", y - ammonia + 2 * hydrogen, cLosses)
                };
                // Only ion types named in the instrument setting are kept; the "-H2O" and "-NH3"
                // entries switch on the neutral losses below.
                foreach (var ion in ions.Where(i => ionTypes.Contains(i.Type)))
                {
                    singlyCharged.Add(ion.Mass);
                    // With a maximum of 2 and "-H2O" enabled, this adds ion − water and ion − 2 ×
                    // water.
                    for (var n = 1; n <= _settings.MaxNumberNeutralLoss; n++)
                    {
                        if (ionTypes.Contains("-H2O"))
                        {
                            singlyCharged.Add(ion.Mass - n * water);
                        }
                        if (ionTypes.Contains("-NH3"))
                        {
                            singlyCharged.Add(ion.Mass - n * ammonia);
                        }
                    }
                    // Modification losses are cumulative in fragment order: losses [a, b] give ion
                    // − a and ion − a − b.
                    for (var n = 1; n <= Math.Min(_settings.MaxNumberNeutralLossModifications, ion.Losses.Count); n++)
                    {
                        singlyCharged.Add(ion.Mass - ion.Losses.Take(n).Sum());
                    }
                }
            }

            // Fragment charges run up to one below the precursor charge, but never below 1.
            // Precursor charge 3 gives fragment charges 1 and 2.
            var maxCharge = Math.Max(1, precursorCharge - 1);
            var result = new List<double>();
            for (var charge = 1; charge <= maxCharge; charge++)
            {
                // Each singly charged m/z already holds one proton, so charge z adds z − 1 more
                // before dividing. 1001.0 at z = 2 becomes about 501.004.
                result.AddRange(singlyCharged.Select(m => (m + (charge - 1) * ChemicalUtils.Proton) / charge));
            }
            return result;
        }

        /// <summary>
        /// The first non-zero neutral loss of each modification in the fragment.
        /// </summary>
        private static List<double> ModificationLosses(IEnumerable<Modification> mods)
        {
            // Null slots are skipped, and a modification whose losses are all zero contributes
            // nothing.
            return mods.Where(m => m?.NeutralLosses != null && m.NeutralLosses.Any(l => l != 0))
                .Select(m => m.NeutralLosses.First(l => l != 0)).ToList();
        }

        /// <summary>
        /// Weighted probability: for depth d = 1..10 the d most intense peaks of each 100 m/z
        /// window are kept; P_d = P(X &gt;= k_d), X ~ Binomial(ions, d / 100), k_d the ions matched
        /// by a kept peak, weighted by the matched share of kept intensity:
        /// 10^(sum s_d log10 P_d / sum s_d). matched is k_10; 0 means no hit.
        /// </summary>
        private double Score(PreparedSpectrum spectrum, List<double> ions, out int matched)
        {
            // Holds the best (lowest) window rank of any peak within tolerance of each ion, or
            // int.MaxValue if none matches.
            var ionBestRank = new int[ions.Count];
            // A peak that matches several ions is flagged once, so its intensity counts only once.
            var peakMatched = new bool[spectrum.Mz.Length];
            for (var i = 0; i < ions.Count; i++)
            {
                ionBestRank[i] = int.MaxValue;
                var tolerance = _settings.Ms2Tolerance.InDalton(ions[i]);
                for (var p = LowerBound(spectrum.Mz, ions[i] - tolerance); p < spectrum.Mz.Length && spectrum.Mz[p] <= ions[i] + tolerance; p++)
                {
                    peakMatched[p] = true;
                    ionBestRank[i] = Math.Min(ionBestRank[i], spectrum.WindowRank[p]);
                }
            }

            double weightedLog = 0, weights = 0;
            matched = 0;
            for (var depth = 1; depth <= MaxDepth; depth++)
            {
                // k is the number of ions matched by a peak of rank ≤ depth, which is never more
                // at a lower depth.
                var k = ionBestRank.Count(r => r <= depth);
                double matchedIntensity = 0;
                for (var p = 0; p < spectrum.Mz.Length; p++)
                {
                    if (peakMatched[p] && spectrum.WindowRank[p] <= depth)
                    {
                        matchedIntensity += spectrum.Intensity[p];
                    }
                }
                // The share is 0 when a depth keeps no intensity, so that depth carries no weight.
                var share = spectrum.KeptIntensity[depth] > 0 ? matchedIntensity / spectrum.KeptIntensity[depth] : 0;
                // Keeping d peaks per 100 m/z window gives a random match chance of d / 100 per
                // ion.
                weightedLog += share * Log10BinomialTail(ions.Count, k, depth / 100.0);
                weights += share;
                // After the loop, matched holds k at depth 10.
                matched = k;
            }
            // This is a weighted mean in log space: equal shares with log P of −4 and −6 give
            // 10^−5. Without weight or match, the result is 1, the worst score.
            return weights > 0 && matched > 0 ? Math.Pow(10, weightedLog / weights) : 1;
        }

        /// <summary>
        /// log10 P(X &gt;= k) for X ~ Binomial(n, p), summed relative to its first term so that small
        /// tails do not underflow.
        /// </summary>
        public static double Log10BinomialTail(int n, int k, double p)
        {
            // P(X ≥ 0) = 1, so its log is 0.
            if (k <= 0)
            {
                return 0;
            }
            // More successes than trials is impossible, so the probability is 0.
            if (k > n)
            {
                return double.NegativeInfinity;
            }
            // Log of the first tail term, p^k (1 − p)^(n − k) times C(n, k). The binomial
            // coefficient is added by the loop as the sum of ln((n − k + j) / j).
            var logFirst = k * Math.Log(p) + (n - k) * Math.Log(1 - p);
            for (var j = 1; j <= k; j++)
            {
                logFirst += Math.Log(n - k + j) - Math.Log(j);
            }
            // Each following term is the previous one times (n − i) / (i + 1) × p / (1 − p), so
            // the sum, relative to the first term, is at least 1.
            double sum = 1, term = 1;
            for (var i = k; i < n; i++)
            {
                term *= (double)(n - i) / (i + 1) * p / (1 - p);
                sum += term;
            }
            // Example: n = 2, k = 1, p = 0.5 gives logFirst = ln 0.5 and sum 1.5, so the result is
            // log10 0.75.
            return (logFirst + Math.Log(sum)) / Math.Log(10);
        }

        /// <summary>
        /// Returns the first index whose value is ≥ value, or Length if there is none: in [1, 3,
        /// 5], value 3 gives 1 and value 6 gives 3.
        /// </summary>
        private static int LowerBound(double[] sorted, double value)
        {
            int low = 0, high = sorted.Length;
            while (low < high)
            {
                var mid = (low + high) / 2;
                if (sorted[mid] < value)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }
    }
}
