/*
 * Flow converts both ways through one table, the number of target units per l/s; pressure and
 * temperature convert only from the stored unit outward. Each symbol goes through Normalize first,
 * so case and spaces don't matter.
 */
namespace BelviLix.Plugins.Converters
{
    /// <summary>
    /// Converts between the SI units the products are stored in (l/s, Pa, °C) and the unit a
    /// platform shows. A unit symbol that is not known leaves the value as it is.
    /// </summary>
    public static class UnitConverter
    {
        public static float LitersPerSecondToTargetUnit(float value, string unit)
        {
            // Multiplies by target units per l/s: 10 l/s in "m³/h" gives 10 × 3.6 = 36.
            return value * LitersPerSecondFactor(unit);
        }

        public static float UnitToLitersPerSecond(float value, string unit)
        {
            // Divides by the same factor, so 36 "m3/h" gives back 10 l/s; every factor in the
            // table, the default 1 included, is nonzero.
            return value / LitersPerSecondFactor(unit);
        }

        public static float PascalsToTargetUnit(float value, string unit)
        {
            switch (Normalize(unit))
            {
                // Each divisor is the pascals in one unit: 2500 Pa in "kPa" gives 2.5. Water
                // column units accept two or three spellings each.
                case "kpa": return value / 1000f;
                case "bar": return value / 100000f;
                case "mbar": return value / 100f;
                case "mmh2o":
                case "mmwc": return value / 9.80665f;
                case "mh2o":
                case "mwc":
                case "mwg": return value / 9806.65f;
                case "inwg":
                case "inh2o": return value / 249.089f;
                case "ftwc":
                case "fth2o": return value / 2989.07f;
                case "psi": return value / 6894.757f;
                default: return value;
            }
        }

        public static float CelsiusToTargetUnit(float value, string unit)
        {
            switch (Normalize(unit))
            {
                case "°f":
                // 20 °C gives 20 × 9 / 5 + 32 = 68 °F; kelvin only adds the offset.
                case "f": return value * 9f / 5f + 32f;
                case "k": return value + 273.15f;
                default: return value;
            }
        }

        private static float LitersPerSecondFactor(string unit)
        {
            switch (Normalize(unit))
            {
                case "m3/h":
                case "m³/h": return 3.6f;
                case "m3/s":
                case "m³/s": return 0.001f;
                case "l/min": return 60f;
                case "l/h": return 3600f;
                case "cfm": return 2.118880f;
                case "gpm": return 15.850323f;
                default: return 1f;
            }
        }

        private static string Normalize(string unit)
        {
            // A null symbol becomes empty, falls to each switch's default and leaves the value
            // unchanged; "M3 / H" becomes "m3/h".
            return (unit ?? string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
        }
    }
}
