/*
 * Holds one product code for a market area. DBCommon picks the entry whose Area is ALL, ignoring
 * case.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace BelviLix.Plugins.Models
{
    public class ProductCode
    {
        [XmlAttribute("area")]
        [JsonProperty("area")]
        public string Area { get; set; }

        [XmlAttribute("value")]
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
