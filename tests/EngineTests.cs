/*
 * Exercises the search engine directly, without the command line. It covers digestion of one short
 * protein under several enzyme settings, expansion of a peptide into its modified forms,
 * theoretical fragment masses, tolerance conversion, ranking and protein merging over two
 * SearchProteins batches, and the target–decoy competition. Settings are built in code through
 * Trypsin and Mod. Most expected masses are hand-computed values, compared after rounding to six
 * decimals.
 */
using MSAmanda;
using MSAmanda.Core;
using MSAmanda.Utils;

namespace MSAmandaCommandLine.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The defaults describe trypsin: cut after K or R but not before P, full specificity, no
        /// missed cleavage and a length of 1 to 50.
        /// </summary>
        private static Settings Trypsin(string sites = "KR", string inhibitors = "P", int offset = 1,
            Enzyme.CLEAVAGE_SPECIFICITY specificity = Enzyme.CLEAVAGE_SPECIFICITY.FULL, int missed = 0, int minLength = 1, int maxLength = 50) =>
            new Settings
            {
                MyEnzyme = new Enzyme { CleavageSites = sites, CleavageInhibitors = inhibitors, Offset = offset, Specificity = specificity },
                MissedCleavages = missed,
                MinimumPepLength = minLength,
                MaximumPepLength = maxLength
            };

        private static Modification Mod(string title, double mass, char aa, bool isFixed, bool nTerm = false, bool protein = false, params double[] losses) =>
            new Modification(title, title, mass, mass, aa, isFixed, losses, nTerm, false, 0, protein, false);

        /// <summary>
        /// In AAKPGGKCCRDD the K at index 2 is followed by P, so with the inhibitor it is never a
        /// cut. Semi N-term cases keep pieces starting at a cut (AA, AAK, CC, CCR, DD), and semi
        /// C-term cases keep pieces ending at a cut or at the protein end. With site X, every
        /// substring of 10 or 11 residues is expected.
        /// </summary>
        public static TheoryData<Settings, string[]> DigestionCases => new TheoryData<Settings, string[]>
        {
            { Trypsin(), new[] { "AAKPGGK", "CCR", "DD" } },
            { Trypsin(missed: 1), new[] { "AAKPGGK", "AAKPGGKCCR", "CCR", "CCRDD", "DD" } },
            { Trypsin(inhibitors: ""), new[] { "AAK", "CCR", "DD", "PGGK" } },
            { Trypsin(sites: "D", inhibitors: "", offset: 0), new[] { "AAKPGGKCCR", "D", "D" } },
            { Trypsin(minLength: 3, maxLength: 5), new[] { "CCR" } },
            { Trypsin(specificity: Enzyme.CLEAVAGE_SPECIFICITY.SEMI_N_TERM, minLength: 2, maxLength: 3), new[] { "AA", "AAK", "CC", "CCR", "DD" } },
            { Trypsin(specificity: Enzyme.CLEAVAGE_SPECIFICITY.SEMI_C_TERM, minLength: 2, maxLength: 3), new[] { "CCR", "CR", "DD", "GGK", "GK" } },
            { Trypsin(specificity: Enzyme.CLEAVAGE_SPECIFICITY.SEMI, minLength: 2, maxLength: 3), new[] { "AA", "AAK", "CC", "CCR", "CR", "DD", "GGK", "GK" } },
            { Trypsin(sites: "X", minLength: 10, maxLength: 11), new[] { "AAKPGGKCCR", "AAKPGGKCCRD", "AKPGGKCCRD", "AKPGGKCCRDD", "KPGGKCCRDD" } },
        };

        [Theory]
        [MemberData(nameof(DigestionCases))]
        public void DigestionFollowsEnzymeSpecificityAndLimits(Settings settings, string[] expected)
        {
            const string protein = "AAKPGGKCCRDD";
            var peptides = new PeptideGenerator(settings).Digest(protein).Select(p => protein.Substring(p.Start, p.Length)).OrderBy(p => p, StringComparer.Ordinal);
            Assert.Equal(expected, peptides);
        }

        /// <summary>
        /// MCMMK has three M sites for Oxidation. Without limits that gives 2^3 = 8 forms. One
        /// modification per peptide leaves 1 + 3 = 4, and at most two of one kind drops the
        /// all-three form for 7. At the protein start, the N-terminal Acetyl adds 1 + 3 + 3 = 7
        /// forms under the total cap of 3, giving 15.
        /// </summary>
        [Theory]
        [InlineData(3, 3, 10, false, 8)]
        [InlineData(1, 3, 10, false, 4)]
        [InlineData(3, 2, 10, false, 7)]
        [InlineData(3, 3, 2, false, 4)]
        [InlineData(3, 3, 10, true, 15)]
        public void VariableModificationsAreCombinedWithinLimits(int maxPerPeptide, int maxOfOneKind, int maxSites, bool proteinStart, int forms)
        {
            var settings = Trypsin();
            settings.MaxNoDynModifs = maxPerPeptide;
            settings.MaxNoModifs = maxOfOneKind;
            settings.MaxNumberModSites = maxSites;
            settings.SelectedModifications.AddRange(new[]
            {
                Mod("Carbamidomethyl", 57.021464, 'C', true), Mod("Oxidation", 15.994915, 'M', false), Mod("Acetyl", 42.010565, ' ', false, true, true)
            });
            var candidates = new PeptideGenerator(settings).Modify("MCMMK", proteinStart, new HashSet<int> { 1 }).ToList();
            Assert.Equal(forms, candidates.Select(c => c.Key).Distinct().Count());
            // C is residue 1 of MCMMK, yet its fixed modification is read from slot 2 of
            // Modifications, so that array is offset by one from the sequence.
            Assert.All(candidates, c => Assert.Equal("Carbamidomethyl", c.Modifications[2].Title));
            // Water plus three M, one C and one K residue plus the fixed cysteine mass: the form
            // that carries no variable modification.
            var unmodified = 18.010565 + 3 * 131.040485 + 103.009185 + 128.094963 + 57.021464;
            Assert.Contains(candidates, c => Math.Abs(c.Mass - unmodified) < 1e-6);
        }

        /// <summary>
        /// For PEK only b1, b2, y1 and y2 appear. A charge 3 precursor adds doubly charged copies,
        /// e.g. (98.060040 + 1.007276) / 2 = 49.533658. -H2O lowers each b ion by 18.010565, so
        /// 98.060040 becomes 80.049475.
        /// </summary>
        [Theory]
        [InlineData("b, y", 2, new[] { 98.060040, 147.112804, 227.102633, 276.155397 })]
        [InlineData("a, c", 2, new[] { 70.065125, 115.086589, 199.107718, 244.129182 })]
        [InlineData("x, z, z+1", 2, new[] { 130.086255, 131.094080, 173.092069, 259.128848, 260.136673, 302.134662 })]
        [InlineData("b, -H2O", 2, new[] { 80.049475, 98.060040, 209.092068, 227.102633 })]
        [InlineData("b", 3, new[] { 49.533658, 98.060040, 114.054955, 227.102633 })]
        public void FragmentIonsHaveTheirHandComputedMasses(string ions, int precursorCharge, double[] expected)
        {
            var settings = Trypsin();
            settings.MaxNumberNeutralLoss = 1;
            settings.ChemicalData.ReadIonSettingsFromString(new[] { ions });
            settings.ChemicalData.CurrentInstrumentSetting = settings.ChemicalData.Instruments[ions];
            var peptide = new PeptideGenerator(settings).Modify("PEK", false, new HashSet<int>()).Single();
            var actual = new SpectraSearch(settings, new List<Spectrum>(), "db").FragmentIons(peptide, precursorCharge).OrderBy(m => m);
            Assert.Equal(expected, actual.Select(m => Math.Round(m, 6)));
        }

        [Fact]
        public void ModificationLossesAreAddedToFragmentsHoldingThem()
        {
            var settings = Trypsin();
            settings.MaxNumberNeutralLossModifications = 1;
            settings.ChemicalData.CurrentInstrumentSetting = new HashSet<string> { "b", "y" };
            // The loss list holds 0 and 97.976896, so each fragment containing the phosphorylated
            // S appears twice: b2 at 265.058399 and at 265.058399 − 97.976896 = 167.081503. b1 and
            // y1 lack the S and appear once.
            settings.SelectedModifications.Add(Mod("Phospho", 79.966331, 'S', true, losses: new[] { 0, 97.976896 }));
            var peptide = new PeptideGenerator(settings).Modify("PSK", false, new HashSet<int>()).Single();
            var actual = new SpectraSearch(settings, new List<Spectrum>(), "db").FragmentIons(peptide, 2).OrderBy(m => m);
            Assert.Equal(new[] { 98.060040, 147.112804, 167.081503, 216.134267, 265.058399, 314.111163 }, actual.Select(m => Math.Round(m, 6)));
        }

        [Theory]
        [InlineData(10, MassUnit.PPM, 1000, 0.01)]
        [InlineData(5, MassUnit.MMU, 1000, 0.005)]
        [InlineData(0.02, MassUnit.DA, 1000, 0.02)]
        public void TolerancesAreConvertedByUnit(double value, MassUnit unit, double mass, double dalton)
        {
            Assert.Equal(dalton, new Tolerance(value, unit).InDalton(mass), 9);
        }

        [Fact]
        public void EqualScoresShareARankAndProteinsAreMergedOverBatches()
        {
            // Minimum length 6 removes short tryptic pieces such as GGK and GG, leaving only the
            // ten-residue candidates.
            var settings = Trypsin(minLength: 6);
            settings.MaxRank = 2;
            settings.ConsideredCharges.Add(2);
            settings.Ms1Tolerance = new Tolerance(10, MassUnit.PPM);
            settings.Ms2Tolerance = new Tolerance(0.02, MassUnit.DA);
            settings.ChemicalData.CurrentInstrumentSetting = new HashSet<string> { "b", "y" };
            var (mz, peaks) = Spectra.Ions("LVNELTEFAK", 2);
            var spectrum = new Spectrum { SpectrumId = 1, Precursor = new Precursor { MOverZ = mz, Charge = 2 } };
            spectrum.FragmentsPeaks.AddRange(peaks.Select(p => new AMassCentroid { Position = p.Mz, Intensity = p.Intensity }));

            var search = new SpectraSearch(settings, new List<Spectrum> { spectrum }, "db");
            // Proteins arrive in two batches. Protein 5 holds LVNELTEFAK twice, yet the merged
            // references list it once, as 1,2,5.
            search.SearchProteins(new Dictionary<int, string> { { 1, "GGKLVNELTEFAKGG" }, { 3, "KIVNELTEFAK" } });
            search.SearchProteins(new Dictionary<int, string> { { 2, "RLVNELTEFAK" }, { 4, "KVLNELTEFAK" }, { 5, "KLVNELTEFAKLVNELTEFAK" } });
            var results = search.GetResults()[1].resultsFirstSearchTarget;

            var ranked = results.SelectMany(r => r.Value.Select(p => (Sequence: System.Text.Encoding.ASCII.GetString(p.Peptide.Sequence), p.Peptide.MSAmandaRank,
                Proteins: string.Join(",", p.Peptide.ProteinReferences["db"].Values.Single())))).ToList();
            // IVNELTEFAK scores the same as LVNELTEFAK and shares rank 1 with it; VLNELTEFAK
            // follows at rank 2.
            Assert.Equal(new[] { ("IVNELTEFAK", 1, "3"), ("LVNELTEFAK", 1, "1,2,5"), ("VLNELTEFAK", 2, "4") }, ranked);
            // Results are grouped under a score key with the rank 1 group listed first, so the
            // better group has the smaller key.
            Assert.True(results.Keys.First() < results.Keys.Last());
        }

        [Fact]
        public void BetterSideWinsTargetDecoyCompetitionAndTieKeepsTarget()
        {
            static Dictionary<int, SpectrumMatchesResultCollection> Side(params (int Id, double Probability)[] hits) => hits.ToDictionary(h => h.Id, h =>
                new SpectrumMatchesResultCollection { resultsFirstSearchTarget = { { h.Probability, new List<PeptideWithPrecursor>() } } });
            // Lower values win. Spectrum 1 goes to the decoy because 1e-7 < 1e-5. The tie on
            // spectrum 2 stays with the target, and spectra found on only one side stay there.
            var target = Side((1, 1e-5), (2, 1e-6), (4, 1e-3));
            var decoy = Side((1, 1e-7), (2, 1e-6), (3, 1e-2));
            SpectraSearch.CompeteTargetDecoy(target, decoy);
            Assert.Equal(new[] { 2, 4 }, target.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 1, 3 }, decoy.Keys.OrderBy(k => k));
        }
    }
}
