namespace BelviLix.Plugins
{
    /// <summary>
    /// The role a system plays for a product when systems are preselected or remembered.
    /// </summary>
    public enum PluginSystemTypes
    {
        Undefined,
        All,
        CoolingSupply,
        CoolingReturn,
        HeatingSupply,
        HeatingReturn,
        SupplyAirSystem,
        ExhaustAirSystem,
        SupplyAirWaterCoolingSystem = CoolingSupply,
        SupplyAirWaterHeatingSystem = HeatingSupply
    }

    /// <summary>
    /// Which devices of a roof hood package are inserted; kNone puts no limit on them.
    /// </summary>
    public enum RoofHoodType
    {
        All,
        kNone = All,
        Exhaust,
        OutdoorSupply,
        Combination,
        TeltaTec
    }

    public enum ConnectionMode
    {
        Insert,
        Update
    }

    public enum PluginPlatform
    {
        AutoCAD,
        Revit
    }

    /// <summary>
    /// QPD class names of the duct components.
    /// </summary>
    public static class ProductClasses
    {
        public const string dSilencerType = "dSilencerType";
        public const string dFlowDamperType = "dFlowDamperType";
        public const string dFireDamperType = "dFireDamperType";
    }
}
