/*
 * Electrical data for one connection: id, phase count, voltage, power, current and power factor.
 * Each value defaults to zero and maps to an XML element.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class ElectConnDimData
    {
        [XmlElement("id")]
        public short ConnId { get; set; } = 0;

        [XmlElement("phases")]
        public short Phases { get; set; } = 0;

        [XmlElement("voltage")]
        public float Voltage { get; set; } = 0;

        [XmlElement("power")]
        public float Power { get; set; } = 0;

        [XmlElement("current")]
        public float Current { get; set; } = 0;
        
        [XmlElement("cos_phi")]
        public float CosPhi { get; set; } = 0;
    }
}
