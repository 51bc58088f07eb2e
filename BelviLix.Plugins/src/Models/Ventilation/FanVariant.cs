/*
 * A fan variant that adds supply pressure and sound generation point lists, a weight in kilograms
 * and a second system ID. The lists stay null unless they are set or read from XML. SecondSystemId
 * has no XML attribute, so it serializes under its property name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class FanVariant : AirDeviceVariant
    {
        [XmlArray("supply_pressure_data")]
        [XmlArrayItem(ElementName = "point")]
        public List<SupplyPressureDataPoint> SupplyPressureData { get; set; }

        [XmlArray("supply_sound_generation")]
        [XmlArrayItem(ElementName = "point")]
        public List<SupplySoundGenerationDataPoint> SupplySoundGeneration { get; set; }

        /// <summary>
        /// The weight of the product in kg
        /// </summary>
        [XmlElement("weight_kg")]
        public float Weight { get; set; }

        /// <summary>
        /// Second system ID
        /// </summary>
        public string SecondSystemId { get; set; }
    }
}
