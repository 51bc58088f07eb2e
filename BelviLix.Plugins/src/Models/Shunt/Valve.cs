/*
 * Holds a valve's type and Kv and Kvs values for XML. Each value is written only when meaningful
 * for the type.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    public class Valve
    {
        [XmlElement("type")] public int Type { get; set; }
        [XmlElement("kv")] public double KV { get; set; }
        [XmlElement("kvs")] public double KVS { get; set; }

        /// <summary>
        /// Leaves out a zero or negative Kv.
        /// </summary>
        public bool ShouldSerializeKV()
        {
            return KV > 0;
        }
        
        /// <summary>
        /// Example: Type 2 with KVS 4 is omitted, while Type 0 with KVS 4 is written.
        /// </summary>
        public bool ShouldSerializeKVS()
        {
            return Type != (int)ValveType.PressureIndependent && KVS > 0;
        }

        /// <summary>
        /// These values match the integers stored in Type, so Type can be compared with them by
        /// casting.
        /// </summary>
        public enum ValveType
        {
            ControlAndBalancing = 0,
            Adjustable = 1,
            PressureIndependent = 2,
            ControlAndBalancingXml = 3,
        }
    }
}
