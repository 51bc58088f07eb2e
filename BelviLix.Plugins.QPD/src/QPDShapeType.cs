/*
 * Nests an enum of product kinds (valves, silencers, flow and fire dampers) inside a class, each
 * with an explicit numeric code.
 */
using System;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Type of produc.
    /// </summary>
    public class QPDShapeType
    {
        /// <summary>
        /// Because the values are explicit, reordering or adding members leaves existing codes
        /// unchanged.
        /// </summary>
        public enum ShapeType
        {
            SupplyOrExhaustValve = 111,
            CircularSilencer = 130,
            RectangularSilencer = 131,
            CircularBendSilencer = 132,
            RectangularBendSilencer = 133,
            FlowDamper = 140,
            RectangularFlowDamper = 141,
            FireDamper = 150,
            RectangularFireDamper = 151
        }
    }
}
