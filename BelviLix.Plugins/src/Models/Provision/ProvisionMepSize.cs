/*
 * Holds a size in millimetres for JSON. A zero value in any dimension means that dimension is
 * absent and is not written. InnerDiameterMm is never written itself and serves only to derive
 * WallThicknessMm.
 */
using Newtonsoft.Json;

namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionMepSize
    {
        public bool ShouldSerializeLengthMm()
        {
            return LengthMm != 0;
        }
        public bool ShouldSerializeWidthMm()
        {
            return WidthMm != 0;
        }
        public bool ShouldSerializeHeightMm()
        {
            return HeightMm != 0;
        }
        public bool ShouldSerializeDiameterMm()
        {
            return DiameterMm != 00;
        }
        public bool ShouldSerializeOuterDiameterMm()
        {
            return OuterDiameterMm != 00;
        }
        /// <summary>
        /// Writes the wall thickness only when both diameters are non-zero, the inner is smaller
        /// and the result is positive. Example: outer 60.3 with inner 0 omits it.
        /// </summary>
        public bool ShouldSerializeWallThicknessMm()
        {
            return (InnerDiameterMm != 0 && OuterDiameterMm != 0 && InnerDiameterMm < OuterDiameterMm && WallThicknessMm > 0);
        }

        public double LengthMm { get; set; } = 0;
        public double WidthMm { get; set; } = 0;
        public double HeightMm { get; set; } = 0;
        public double DiameterMm { get; set; } = 0;
        public double OuterDiameterMm { get; set; } = 0;

        [JsonIgnore]
        public double InnerDiameterMm { get; set; } = 0;

        public double WallThicknessMm
        {
            // Rounded to one decimal through text, which depends on the current culture. Example:
            // 60.3 and 54.5 give 2.9.
            get { return double.Parse(((OuterDiameterMm - InnerDiameterMm) / 2).ToString("0.0"));}
        }
        /// <summary>
        /// Stays out of the JSON. It is true only for a positive DiameterMm.
        /// </summary>
        [JsonIgnore] public bool IsCircular => DiameterMm > 0;
    }
}
