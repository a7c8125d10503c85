/*
 * Builds a repeatable list of test gas-table rows. The list starts with curated real gases and is
 * topped up with synthetic entries until it holds exactly count rows. Each synthetic row gets a
 * made-up name, an abbreviation built from element symbols, and a random formula. Its molecular
 * weight is then found by parsing that formula back into symbols and counts. Every random choice
 * comes from one fixed-seed Random, so adding, removing or reordering any draw shifts all values
 * after it.
 */
using System.Globalization;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;

namespace BrateNex.Library.Test_Scripts.Jalrevo
{
    public static class GastableGenerator
    {
        /// <summary>
        /// Generates a large set of plausible gas entries for the Jalrevo table.
        /// </summary>
        /// <param name="count">Total rows to return (min is 1).</param>
        public static List<JalrevoGastableModel> GenerateTestGases(int count = 1000)
        {
            // Zero or negative counts are rejected before any work is done.
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count), "Count must be >= 1.");

            var rng = new Random(12345); // deterministic so results are repeatable

            // Small curated list to anchor realistic values
            var presets = new (string gas, string abbr, string formula, float mass)[]
            {
                ("Hydrogen", "H2", "H2", 2.016f),
                ("Deuterium", "D2", "D2", 4.028f),
                ("Helium", "He", "He", 4.003f),
                ("Neon", "Ne", "Ne", 20.180f),
                ("Argon", "Ar", "Ar", 39.948f),
                ("Krypton", "Kr", "Kr", 83.798f),
                ("Xenon", "Xe", "Xe", 131.293f),
                ("Nitrogen", "N2", "N2", 28.014f),
                ("Oxygen", "O2", "O2", 31.998f),
                ("Ozone", "O3", "O3", 47.998f),
                ("Carbon Monoxide", "CO", "CO", 28.010f),
                ("Carbon Dioxide", "CO2", "CO2", 44.009f),
                ("Nitrous Oxide", "N2O", "N2O", 44.013f),
                ("Sulfur Dioxide", "SO2", "SO2", 64.066f),
                ("Sulfur Hexafluoride", "SF6", "SF6", 146.06f),
                ("Ammonia", "NH3", "NH3", 17.031f),
                ("Methane", "CH4", "CH4", 16.043f),
                ("Ethane", "C2H6", "C2H6", 30.070f),
                ("Propane", "C3H8", "C3H8", 44.097f),
                ("Butane", "C4H10", "C4H10", 58.124f),
                ("Isobutane", "i-C4H10", "C4H10", 58.124f),
                ("Pentane", "C5H12", "C5H12", 72.151f),
                ("Ethanol (vapour)", "EtOH", "C2H6O", 46.069f),
                ("Acetone (vapour)", "Ace", "C3H6O", 58.080f),
                ("Hydrogen Sulfide", "H2S", "H2S", 34.081f),
                ("Chlorine", "Cl2", "Cl2", 70.906f),
                ("Hydrogen Chloride", "HCl", "HCl", 36.461f),
                ("Fluorine", "F2", "F2", 37.997f),
                ("Bromine (vapour)", "Br2", "Br2", 159.808f),
                ("Silane", "SiH4", "SiH4", 32.117f),
                ("Phosphine", "PH3", "PH3", 33.998f),
                ("Dichloromethane", "DCM", "CH2Cl2", 84.933f),
                ("Formaldehyde", "HCHO", "CH2O", 30.026f),
                ("Toluene (vapour)", "Tol", "C7H8", 92.141f),

            };

            // Name parts to synthesize plausible mixture names
            string[] prefix = { "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta", "Kappa", "Sigma", "Omega", "Nova", "Aero", "Cryo", "Iono", "Pyro", "Hydro", "Opti" };
            string[] root = { "Mix", "Blend", "Gas", "Fuel", "Stream", "Carrier", "Tracer", "Cal", "Ref", "Span", "Shield", "Plasma" };
            string[] suffix = { "X", "Plus", "Pro", "Max", "Lite", "Ultra", "Prime", "Edge", "Core" };

            // Common elements for random formula building
            string[] el = { "H", "He", "C", "N", "O", "F", "Ne", "Si", "P", "S", "Cl", "Ar", "Kr", "Xe" };
            // Unknown symbols fall back to 30.0. Every symbol in el has its own case here, so the
            // fallback is reached only if el gains a symbol not listed.
            float Mass(string sym) => sym switch
            {
                "H" => 1.008f,
                "He" => 4.003f,
                "C" => 12.011f,
                "N" => 14.007f,
                "O" => 15.999f,
                "F" => 18.998f,
                "Ne" => 20.180f,
                "Si" => 28.085f,
                "P" => 30.974f,
                "S" => 32.060f,
                "Cl" => 35.450f,
                "Ar" => 39.948f,
                "Kr" => 83.798f,
                "Xe" => 131.293f,
                _ => 30.0f
            };

