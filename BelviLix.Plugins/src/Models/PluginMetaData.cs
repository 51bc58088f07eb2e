using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Plugin state kept with the drawing between commands.
    /// </summary>
    [XmlRoot("plugin_meta_data")]
    public class PluginMetaData
    {
        [XmlElement("last_used_height_level")] public float LastUsedHeightLevel { get; set; }
    }
}
