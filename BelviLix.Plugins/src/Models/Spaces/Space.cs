using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// Spaces (rooms) read from the model, by floor, with the products placed in them.
    /// </summary>
    [XmlRoot("space_project")]
    public class SpaceProject
    {
        [XmlElement("id")] public string Id { get; set; }

        [XmlArray("spaces")]
        [XmlArrayItem(ElementName = "space")]
        public Spaces SpaceList { get; set; } = new Spaces();

        [XmlArray("floors")]
        [XmlArrayItem(ElementName = "floor")]
        public List<Floor> Floors { get; set; } = new List<Floor>();

        [XmlArray("products")]
        [XmlArrayItem(typeof(AirDevice), ElementName = "air_device")]
        [XmlArrayItem(typeof(ClimateBeam), ElementName = "climate_beam")]
        [XmlArrayItem(typeof(FlowDamper), ElementName = "flow_damper")]
        [XmlArrayItem(typeof(FireDamper), ElementName = "fire_damper")]
        public List<AirDevice> AirDevices { get; set; } = new List<AirDevice>();

        [XmlIgnore] public List<FailedProduct> FailedProducts { get; set; } = new List<FailedProduct>();
    }

    public class Spaces : List<Space>
    {
    }

    public class Floor
    {
        [XmlElement("id")] public long Id { get; set; }

        [XmlElement("name")] public string Name { get; set; }

        [XmlArray("spaces")]
        [XmlArrayItem(ElementName = "space")]
        public Spaces SpaceList { get; set; } = new Spaces();
    }

    public class Space
    {
        [XmlElement("id")] public string Id { get; set; }

        [XmlElement("name")] public string Name { get; set; }

        /// <summary>
        /// The platform's level object of the space; not stored.
        /// </summary>
        [XmlIgnore] public object Level { get; set; }

        [XmlElement("height")] public double Height { get; set; }

        [XmlArray("curves")]
        [XmlArrayItem(ElementName = "curve")]
        public List<SpaceCurve> Curves { get; set; } = new List<SpaceCurve>();

        [XmlArray("product_instances")]
        [XmlArrayItem(typeof(ProductInstance), ElementName = "instance")]
        [XmlArrayItem(typeof(AirDeviceInstance), ElementName = "airdev_instance")]
        [XmlArrayItem(typeof(ClimateBeamInstance), ElementName = "cbeam_instance")]
        public List<ProductInstance> ProductInstances { get; set; } = new List<ProductInstance>();
    }

    /// <summary>
    /// One edge of a space outline.
    /// </summary>
    public class SpaceCurve
    {
        [XmlElement("start")] public Point3D StartPoint { get; set; }

        [XmlElement("end")] public Point3D EndPoint { get; set; }

        [XmlElement("type")] public string Type { get; set; }
    }

    /// <summary>
    /// A product that could not be brought into the space project, and why.
    /// </summary>
    public class FailedProduct
    {
        public string ProductCode { get; set; }

        public string Reason { get; set; }
    }

    /// <summary>
    /// Settings stored with a room, as named values.
    /// </summary>
    [XmlRoot("room_settings")]
    public class RoomSettings
    {
        [XmlArray("settings")]
        [XmlArrayItem(ElementName = "param")]
        public List<KeyValueItem> Settings { get; set; } = new List<KeyValueItem>();

        /// <summary>
        /// The settings that all given rooms share with equal values; the others differ between
        /// rooms and are left out.
        /// </summary>
        public RoomSettings Validate(List<RoomSettings> roomSettingsList)
        {
            var result = new RoomSettings();
            if (roomSettingsList == null || roomSettingsList.Count == 0)
                return result;

            foreach (KeyValueItem item in roomSettingsList[0].Settings)
            {
                if (roomSettingsList.TrueForAll(room => room.Settings.Exists(other => other.Item == item.Item && other.Value == item.Value)))
                    result.Settings.Add(item);
            }
            return result;
        }
    }
}
