using System.Runtime.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// A duct or pipe connection of an air handling unit or component. SystemType names the
    /// medium: supply, outdoor, extract, exhaust, heating_supply, heating_return, cooling_supply
    /// or cooling_return; SystemID "-1" means no system is chosen yet.
    /// </summary>
    [DataContract]
    public class AhuConnection
    {
        [DataMember] public string ID { get; set; }

        [DataMember] public string Name { get; set; }

        /// <summary>
        /// "duct" or "pipe".
        /// </summary>
        [DataMember] public string ConnectionType { get; set; } = "duct";

        [DataMember] public string SystemType { get; set; }

        /// <summary>
        /// Connection code of the unit: a two-letter type and a running number, e.g. "SU1".
        /// </summary>
        [DataMember] public string SystemTypeID { get; set; }

        [DataMember] public string SystemID { get; set; } = "-1";

        [DataMember] public string SystemDescription { get; set; }

        [DataMember] public double Qv_ls { get; set; }

        /// <summary>
        /// A plugged connection is closed and takes no system.
        /// </summary>
        [DataMember] public bool Plug { get; set; }

        public bool IsPlug()
        {
            return Plug;
        }

        public MagiDefines.EWA_SystemType GetSystemTypeEWA()
        {
            switch ((SystemType ?? string.Empty).ToLowerInvariant())
            {
                case "supply": return MagiDefines.EWA_SystemType.BelviLix_Supply;
                case "extract": return MagiDefines.EWA_SystemType.BelviLix_Extract;
                case "exhaust": return MagiDefines.EWA_SystemType.BelviLix_Exhaust;
                case "outdoor": return MagiDefines.EWA_SystemType.BelviLix_Outdoor;
                case "heating_supply":
                case "cooling_supply": return MagiDefines.EWA_SystemType.BelviLix_NetHeating_supply;
                case "heating_return":
                case "cooling_return": return MagiDefines.EWA_SystemType.BelviLix_NetHeating_return;
                default: return MagiDefines.EWA_SystemType.EWA_SUBSYSTEMTYPE_NONE;
            }
        }
    }
}
