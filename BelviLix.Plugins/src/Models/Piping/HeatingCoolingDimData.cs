/*
 * Holds a flow range in l/s and a pressure-drop range for XML and JSON under snake_case names. The
 * pressure drop is stored only in pascals. The kPa properties convert to and from those values.
 * Their setters also mark that a kPa value was given, and the ShouldSerialize methods use that
 * mark.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Piping
{
    public class HeatingCoolingDimData
    {
        /// <summary>
        /// Stays -1 until DpMinKpa is assigned and is read only by ShouldSerializeDpMinKpa.
        /// Assigning exactly -1 also counts as unset.
        /// </summary>
        float dpMinKpa = -1;
        float dpMaxKpa = -1;
        public HeatingCoolingDimData()
        {

        }
        /// <summary>
        /// Copies the six stored properties. The two kPa marks are not copied, so a copy starts
        /// with both at -1.
        /// </summary>
        public HeatingCoolingDimData(HeatingCoolingDimData dimData)
        {
            Function = dimData.Function;
            Dn = dimData.Dn;
            FlowMinLs = dimData.FlowMinLs;
            FlowMaxLs = dimData.FlowMaxLs;
            DpMinPa = dimData.DpMinPa;
            DpMaxPa = dimData.DpMaxPa;
        }
        [XmlElement("flow_min_ls"), JsonProperty("flow_min_ls")] public float FlowMinLs { get; set; }
        [XmlElement("flow_max_ls"), JsonProperty("flow_max_ls")] public float FlowMaxLs { get; set; }
        [XmlElement("dp_min_pa"), JsonProperty("dp_min_pa")] public float DpMinPa { get; set; }
        [XmlElement("dp_max_pa"), JsonProperty("dp_max_pa")] public float DpMaxPa { get; set; }
        /// <summary>
        /// Example: setting 2.5 stores DpMinPa 2500, and the getter gives 2500 / 1000 = 2.5.
        /// </summary>
        [XmlElement("dp_min_kpa"), JsonProperty("dp_min_kpa")] public float DpMinKpa { get => DpMinPa / 1000; set { dpMinKpa = value; DpMinPa = value * 1000; } }
        [XmlElement("dp_max_kpa"), JsonProperty("dp_max_kpa")] public float DpMaxKpa { get => DpMaxPa / 1000; set { dpMaxKpa = value; DpMaxPa = value * 1000; } }
        [XmlElement("dn"), JsonProperty("dn")] public short Dn { get; set; }
        [XmlElement("function"), JsonProperty("function")] public short Function { get; set; }
        public bool ShouldSerializeDpMinKpa()
        {
            return dpMinKpa != -1;
        }
        public bool ShouldSerializeDpMaxKpa()
        {
            return dpMaxKpa != -1;
        }
    }
}
