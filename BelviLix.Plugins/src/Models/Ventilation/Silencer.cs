using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A duct silencer, straight or as a bend, placed into an existing duct or elbow.
    /// </summary>
    [XmlRoot("silencer")]
    public class Silencer : AirDevice
    {
        [XmlIgnore] public string ElbowDuctUniqueId { get; set; }

        [XmlElement("is_bend")] public bool IsBend { get; set; }

        [XmlElement("user_code")] public string UserCode { get; set; }
    }
}
