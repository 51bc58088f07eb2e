/*
 * Pairs a market area with a web URL, named area and url in both XML attributes and JSON.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace BelviLix.Plugins.Models
{
    public class MarketAreaWebLink
    {
        [XmlAttribute("area")]
        [JsonProperty("area")]
        public string MarketArea { get; set; }

        [XmlAttribute("url")]
        [JsonProperty("url")]
        public string WebLink { get; set; }
    }
}
