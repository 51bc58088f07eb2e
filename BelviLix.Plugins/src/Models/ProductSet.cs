/*
 * XML root for a product_set document that holds product instances and product definitions. The
 * XmlArrayItem entries map each element name to a concrete type. The instance list can therefore
 * mix instance, airdev_instance and cbeam_instance entries. The products list can mix air devices,
 * climate beams, flow dampers and fire dampers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models
{
    [XmlRoot("product_set")]
    public class ProductSet
    {
        [XmlArray("product_instances")]
        [XmlArrayItem(typeof(ProductInstance), ElementName = "instance")]
        [XmlArrayItem(typeof(AirDeviceInstance), ElementName = "airdev_instance")]
        [XmlArrayItem(typeof(ClimateBeamInstance), ElementName = "cbeam_instance")]
        public List<ProductInstance> ProductInstances { get; set; } = new List<ProductInstance>();

        [XmlArray("products")]
        [XmlArrayItem(typeof(AirDevice), ElementName = "air_device")]
        [XmlArrayItem(typeof(ClimateBeam), ElementName = "climate_beam")]
        [XmlArrayItem(typeof(FlowDamper), ElementName = "flow_damper")]
        [XmlArrayItem(typeof(FireDamper), ElementName = "fire_damper")]
        public List<AirDevice> AirDevices { get; set; } = new List<AirDevice>();
    }
}
