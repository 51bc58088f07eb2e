using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{    
    /// <summary>
    /// A fan is serialized as an AirDevice under the root element "fan".
    /// </summary>
    [XmlInclude(typeof(AirDevice))]
    [XmlInclude(typeof(Fan))]
    [XmlRoot("fan")]
    public class Fan : AirDevice
    {
        /// <summary>
        /// Model host specific description retrieved by Magi
        /// </summary>        
        [XmlIgnore]
        public string FanDescription { get; set; }

        /// <summary>
        /// Host specific original data in string format
        /// </summary>
        [XmlIgnore]
        public string OriginalData { get; set; }
    }
}
