/*
 * Classifies a product by the shape of its Size. Each IsValid check requires a non-null Size and a
 * positive LengthMm, plus a set of zero and non-zero inner and outer dimensions. Checked case by
 * case, at most one of the five checks can be true for any size. Products with a MepUniqueId count
 * as MEP products.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class ProvisionProduct
    {
        public string UniqueId { get; set; }
        public string ProductCode { get; set; }
        public string ProductDetail { get; set; }
        public double VolumeL { get; set; }
        public double LengthM { get; set; }
        public double AreaSqM { get; set; }
        public int Amount { get; set; }
        public string MepUniqueId { get; set; }
        public ProvisionProductSize Size { get; set; }
        /// <summary>
        /// Counts only the circular and rectangular reservation shapes. IsValidRectangularCircular
        /// does not make a product a reservation product.
        /// </summary>
        public bool IsReservationProduct => IsValidCircularRes || IsValidRectangularRes;
        public bool IsMepProduct => !string.IsNullOrEmpty(MepUniqueId);

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool AdjustSize { get; set; } = true;

        /// <summary>
        /// Needs both diameters, with the outer larger, and all widths and heights zero. Example:
        /// length 500, inner 100, outer 110 passes, and equal diameters fail.
        /// </summary>
        public bool IsValidCircular => Size != null && Size.LengthMm > 0 &&
                                       Size.DiameterInnerMm > 0 && Size.DiameterOuterMm > 0 &&
                                       Size.WidthInnerMm == 0 && Size.WidthOuterMm == 0 &&
                                       Size.HeightInnerMm == 0 && Size.HeightOuterMm == 0 &&
                                       Size.DiameterOuterMm > Size.DiameterInnerMm;
        /// <summary>
        /// Needs an outer diameter only, with the inner diameter zero. Example: length 500 and
        /// outer 110 with everything else 0 passes, so IsReservationProduct is true.
        /// </summary>
        public bool IsValidCircularRes => Size != null && Size.LengthMm > 0 &&
                                       Size.DiameterInnerMm == 0 && Size.DiameterOuterMm > 0 &&
                                       Size.WidthInnerMm == 0 && Size.WidthOuterMm == 0 &&
                                       Size.HeightInnerMm == 0 && Size.HeightOuterMm == 0;
        /// <summary>
        /// Needs all four widths and heights, each outer larger than its inner, and both diameters
        /// zero.
        /// </summary>
        public bool IsValidRectangular => Size != null && Size.LengthMm > 0 &&
                                          Size.WidthInnerMm > 0 && Size.WidthOuterMm > 0 &&
                                          Size.HeightInnerMm > 0 && Size.HeightOuterMm > 0 &&
                                          Size.HeightOuterMm > Size.HeightInnerMm &&
                                          Size.WidthOuterMm > Size.WidthInnerMm &&
                                          Size.DiameterOuterMm == 0 && Size.DiameterInnerMm == 0;
        /// <summary>
        /// Needs only the outer width and height, with inner width and height and both diameters
        /// zero.
        /// </summary>
        public bool IsValidRectangularRes => Size != null && Size.LengthMm > 0 &&
                                          Size.WidthInnerMm == 0 && Size.WidthOuterMm > 0 &&
                                          Size.HeightInnerMm == 0 && Size.HeightOuterMm > 0 &&
                                          Size.DiameterOuterMm == 0 && Size.DiameterInnerMm == 0;
        /// <summary>
        /// Combines an outer width and height with an inner diameter, and needs the outer diameter
        /// zero.
        /// </summary>
        public bool IsValidRectangularCircular => Size != null && Size.LengthMm > 0 &&
                                          Size.WidthInnerMm == 0 && Size.WidthOuterMm > 0 &&
                                          Size.HeightInnerMm == 0 && Size.HeightOuterMm > 0 &&
                                          Size.DiameterOuterMm == 0 && Size.DiameterInnerMm > 0;

    }
}
