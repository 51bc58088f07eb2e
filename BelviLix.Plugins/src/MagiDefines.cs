/*
 * Each enum member that names an existing member shares its integer, so two spellings of one code
 * compare equal, fall into the same switch case and cast to the same int.
 * PlatformSettings.SystemTypeLiquidUnits is keyed by EWA_SystemType, so a lookup with EST_WCOLD
 * finds an entry stored under EWA_SYSTEMTYPE_WATER. GetTypeDefineByQPDClassName is a fixed table
 * from QPD product class names to part type define text.
 */
namespace BelviLix.Plugins
{
    /// <summary>
    /// BelviLix (MEP CAD) system type and shape codes as the plugins use them. Several spellings
    /// of the same code share one value.
    /// </summary>
    public static class MagiDefines
    {
        public enum EWA_SystemType
        {
            /// <summary>
            /// Minus one is the no-type code: BelviLixProjectSystem.DummySystem defaults to it, and
            /// AhuConnection.GetSystemTypeEWA returns it for a medium it does not recognise.
            /// </summary>
            EWA_SUBSYSTEMTYPE_NONE = -1,
            UnDefined = EWA_SUBSYSTEMTYPE_NONE,
            SYSTEM_Unknown = EWA_SUBSYSTEMTYPE_NONE,
            EWAT_UNKNOWN = EWA_SUBSYSTEMTYPE_NONE,

            /// <summary>
            /// Air systems use 0 to 3, and AhuConnection maps its supply, extract, exhaust and
            /// outdoor media onto the BelviLix_ spellings of these four.
            /// </summary>
            EWA_SUBSYSTEMTYPE_SUPPLY = 0,
            SUPPLY_TYPE = EWA_SUBSYSTEMTYPE_SUPPLY,
            Supply = EWA_SUBSYSTEMTYPE_SUPPLY,
            SYSTEM_Supply = EWA_SUBSYSTEMTYPE_SUPPLY,
            BelviLix_Supply = EWA_SUBSYSTEMTYPE_SUPPLY,
            kEWASUPPLY_AIR = EWA_SUBSYSTEMTYPE_SUPPLY,

            EWA_SUBSYSTEMTYPE_EXTRACT = 1,
            EXTRACT_TYPE = EWA_SUBSYSTEMTYPE_EXTRACT,
            Extract = EWA_SUBSYSTEMTYPE_EXTRACT,
            SYSTEM_Extract = EWA_SUBSYSTEMTYPE_EXTRACT,
            BelviLix_Extract = EWA_SUBSYSTEMTYPE_EXTRACT,
            kEWAEXTRACT_AIR = EWA_SUBSYSTEMTYPE_EXTRACT,

            EWA_SUBSYSTEMTYPE_EXHAUST = 2,
            EXHAUST_TYPE = EWA_SUBSYSTEMTYPE_EXHAUST,
            Exhaust = EWA_SUBSYSTEMTYPE_EXHAUST,
            SYSTEM_Exhaust = EWA_SUBSYSTEMTYPE_EXHAUST,
            BelviLix_Exhaust = EWA_SUBSYSTEMTYPE_EXHAUST,
            EWAT_EXHAUSTAIR = EWA_SUBSYSTEMTYPE_EXHAUST,
            WAT_E = EWA_SUBSYSTEMTYPE_EXHAUST,

            EWA_SUBSYSTEMTYPE_OUTDOOR = 3,
            SUPPLY_OUTDOOR_TYPE = EWA_SUBSYSTEMTYPE_OUTDOOR,
            OutdoorAir = EWA_SUBSYSTEMTYPE_OUTDOOR,
            SYSTEM_Intake = EWA_SUBSYSTEMTYPE_OUTDOOR,
            BelviLix_Outdoor = EWA_SUBSYSTEMTYPE_OUTDOOR,
            EWAT_OUTDOORAIR = EWA_SUBSYSTEMTYPE_OUTDOOR,
            ATT = EWA_SUBSYSTEMTYPE_OUTDOOR,

            /// <summary>
            /// All systems, whatever their type (a selection filter, not a system type).
            /// </summary>
            BelviLix_Default = 10,

