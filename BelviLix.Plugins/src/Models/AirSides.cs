/*
 * Splits systems into a supply side, holding supply and outdoor systems, and an extract side,
 * holding extract and exhaust systems. Each side is an AirSide that sorts them further into its in
 * and out lists. Both sides are created in the constructor and cannot be replaced.
 */
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Models
{
    public class AirSides
    {
        public AirSides()
        {
            SupplyAirSide = new AirSide();
            ExtractAirSide = new AirSide();
        }

        /// <summary>
        /// Containing the data of the supply and outdoor airside systems.
        /// </summary>
        public AirSide SupplyAirSide { get; }

        /// <summary>
        /// Containing the data of the extract and exhaust airside systems.
        /// </summary>
        public AirSide ExtractAirSide { get; }

        /// <summary>
        /// Other system types match no case and are ignored, so ContainsSystem will not find them
        /// afterwards.
        /// </summary>
        public void AddSystem(string systemID, MagiDefines.EWA_SystemType systemTypeId, double airFlowLs, double pressureDropPa)
        {
            switch (systemTypeId)
            {
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_SUPPLY:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_OUTDOOR:
                    SupplyAirSide.AddSystem(systemID, systemTypeId, airFlowLs, pressureDropPa);
                    break;
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXTRACT:
                case MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_EXHAUST:
                    ExtractAirSide.AddSystem(systemID, systemTypeId, airFlowLs, pressureDropPa);
                    break;
            }
        }

        /// <summary>
        /// True when either side holds a system with exactly this ID; the extract side is checked
        /// only when the supply side has no match.
        /// </summary>
        public bool ContainsSystem(string systemId)
        {
            if (!SupplyAirSide.ContainsSystem(systemId))
            {
                if (!ExtractAirSide.ContainsSystem(systemId))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
