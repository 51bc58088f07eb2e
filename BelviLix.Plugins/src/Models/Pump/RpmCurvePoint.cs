/*
 * Holds a curve point of flow in l/s and pressure difference in kPa, read from XML attributes. Two
 * points are equal when both values match, which lets typed collection lookups find them.
 */
using System;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Pump
{
    /// <summary>
    /// Pump selector curve data point
    /// </summary>
    public class RpmCurvePoint : IEquatable<RpmCurvePoint>
    {
        [XmlAttribute("flow_ls")] public double FlowLs { get; set; }

        [XmlAttribute("dp_kpa")] public double DpKpa { get; set; }
        
        /// <summary>
        /// Compares with double.Equals, so values must match exactly. Example: 1.0 and 1.0000001
        /// differ. List.Contains and HashSet use this through IEquatable.
        /// </summary>
        public bool Equals(RpmCurvePoint other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return FlowLs.Equals(other.FlowLs) && DpKpa.Equals(other.DpKpa);
        }

        /// <summary>
        /// XORs the two value hashes. Points with swapped values, such as (1, 2) and (2, 1), get
        /// the same hash, but Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return FlowLs.GetHashCode() ^ DpKpa.GetHashCode();
        }
    }
}
