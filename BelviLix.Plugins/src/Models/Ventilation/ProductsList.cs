/*
 * Serves as the root "insert" list of products. Each item's element name follows its runtime type,
 * and the list starts empty so items can be added directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    [XmlRoot("insert")]
    public class ProductsList
    {
        [XmlArray("products")]
        [XmlArrayItem(typeof(AirDevice), ElementName = "air_device")]
        [XmlArrayItem(typeof(ClimateBeam), ElementName = "climate_beam")]
        [XmlArrayItem(typeof(FlowDamper), ElementName = "flow_damper")]
        [XmlArrayItem(typeof(FireDamper), ElementName = "fire_damper")]
        public List<AirDevice> AirDevices { get; set; } = new List<AirDevice>();
    }
}
