using System;
using System.Globalization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    /// <summary>
    /// The primary (network) side of a shunt: temperatures as written, flow and the driving
    /// pressure the network offers.
    /// </summary>
    public class PrimaryCircuit
    {
        [XmlElement("system_id1")] public string SystemId1 { get; set; }
        [XmlElement("system_id2")] public string SystemId2 { get; set; }
        [XmlElement("temp_sup_c")] public string TempSupply { get; set; }
        [XmlElement("temp_ret_c")] public string TempReturn { get; set; }
        [XmlElement("flow_ls")] public double Flow_ls { get; set; }
        [XmlElement("flow_function")] public int FlowFunction { get; set; }
        [XmlElement("driving_pressure_pa")] public double DrivingPressure_Pa { get; set; }

        [XmlIgnore] public double DrivingPressure_kPa => DrivingPressure_Pa / 1000;

        /// <summary>
        /// The primary flow that carries the secondary circuit's heat: the secondary flow times the
        /// secondary temperature drop over the primary supply to secondary return difference.
        /// E.g. 0.5 l/s at 40/30 from a 70 degree supply gives 0.5 * 10 / 40 = 0.125 l/s.
        /// </summary>
        public void CalculateFlow(SecondaryCircuit secondary)
        {
            double secondarySupply = ParseTemp(secondary.TempSupply);
            double secondaryReturn = ParseTemp(secondary.TempReturn);
            double primaryDifference = Math.Abs(ParseTemp(TempSupply) - secondaryReturn);
            Flow_ls = primaryDifference > 0
                ? secondary.Flow_ls * Math.Abs(secondarySupply - secondaryReturn) / primaryDifference
                : 0;
        }

        private static double ParseTemp(string temp)
        {
            double.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }
    }

    /// <summary>
    /// The secondary (consumer) side of a shunt.
    /// </summary>
    public class SecondaryCircuit
    {
        [XmlElement("system_id1")] public string SystemId1 { get; set; }
        [XmlElement("system_id2")] public string SystemId2 { get; set; }
        [XmlElement("temp_sup_c")] public string TempSupply { get; set; }
        [XmlElement("temp_ret_c")] public string TempReturn { get; set; }
        [XmlElement("flow_ls")] public double Flow_ls { get; set; }
        [XmlElement("dp_pa")] public double PressureDrop_pa { get; set; }
    }

    public class ControlValve : Valve
    {
        [XmlElement("position")] public int Position { get; set; }
        [XmlElement("dp_kpa")] public double PressureDropKpa { get; set; }
    }

    public class BalancingValve : Valve
    {
    }

    /// <summary>
    /// One row of the shunt's product information.
    /// </summary>
    public class ProductInfoItem
    {
        [XmlElement("count")] public string Count { get; set; }
        [XmlElement("item")] public string Item { get; set; }
        [XmlElement("value")] public string Value { get; set; }
    }
}
