/*
 * Holds a product's length and its inner and outer diameter, width and height in millimetres.
 * ProvisionProduct treats zero as meaning a dimension is not used.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionProductSize
    {
        public double LengthMm { get; set; }
        public double DiameterInnerMm { get; set; }
        public double DiameterOuterMm { get; set; }
        public double WidthInnerMm { get; set; }
        public double HeightInnerMm { get; set; }
        public double WidthOuterMm { get; set; }
        public double HeightOuterMm { get; set; }
    }
}
