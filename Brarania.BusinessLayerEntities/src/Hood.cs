using System;
using System.Linq;
using System.Runtime.Serialization;
using Welvidor.IRTParams;

namespace Brarania.BusinessLayerEntities
{
    /// <summary>
    /// A hood product and how it is built. Its shape is read from the product code: "-L-left" and
    /// "-L-right" for the L shapes and a "-T" part for the T shape ("EVAC-T" itself is a type name).
    /// </summary>
    [Serializable]
    [DataContract]
    public class Hood : QPDProduct
    {
        [DataMember]
        public HoodBuildInfo hoodBuildInfo { get; set; }

        public Hood()
        {
            hoodBuildInfo = new HoodBuildInfo();
        }

        public bool IsLeftHanded()
        {
            return ProductCode.ToUpper().Contains("-L-LEFT");
        }

        public bool IsRightHanded()
        {
            return ProductCode.ToUpper().Contains("-L-RIGHT");
        }

        public bool IsTShaped()
        {
            string code = ProductCode.ToUpper();
            return (code.StartsWith("EVAC-") ? code.Substring(Math.Min(6, code.Length)) : code).Split('-').Skip(1).Contains("T");
        }

        /// <summary>
        /// Writes the sizes in whole millimetres into the product's parameters: L, B and H for
        /// length, width and height, LX, BR and BL for the extra length and the right and left
        /// widths, JK for the jacket height, and HO1X, HO1Y, HO1L, HO1B, HO1D up to HO4 for the
        /// holes (zeros for an empty slot). A parameter the product does not have is left out.
        /// </summary>
        public override string GenerateQPDParams()
        {
            HoodBuildInfo b = hoodBuildInfo;
            string[] keys = { "L", "B", "H", "LX", "BR", "BL", "JK" };
            Length[] sizes = { b.Length, b.Width, b.Height, b.LengthExtra, b.WidthRight, b.WidthLeft, b.JacketHeight };
            for (int i = 0; i < keys.Length; i++)
            {
                QpdParams = OverwriteQPDParam(keys[i], Math.Round(sizes[i].GetValue(LengthUnits.Millimeters)).ToString("0"));
            }
            Hole[] holes = { b.Hole1, b.Hole2, b.Hole3, b.Hole4 };
            for (int i = 0; i < holes.Length; i++)
            {
                string key = "HO" + (i + 1);
                double[] values = { holes[i].PosX, holes[i].PosY, holes[i].Length, holes[i].Width, holes[i].Diameter };
                string[] names = { "X", "Y", "L", "B", "D" };
                for (int j = 0; j < values.Length; j++)
                {
                    QpdParams = OverwriteQPDParam(key + names[j], Math.Round(values[j]).ToString("0"));
                }
            }
            return QpdParams;
        }
    }
}
