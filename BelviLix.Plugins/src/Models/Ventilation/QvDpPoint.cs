/*
 * One flow and pressure drop pair, serialized as the flow_ls and dp_pa XML elements.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class QvDpPoint
    {
        [XmlElement("flow_ls")]
        public float Flow { get; set; } = 0;

        [XmlElement("dp_pa")]
        public float PressureDrop { get; set; } = 0;
    }
}
