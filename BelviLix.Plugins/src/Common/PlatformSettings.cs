using System.Collections.Generic;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// The CAD platform the plugins run on and the units it shows values in. One instance is
    /// current per process: Set stores it, Get returns it, and SetSystemTypeSpecificUnits makes a
    /// copy with a system type's units current.
    /// </summary>
    public class PlatformSettings
    {
        private static PlatformSettings current;

        public static PlatformSettings Get()
        {
            return current;
        }

        public static PlatformSettings Set(PlatformSettings settings)
        {
            current = settings;
            return current;
        }

        /// <summary>
        /// Platform code sent to the web applications.
        /// </summary>
        public string Platform { get; set; } = string.Empty;

        public string PlatformId { get; set; } = string.Empty;

        public string PlatformVersion { get; set; } = string.Empty;

        public string BelviLixVersion { get; set; } = string.Empty;

        public bool IsAutoCad { get; set; }

        public bool IsBricsCad { get; set; }

        public bool IsRevit { get; set; }

        /// <summary>
        /// Revit with the BelviLix MEP application installed.
        /// </summary>
        public bool IsRevitWithMc { get; set; }

        public bool IsRevitWithoutMc => IsRevit && !IsRevitWithMc;

        /// <summary>
        /// Units as (BelviLix unit id, unit symbol); the symbol is what the converters take.
        /// </summary>
        public KeyValuePair<int, string> AirFlowUnit { get; set; } = new KeyValuePair<int, string>(0, "l/s");

        public KeyValuePair<int, string> LiquidFlowUnit { get; set; } = new KeyValuePair<int, string>(0, "l/s");

        public KeyValuePair<int, string> LiquidPressureUnit { get; set; } = new KeyValuePair<int, string>(0, "Pa");

        public KeyValuePair<int, string> LiquidTemperatureUnit { get; set; } = new KeyValuePair<int, string>(0, "°C");

        /// <summary>
        /// Liquid units of each pipe system type, where the platform has units of their own for it
        /// (e.g. heating in kPa, domestic water in bar).
        /// </summary>
        public Dictionary<MagiDefines.EWA_SystemType, KeyValuePair<int, string>[]> SystemTypeLiquidUnits { get; set; } =
            new Dictionary<MagiDefines.EWA_SystemType, KeyValuePair<int, string>[]>();

        /// <summary>
        /// Makes current (Get) a copy of these settings that takes the liquid flow, pressure and
        /// temperature units of the system type when there are such, for the dialogs that follow;
        /// these settings keep their own units, so a later command starts from them again.
        /// </summary>
        public void SetSystemTypeSpecificUnits(MagiDefines.EWA_SystemType systemType)
        {
            PlatformSettings settings = Set((PlatformSettings)MemberwiseClone());
            if (!SystemTypeLiquidUnits.TryGetValue(systemType, out KeyValuePair<int, string>[] units) || units.Length < 3)
                return;
            settings.LiquidFlowUnit = units[0];
            settings.LiquidPressureUnit = units[1];
            settings.LiquidTemperatureUnit = units[2];
        }
    }
}
