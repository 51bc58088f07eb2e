using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Common base of the ventilation products (air devices and hood products).
    /// </summary>
    public class VentilationProduct : DBCommon
    {
        [XmlElement("air_device_dim_data")] public AirDeviceDimData AirDeviceDimData { get; set; }
    }
}
