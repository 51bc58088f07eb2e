namespace BelviLix.Plugins
{
    /// <summary>
    /// One system of the active BelviLix project (ventilation, piping, drainage ...) as the plugins
    /// show and select it. A dummy system (ID "-1") stands for "no system".
    /// </summary>
    public class BelviLixProjectSystem
    {
        public const string DummySystemId = "-1";

        public string ID { get; set; } = DummySystemId;

        public string Name { get; set; } = string.Empty;

        public string UserCode { get; set; } = string.Empty;

        /// <summary>
        /// Position of the system in the project's system list.
        /// </summary>
        public int Index { get; set; }

        public MagiDefines.EWA_SystemType SystemTypeID { get; set; }

        public Utils.PipeSystemType PipeSystemType { get; set; }

        public PluginSystemTypes PluginSystemType { get; set; }

        /// <summary>
        /// Supply temperature (or the only temperature) of the system.
        /// </summary>
        public double Temp1 { get; set; }

        /// <summary>
        /// Return temperature, when the system has one.
        /// </summary>
        public double? Temp2 { get; set; }

        public double FluidDensity { get; set; }

        public double SpecificHeatCapacity { get; set; }

        public bool ShcValueDefineByBelviLix { get; set; }

        public bool IsDummySystem => ID == DummySystemId;

        public static BelviLixProjectSystem DummySystem(string name = "",
            MagiDefines.EWA_SystemType systemType = MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_NONE,
            Utils.PipeSystemType pipeSystemType = Utils.PipeSystemType.Undefined)
        {
            return new BelviLixProjectSystem
            {
                ID = DummySystemId,
                Name = name,
                SystemTypeID = systemType,
                PipeSystemType = pipeSystemType
            };
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
