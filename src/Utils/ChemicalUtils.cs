using System.Collections.Generic;

namespace MSAmanda.Utils
{
    /// <summary>
    /// Residue and small-molecule masses, monoisotopic and average.
    /// </summary>
    public static class ChemicalUtils
    {
        public const double Proton = 1.007276467;
        public const double IsotopeStep = 1.00335;

        /// <summary>
        /// Residue masses (monoisotopic, average) by one-letter code. B, Z and J take the mean of
        /// the residues they stand for; X, unknown, has no mass.
        /// </summary>
        public static readonly Dictionary<char, (double Mono, double Avg)> AminoAcids = new Dictionary<char, (double Mono, double Avg)>
        {
            { 'G', (57.021464, 57.0519) },
            { 'A', (71.037114, 71.0788) },
            { 'S', (87.032028, 87.0782) },
            { 'P', (97.052764, 97.1167) },
            { 'V', (99.068414, 99.1326) },
            { 'T', (101.047679, 101.1051) },
            { 'C', (103.009185, 103.1388) },
            { 'L', (113.084064, 113.1594) },
            { 'I', (113.084064, 113.1594) },
            { 'J', (113.084064, 113.1594) },
            { 'N', (114.042927, 114.1038) },
            { 'D', (115.026943, 115.0886) },
            { 'B', (114.534935, 114.5962) },
            { 'Q', (128.058578, 128.1307) },
            { 'K', (128.094963, 128.1741) },
            { 'E', (129.042593, 129.1155) },
            { 'Z', (128.550585, 128.6231) },
            { 'M', (131.040485, 131.1926) },
            { 'H', (137.058912, 137.1411) },
            { 'F', (147.068414, 147.1766) },
            { 'U', (150.953636, 150.0379) },
            { 'R', (156.101111, 156.1875) },
            { 'Y', (163.063329, 163.1760) },
            { 'W', (186.079313, 186.2132) },
            { 'O', (237.147727, 237.2982) },
            { 'X', (0, 0) }
        };

        public static double Water(bool mono) => mono ? 18.010565 : 18.01528;
        public static double Ammonia(bool mono) => mono ? 17.026549 : 17.03052;
        public static double CarbonMonoxide(bool mono) => mono ? 27.994915 : 28.0101;
        public static double Hydrogen(bool mono) => mono ? 1.007825 : 1.00794;

        /// <summary>
        /// m/z of a neutral mass carrying charge protons; the proton mass is the same in both
        /// modes.
        /// </summary>
        public static double CalculatePrecursorMassToCharge(int charge, double unchargedMass, bool mono)
        {
            return (unchargedMass + charge * Proton) / charge;
        }
    }
}
