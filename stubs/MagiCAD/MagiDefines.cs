// Stand-in for the MEP CAD application's defines (namespace MagiDefines: system type and shape ids)
// and for two of its libraries that the plug-ins only import (namespaces ODBCAccess and QPReader).
namespace MagiDefines
{
    /// <summary>
    /// System type ids of the application's systems, under every spelling the plug-ins use.
    /// Spellings that name the same kind of system share one value: -1 none, 0 supply air,
    /// 1 extract air, 2 exhaust air, 3 outdoor air, 20 heating/cooling supply pipe, 21 its return
    /// pipe, 30 (cold) domestic water, 31 hot domestic water, 40 sewer, 60 sprinkler.
    /// </summary>
    public enum EWA_SystemType
    {
        UnDefined = -1,
        SYSTEM_Unknown = -1,
        EWAT_UNKNOWN = -1,
        EWA_SUBSYSTEMTYPE_NONE = -1,
        BelviLix_Default = -1,

        EWA_SUBSYSTEMTYPE_SUPPLY = 0,
        MAGI_ST_SUPP = 0,
        SUPPLY_TYPE = 0,
        kEWASUPPLY_AIR = 0,
        BelviLix_Supply = 0,
        Supply = 0,
        SYSTEM_Supply = 0,

        EWA_SUBSYSTEMTYPE_EXTRACT = 1,
        MAGI_ST_EXT = 1,
        EXTRACT_TYPE = 1,
        kEWAEXTRACT_AIR = 1,
        BelviLix_Extract = 1,
        Extract = 1,
        SYSTEM_Extract = 1,

        EWA_SUBSYSTEMTYPE_EXHAUST = 2,
        EXHAUST_TYPE = 2,
        BelviLix_Exhaust = 2,
        Exhaust = 2,
        SYSTEM_Exhaust = 2,
        EWAT_EXHAUSTAIR = 2,
        WAT_E = 2,

        EWA_SUBSYSTEMTYPE_OUTDOOR = 3,
        SUPPLY_OUTDOOR_TYPE = 3,
        BelviLix_Outdoor = 3,
        OutdoorAir = 3,
        SYSTEM_Intake = 3,
        EWAT_OUTDOORAIR = 3,
        ATT = 3,

        EST_HHG = 20,
        EWA_Hea = 20,
        HEATING_COOLING = 20,
        EWAT_CLIMATE_BEAM = 20,
        BelviLix_NetHeating_supply = 20,
        SupplyCooling = 20,
        SYSTEM_CoolingSupply = 20,
        WallWater_SupplyLine = 20,

        BelviLix_NetHeating_return = 21,
        SupplyHeating = 21,
        SYSTEM_CoolingReturn = 21,
        WallWater_ReturnLine = 21,

        EST_WATER = 30,
        EST_WCOLD = 30,
        EWA_Flt_Chw = 30,

        EST_WHOT = 31,
        EWA_Flt_Ctw = 31,

        SEWER_TYPE = 40,

        EST_SPRINKLER = 60,
        EWA_Spr = 60
    }

    /// <summary>
    /// Shape ids of connections: 1 round (a diameter), 2 rectangular (width and height).
    /// </summary>
    public enum EWA_ShapeIDs
    {
        ShapeRound = 1
    }
}

namespace ODBCAccess
{
    // The plug-ins only import this namespace of the application's database access library.
    internal static class NamespaceOnly { }
}

namespace QPReader
{
    // The plug-ins only import this namespace of the application's product reader library.
    internal static class NamespaceOnly { }
}
