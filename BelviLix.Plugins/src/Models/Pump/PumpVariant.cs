/*
 * Holds a pump variant's XML data: liquid volume, dimensioning limits under pump_dim_data, and
 * lists of rpm and range curves.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Piping;

namespace BelviLix.Plugins.Models.Pump
{
    /// <summary>
    /// A pump variant with its dimensioning data and performance curves.
    /// </summary>
    public class PumpVariant : ProductVariant
    {
        /// <summary>
        /// Not written to or read from the XML, so a deserialized variant has this id null.
        /// </summary>
        [XmlIgnore] public string SystemUniqueId { get; set; }
        [XmlElement("liquid_volume_l")] public double LiquidVolume { get; set; }
        [XmlElement("pump_dim_data")] public HeatingCoolingDimData PumpDiagram { get; set; }

        [XmlArray("rpm_curves")]
        [XmlArrayItem(ElementName = "rpm_curve")]
        public List<RpmCurve> PumpRpmCurves { get; set; }
        
        [XmlArray("range_curves")]
        [XmlArrayItem(ElementName = "range_curve")]
        public List<RangeCurve> PumpRangeCurves { get; set; }
        
        public PumpVariant()
        {
            // Only the rpm curve list is created here; PumpRangeCurves and PumpDiagram stay null
            // until assigned.
            PumpRpmCurves = new List<RpmCurve>();
        }
    }
}
