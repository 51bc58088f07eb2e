using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// A named parameter of a product or instance; Visible tells whether the user sees it.
    /// </summary>
    public class KeyValueItem
    {
        [XmlAttribute("item")] public string Item { get; set; }

        [XmlAttribute("value")] public string Value { get; set; }

        [XmlAttribute("visible")] public bool Visible { get; set; } = true;
    }
}