            string NextElement() => el[rng.Next(el.Length)];
            int NextCount(int max = 6) => Math.Max(1, rng.Next(1, max));  // 1..(max-1)


            // The capacity is at least the preset count, even when fewer rows are requested.
            var results = new List<JalrevoGastableModel>(Math.Max(count, presets.Length));

            // First add the curated presets (up to count)
            int used = 0;
            foreach (var p in presets)
            {
                // With fewer than the 34 presets requested, the loop stops early. For example,
                // count 10 yields only the first ten presets and no synthetic rows.
                if (used >= count) break;
                results.Add(new JalrevoGastableModel
                {
                    Favourite = false,
                    GasName = p.gas,
                    Abbreviation = p.abbr,
                    Formula = p.formula,
                    MolecularWeight = p.mass,
                    ResponseFactor = (float)Math.Round(0.5 + rng.NextDouble() * 4.0, 3) // 0.5 .. 4.5
                });
                // used is carried into the synthetic loop, so its row numbering continues after
                // the presets.
                used++;
            }

            // Fill the rest with synthetic-but-plausible entries
            while (used < count)
            {
                // Random gas name
                var gasName = $"{prefix[rng.Next(prefix.Length)]} {root[rng.Next(root.Length)]}" +
                              (rng.NextDouble() < 0.6 ? $" {suffix[rng.Next(suffix.Length)]}" : "") +
                              " " + (100 + (used % 900)).ToString(CultureInfo.InvariantCulture);

                // Abbreviation — one or two random element symbols, uppercased, plus a number
                string e1 = el[rng.Next(el.Length)].ToUpperInvariant();
                // A second symbol is added only about half the time, so abbreviations are not
                // unique across rows.
                string e2 = rng.NextDouble() < 0.5 ? el[rng.Next(el.Length)].ToUpperInvariant() : "";
                // The number cycles through 10 to 99 as used grows: used 34 and used 124 both give
                // 44. The gas-name number cycles the same way through 100 to 999, so used 34 gives
                // 134.
                var abbr = e1 + e2 + (10 + (used % 90)).ToString(CultureInfo.InvariantCulture); // e.g., OX12

                // Random formula (2–3 element groups) and mass
                int atomsInFormula = 2 + rng.Next(2);
                var composition = new List<string>(atomsInFormula);
                float mass = 0;

                for (int i = 0; i < atomsInFormula; i++)
                {
                    string sym = NextElement();
                    // With max 6 the count is 1 to 5, so every count fits in a single digit.
                    int cnt = NextCount(6);

                    // Rare gases are kept as single atoms 60% of the time
                    if (sym is "He" or "Ne" or "Ar" or "Kr" or "Xe")
                    {
                        // This draw happens only for noble gases, so which symbols are picked
                        // changes how many random values later rows consume.
                        if (rng.NextDouble() < 0.6) cnt = 1;
                    }

                    // A count of 1 is written without a digit, which the parser below reads back
                    // as 1.
                    composition.Add(sym + (cnt == 1 ? "" : cnt.ToString(CultureInfo.InvariantCulture)));
                }

                var formula = string.Join("", composition);

                // Sum masses (naive)
                mass = 0;
                // Each token is a symbol followed by an optional count, and the parser splits it
                // at its first digit.
                foreach (var token in composition)
                {
                    // token like "Xe2" or "He" etc.
                    int i = token.Length;
                    for (int k = 0; k < token.Length; k++)
                    {
                        // For "Xe2" the split is at index 2, giving symbol Xe and count 2. "He"
                        // has no digit, so i stays at the token length and the count defaults to
                        // 1.
                        if (char.IsDigit(token[k])) { i = k; break; }
                    }

                    var sym = token.Substring(0, i);
                    var num = token.Substring(i);
                    int n = string.IsNullOrEmpty(num) ? 1 : int.Parse(num, CultureInfo.InvariantCulture);
                    // For example, C2 followed by O sums 12.011 * 2 + 15.999 = 40.021.
                    mass += Mass(sym) * n;
                }

                // Synthetic response factors span 0.2 to 9.8, wider than the presets' 0.5 to 4.5.
                // Both factors and masses are rounded to three decimals.
                results.Add(new JalrevoGastableModel
                {
                    Favourite = false,
                    GasName = gasName,
                    Abbreviation = abbr,
                    Formula = formula,
                    MolecularWeight = (float)Math.Round(mass, 3),
                    ResponseFactor = (float)Math.Round(0.2 + rng.NextDouble() * 9.6, 3) // 0.2 .. 9.8
                });

                used++;
            }

            // Presets come first in their listed order, followed by synthetic rows.
            return results;
        }
    }
}
