/*
 * Stores a reference flow and a reference pressure drop. DpRef, in pascals, and DpRefKpa, in
 * kilopascals, are two views of one value, and setting either updates the other: DpRef = 250 makes
 * DpRefKpa 0.25. Both are serialized, so when reading, the element that comes later wins.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class DpCurve
    {
        float dpRefPa = 0;
        float dpRefKpa = 0;

        [XmlElement("flow_ref_ls")]
        [JsonProperty("flow_ref_ls")]
        public float FlowRef { get; set; } = 0;


        [XmlElement("dp_ref_pa")]
        [JsonProperty("dp_ref_pa")]
        public float DpRef
        {
            get => dpRefPa;
            set
            {
                dpRefPa = value;
                dpRefKpa = value / 1000f;
            }
        }

        [XmlElement("dp_ref_kpa")]
        [JsonProperty("dp_ref_kpa")]
        public float DpRefKpa
        {
            get => dpRefKpa;
            set
            {
                dpRefKpa = value;
                dpRefPa = value * 1000;
            }
        }
    }
}
