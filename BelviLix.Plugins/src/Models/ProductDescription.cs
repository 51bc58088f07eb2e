/*
 * Holds one product description text with its language code, named lang and value in both XML and
 * JSON.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BelviLix.Plugins.Models
{
    public class ProductDescription
    {
        [XmlAttribute("lang")]
        [JsonProperty("lang")]
        public string Language { get; set; }

        [XmlAttribute("value")]
        [JsonProperty("value")]
        public string Description { get; set; }
    }
}
