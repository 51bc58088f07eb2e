/*
 * An AirDevice subtype that adds only its own XML root name.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    [XmlRoot("duct_measurement_unit")]
    public class DuctMeasurementUnit : AirDevice
    {
    }
}
