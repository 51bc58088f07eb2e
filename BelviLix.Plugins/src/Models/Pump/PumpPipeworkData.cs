/*
 * Holds the flow, pressure drop and supply temperature of one system's pipework for pump
 * selection. Parallel circulation values decide whether it counts as a hot-water circulation
 * system.
 */
namespace BelviLix.Plugins.Models.Pump
{
    public class PumpPipeworkData
    {
        public string SystemUniqueId { get; set; }
        public double Flow { get; set; } 
        public double CirculationFlow { get; set; } 
        public double PressureDrop { get; set; }
        public double CirculationPressureDrop { get; set; }
        /// <summary>
        /// Is write-only and scales its input by 100 into PressureDrop. Example: 2.5 gives
        /// PressureDrop 250.
        /// </summary>
        public double PressureDropMbar
        {
            set => PressureDrop = value * 100;
        }
        public double SupplyTemp { get; set; }
        public double CirculationSupplyTemp { get; set; }
        /// <summary>
        /// Is true only when both circulation flow and circulation pressure drop are non-zero.
        /// </summary>
        public bool HotWaterCirculationSystemType => CirculationFlow != 0 && CirculationPressureDrop != 0;
        public MagiDefines.EWA_SystemType PumpSystemType { get; set; } = MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_NONE;
    }
}
