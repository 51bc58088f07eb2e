/*
 * Holds one point of a pump's range curve, read from the XML attributes side, flow_ls and dp_kpa.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Pump
{
    public class RangeCurve
    {
        [XmlAttribute("side")] public double Side { get; set; }
        [XmlAttribute("flow_ls")] public double FlowLs { get; set; }
        [XmlAttribute("dp_kpa")] public double DpKpa { get; set; }
    }
}