            // Heating and cooling pipe systems: the supply and the return line.
            EWA_SYSTEMTYPE_HEAT = 20,
            /// <summary>
            /// The cooling supply spellings share code 20 with heating, so
            /// AhuConnection.GetSystemTypeEWA gives heating_supply and cooling_supply the same
            /// type. Both return media likewise map to 21.
            /// </summary>
            EWA_Hea = EWA_SYSTEMTYPE_HEAT,
            EST_HHG = EWA_SYSTEMTYPE_HEAT,
            HEATING_COOLING = EWA_SYSTEMTYPE_HEAT,
            EWAT_CLIMATE_BEAM = EWA_SYSTEMTYPE_HEAT,
            SupplyCooling = EWA_SYSTEMTYPE_HEAT,
            SYSTEM_CoolingSupply = EWA_SYSTEMTYPE_HEAT,
            BelviLix_NetHeating_supply = EWA_SYSTEMTYPE_HEAT,
            WallWater_SupplyLine = EWA_SYSTEMTYPE_HEAT,

            EWA_SYSTEMTYPE_HEAT_RETURN = 21,
            SupplyHeating = EWA_SYSTEMTYPE_HEAT_RETURN,
            SYSTEM_CoolingReturn = EWA_SYSTEMTYPE_HEAT_RETURN,
            BelviLix_NetHeating_return = EWA_SYSTEMTYPE_HEAT_RETURN,
            WallWater_ReturnLine = EWA_SYSTEMTYPE_HEAT_RETURN,

            // Domestic water: the system type and its cold and hot water subtypes.
            EWA_SYSTEMTYPE_WATER = 30,
            EST_WATER = EWA_SYSTEMTYPE_WATER,
            /// <summary>
            /// Cold water has no code of its own: EST_WCOLD is 30, so WaterCADService gives each
            /// cold water stub the domestic water system type itself.
            /// </summary>
            EST_WCOLD = EWA_SYSTEMTYPE_WATER,
            EWA_Flt_Chw = EWA_SYSTEMTYPE_WATER,

            EWA_SYSTEMTYPE_WATER_WARM = 31,
            EST_WHOT = EWA_SYSTEMTYPE_WATER_WARM,
            EWA_Flt_Ctw = EWA_SYSTEMTYPE_WATER_WARM,

            EWA_SYSTEMTYPE_WATER_RETURN = 32,

            EWA_SYSTEMTYPE_SEWER = 40,
            SEWER_TYPE = EWA_SYSTEMTYPE_SEWER,

            EWA_SYSTEMTYPE_PIPING = 50,

            EWA_SYSTEMTYPE_SPRINKLER = 60,
            EST_SPRINKLER = EWA_SYSTEMTYPE_SPRINKLER,
            EWA_Spr = EWA_SYSTEMTYPE_SPRINKLER,

            EWA_SYSTEMTYPE_OTHERS = 70,
            EWA_SYSTEMTYPE_GAS = 80
        }

        /// <summary>
        /// WaterCADService makes every water stub round by passing ShapeRound, which is 0.
        /// </summary>
        public enum EWA_ShapeIDs
        {
            ShapeRound = 0,
            ShapeRectangular = 1
        }

        /// <summary>
        /// BelviLix part type define of a QPD product class, e.g. "dSupplyType" gives
        /// "EWAPART_SUPPLY". An unknown class throws ArgumentException.
        /// </summary>
        public static string GetTypeDefineByQPDClassName(string qpdClassName)
        {
            // The match is exact and case-sensitive, with no trimming, so "dsupplytype" or a null
            // name reaches default and throws; the message carries the name as given.
            switch (qpdClassName)
            {
                case "hZoneValveType": return "EWAPART_ZONEVALVE";
                case "hStopValveType": return "EWAPART_STOPVALVE";
                case "hShuntStationType": return "EWAPART_SHUNT";
                case "dSupplyType": return "EWAPART_SUPPLY";
                case "dExtractType": return "EWAPART_EXTRACT";
                case "dOutdoorType": return "EWAPART_OUTDOOR";
                case "dExhaustType": return "EWAPART_EXHAUST";
                case "dSilencerType": return "EWAPART_SILENCER";
                default:
                    throw new System.ArgumentException("GetTypeDefineByQPDClassName: Unhandled qpd class " + qpdClassName);
            }
        }
    }
}
