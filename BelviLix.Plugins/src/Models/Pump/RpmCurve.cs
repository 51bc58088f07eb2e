/*
 * Holds one pump curve: an rpm value and the curve points read from the XML points/point elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Pump
{
    public class RpmCurve
    {
        /// <summary>
        /// Starts the point list empty so a curve without points still has a list.
        /// </summary>
        public RpmCurve()
        {
            RpmCurvePoints = new List<RpmCurvePoint>();
        }

        [XmlElement("rpm")] public double Rpm { get; set; }
        
        [XmlArray("points")]
        [XmlArrayItem(ElementName = "point")]
        public List<RpmCurvePoint> RpmCurvePoints { get; set; }
    }
}
