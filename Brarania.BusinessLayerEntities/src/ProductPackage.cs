/*
 * Holds the products of one package and builds a text product key for them. Product lists are
 * filtered by exact runtime type, so subclasses of Hood, Light, DeviceInfo and the rest are not
 * picked up. GenerateProductKey reads the single hood's code, materials, covered sides, shape and
 * sizes in metres. It then appends connection sizes, counted per airside by GetConnectionSizes and
 * ordered by SortConnectionSizes, and airflow totals from CalculateTotalAirflow. The key, or a
 * message when there is not exactly one hood, is written to ProductCode, so products must be
 * filled before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Welvidor.IRTParams;

namespace Brarania.BusinessLayerEntities
{
    [Serializable()]
    public class ProductPackage
    {
        /// <summary>
        /// Public and replaceable; every count and filter below reads this list at call time, so
        /// nothing is cached.
        /// </summary>
        public List<QPDProduct> products { get; set; }

        private string m_ProductCode;
        /// <summary>
        /// Set by callers or by GenerateProductKey, which overwrites it with either the key or a
        /// message text.
        /// </summary>
        public string ProductCode
        {
            get { return m_ProductCode; }
            set { m_ProductCode = value; }
        }

        private const string HOOD_PRODUCT_CODE_AK = "AK";
        private const string HOOD_PRODUCT_CODE_AKT = "AKT";
        /// <summary>
        /// HOOD_PRODUCT_CODE_EVAC_T holds "EVAC-F" and HOOD_PRODUCT_CODE_EVAC_F holds "EVAC-T"; the
        /// checks below compare against these values, not the names.
        /// </summary>
        private const string HOOD_PRODUCT_CODE_EVAC_T = "EVAC-F";
        private const string HOOD_PRODUCT_CODE_EVAC_F = "EVAC-T";

        public ProductPackage()
        {
            products = new List<QPDProduct>();
        }

        public List<Hood> GetAllHoods()
        {
            // Exact type comparison leaves out any subclass of Hood.
            return GetAllOf<Hood>(item => item.GetType() == typeof(Hood));
        }

        public List<DeviceInfo> GetAllDevicesOfAirside(eAirSide airside)
        {
            return GetAllOf<DeviceInfo>(item => item.GetType() == typeof(DeviceInfo) && ((DeviceInfo)item).Airside == airside);
        }

        public List<Light> GetAllLights()
        {
            return GetAllOf<Light>(item => item.GetType() == typeof(Light));
        }

        public List<DistributionBox> GetAllDistributionBoxes()
        {
            return GetAllOf<DistributionBox>(item => item.GetType() == typeof(DistributionBox));
        }

        public List<Obstacle> GetAllOtherParts()
        {
            return GetAllOf<Obstacle>(item => item.GetType() == typeof(Obstacle));
        }

        public void GenerateProductKey()
        {
            StringBuilder productKey = new StringBuilder();

            // With zero hoods or more than one, no key is built and ProductCode carries a fixed
            // message instead.
            if (CountNumberOfHoods() > 1 || CountNumberOfHoods() == 0)
            {
                this.ProductCode = "No hoods or multiple hoods -> no PCode";
                return;
            }

            // Exactly one hood exists here, so the first element is the only one.
            Hood hood = GetAllHoods().ElementAt(0);

            string productCode = hood.ProductCode;
            // Codes are normally cut at their first dash, so "AKT-xyz" keeps "AKT". A code with no
            // dash gives -1 and stays whole.
            int minusIndex = hood.ProductCode.IndexOf('-');

            // For codes starting with "EVAC-", the dash search skips the first six characters; a
            // dash later in that tail is shifted back to the whole code, and one right at position
            // six gives 0, so the full code is kept.
            if (hood.ProductCode.ToUpper().StartsWith("EVAC-"))
            {
                int tailIndex = hood.ProductCode.Substring(6).IndexOf('-');
                minusIndex = tailIndex > 0 ? tailIndex + 6 : tailIndex;
            }

            if (minusIndex > 0)
            {
                productCode = hood.ProductCode.Substring(0, minusIndex);
            }

            // These only change codes kept whole by the EVAC- rule. For example, "EVAC-F-L-left"
            // has its tail dash at position six and becomes "EVAC-F".
            productCode = productCode.Replace("-L-left", string.Empty);
            productCode = productCode.Replace("-L-right", string.Empty);

            // The stored "EVAC-T" value is left alone, "EVAC-T-T" maps to it, and other codes lose
            // any "-T", so "EVAC-F-T" becomes "EVAC-F".
            if (productCode != HOOD_PRODUCT_CODE_EVAC_F)
            {
                if (productCode == "EVAC-T-T")
                {
                    productCode = HOOD_PRODUCT_CODE_EVAC_F;
                }
                else
                {
                    productCode = productCode.Replace("-T", string.Empty);                    
                }
            }

            productKey.Append(productCode);

            // AK and AKT hoods, compared case-insensitively on the whole code, skip the material,
            // side-count and shape section and go straight to the sizes.
            if (!hood.ProductCode.ToUpper().Equals(HOOD_PRODUCT_CODE_AK, StringComparison.CurrentCultureIgnoreCase) &&
                !hood.ProductCode.ToUpper().Equals(HOOD_PRODUCT_CODE_AKT, StringComparison.CurrentCultureIgnoreCase))
            {
                if (hood.ProductCode.ToUpper().StartsWith(HOOD_PRODUCT_CODE_EVAC_T, StringComparison.CurrentCultureIgnoreCase) ||
                    hood.ProductCode.ToUpper().StartsWith(HOOD_PRODUCT_CODE_EVAC_F, StringComparison.CurrentCultureIgnoreCase))
                {
                    productKey.Append("-");
                    // EVAC hoods get two material letters. Sides with material ID "82" give R,
                    // otherwise G; a roof with "82" gives R, otherwise E, giving for example
                    // "EVAC-F-R-E".
                    productKey.Append(hood.hoodBuildInfo.MaterialForSidesID == "82" ? "R" : "G");
                    productKey.Append("-");
                    productKey.Append(hood.hoodBuildInfo.MaterialForRoofID == "82" ? "R" : "E");
                }
                else
                {
                    productKey.Append("-");
                    // Other hoods get one letter from MaterialID: "1" gives R, anything else gives
                    // G.
                    productKey.Append(hood.hoodBuildInfo.MaterialID == "1" ? "R" : "G");
                }

                productKey.Append("-");
                // The covered-side count follows, for example "-3".
                productKey.Append(CountNumberOfCoveredSides(hood));

                // Shape checks run in this order and the first match wins, so a hood reporting
                // more than one shape gets only the first suffix.
                if (hood.IsRightHanded())
                {
                    productKey.Append("LH");
                }
                else if (hood.IsLeftHanded())
                {
                    productKey.Append("LV");
                }
                else if (hood.IsTShaped())
                {
                    productKey.Append("T");
                }
                else if (CountNumberOfCoveredSides(hood) == 2 && hood.hoodBuildInfo.Bottom.hasSide)
                {
                    // A plain hood with exactly two covered sides, one of them the bottom, gets H
                    // for a right side or V for a left side. With top and bottom it gets no
                    // letter.
                    if (hood.hoodBuildInfo.RightSide.hasSide)
                    {
                        productKey.Append("H");
                    }
                    if (hood.hoodBuildInfo.LeftSide.hasSide)
                    {
                        productKey.Append("V");
                    }
                }
            }

            productKey.Append("-");
            // Shaped hoods with more than 1 mm of extra length show both arms. Length 3, Width
            // 1.2, LengthExtra 0.8 on a right-handed hood with WidthRight 1 gives "(3x1.2+0.8x2)";
            // other hoods give "LengthxWidth". Decimals are appended in the current culture's
            // number format.
            if (hood.hoodBuildInfo.LengthExtra.GetValue(LengthUnits.Meters) > 0.001m &&
                (hood.IsTShaped() || hood.IsRightHanded() || hood.IsLeftHanded()))
            {
                productKey.Append("(");
                productKey.Append(hood.hoodBuildInfo.Length.GetValue(LengthUnits.Meters));
                productKey.Append("x");
                productKey.Append(hood.hoodBuildInfo.Width.GetValue(LengthUnits.Meters));
                productKey.Append("+");
                productKey.Append(hood.hoodBuildInfo.LengthExtra.GetValue(LengthUnits.Meters));
                productKey.Append("x");

                // The second arm length is Length minus the widths on the sides it joins: both
                // widths for T-shaped hoods, the right width for right-handed ones, otherwise the
                // left width.
                if (hood.IsTShaped())
                {
                    productKey.Append(hood.hoodBuildInfo.Length.GetValue(LengthUnits.Meters) -
                                        hood.hoodBuildInfo.WidthRight.GetValue(LengthUnits.Meters) -
                                        hood.hoodBuildInfo.WidthLeft.GetValue(LengthUnits.Meters));
                }
                else if (hood.IsRightHanded()) 
                {
                    productKey.Append(hood.hoodBuildInfo.Length.GetValue(LengthUnits.Meters) -
                                        hood.hoodBuildInfo.WidthRight.GetValue(LengthUnits.Meters));
                }
                else 
                {
                    productKey.Append(hood.hoodBuildInfo.Length.GetValue(LengthUnits.Meters) -
                                        hood.hoodBuildInfo.WidthLeft.GetValue(LengthUnits.Meters));
                }

                productKey.Append(")");
            }
            else
            {
                productKey.Append(hood.hoodBuildInfo.Length.GetValue(LengthUnits.Meters));
                productKey.Append("x");
                productKey.Append(hood.hoodBuildInfo.Width.GetValue(LengthUnits.Meters));
            }                
    
            // Height always closes the size part, whichever branch ran above.
            productKey.Append("x");
            productKey.Append(hood.hoodBuildInfo.Height.GetValue(LengthUnits.Meters));

            // Codes starting with "EVAC-" get a jacket section: JacketHeight in metres if any of
            // the eight panels has a jacket, otherwise 0.
            if (hood.ProductCode.ToUpper().StartsWith("EVAC-"))
            {
                productKey.Append("-");
                if (hood.hoodBuildInfo.Bottom.hasJackect ||
                    hood.hoodBuildInfo.Top.hasJackect ||
                    hood.hoodBuildInfo.LeftSide.hasJackect ||
                    hood.hoodBuildInfo.RightSide.hasJackect ||
                    hood.hoodBuildInfo.LeftHorizontalSide.hasJackect ||
                    hood.hoodBuildInfo.RightHorizontalSide.hasJackect ||
                    hood.hoodBuildInfo.LeftVerticalSide.hasJackect ||
                    hood.hoodBuildInfo.RightVerticalSide.hasJackect)
                {
                    productKey.Append(hood.hoodBuildInfo.JacketHeight.GetValue(LengthUnits.Meters));
                }
                else
                {
                    productKey.Append(0);
                }
            }



            // Connection sizes are listed supply first, then extract, each as "-countxsize".
            // Airflow totals follow as "+supply l/s" and "-extract l/s", giving for example
            // "-2x250-1x(300x200)+150 l/s-120 l/s".
            if (this.CountNumberOfAllDevices() > 0)
            {
                int supplyCount = CountNumberOfDevicesOfAirside(eAirSide.Supply);
                if (supplyCount > 0)
                {
                    Dictionary<string, int> supplyConSizes = GetConnectionSizes(eAirSide.Supply);
                    List<KeyValuePair<string, int>> lst = supplyConSizes.ToList();
                    lst.Sort(SortConnectionSizes());
                    foreach (KeyValuePair<string, int> supplyConSize in lst)
                    {
                        productKey.Append("-");
                        productKey.Append(supplyConSize.Value);
                        productKey.Append("x");
                        productKey.Append(supplyConSize.Key);
                    }
                }
                if (this.CountNumberOfDevicesOfAirside(eAirSide.Extract) > 0)
                {
                    Dictionary<string, int> extractConSizes = GetConnectionSizes(eAirSide.Extract);
                    List<KeyValuePair<string, int>> lst = extractConSizes.ToList();
                    lst.Sort(SortConnectionSizes());
                    foreach (KeyValuePair<string, int> extractConSize in lst)
                    {
                        productKey.Append("-");
                        productKey.Append(extractConSize.Value);
                        productKey.Append("x");
                        productKey.Append(extractConSize.Key);
                    }
                }

                if (this.CountNumberOfDevicesOfAirside(eAirSide.Supply) > 0)
                {
                    productKey.Append("+");
                    productKey.Append(this.CalculateTotalAirflow(eAirSide.Supply));
                    productKey.Append(" l/s");
                }

                if (this.CountNumberOfDevicesOfAirside(eAirSide.Extract) > 0)
                {
                    productKey.Append("-");
                    productKey.Append(this.CalculateTotalAirflow(eAirSide.Extract));
                    productKey.Append(" l/s");
                }
            }

            this.ProductCode = productKey.ToString();
        }

        /// <summary>
        /// Round sizes, whose whole key parses as an integer, come first in numeric order.
        /// Rectangular "(WxL)" keys follow, ordered by W and then L, so "250", "160" and
        /// "(300x200)" sort as "160", "250", "(300x200)".
        /// </summary>
        private static Comparison<KeyValuePair<string, int>> SortConnectionSizes()
        {
            return (x, y) =>
            {
                int d_1 = 0, d_2 = 0;
                int w_1 = 0, l_1 = 0, w_2 = 0, l_2 = 0;
                string keyFirst = x.Key.ToUpper();
                string keySecond = y.Key.ToUpper();
                string wFirst = string.Empty, lFirst = string.Empty;
                string wSecond = string.Empty, lSecond = string.Empty;
                if (keyFirst.Contains("X"))
                {
                    // Starting at index 1 skips the opening bracket, and the later Substring drops
                    // the closing one, leaving "300" and "200" from "(300X200)".
                    wFirst = keyFirst.Substring(1, keyFirst.IndexOf("X", StringComparison.InvariantCulture) - 1);
                    lFirst = keyFirst.Substring(keyFirst.IndexOf("X", StringComparison.InvariantCulture) + 1);
                    lFirst = lFirst.Substring(0, lFirst.Length - 1);
                }
                if (keySecond.Contains("X"))
                {
                    wSecond = keySecond.Substring(1, keySecond.IndexOf("X", StringComparison.InvariantCulture) - 1);
                    lSecond = keySecond.Substring(keySecond.IndexOf("X", StringComparison.InvariantCulture) + 1);
                    lSecond = lSecond.Substring(0, lSecond.Length - 1);
                }

                int.TryParse(x.Key, out d_1);
                int.TryParse(y.Key, out d_2);
                int.TryParse(wFirst, out w_1);
                int.TryParse(lFirst, out l_1);
                int.TryParse(wSecond, out w_2);
                int.TryParse(lSecond, out l_2);
                
                if (d_1 != 0 && d_2 != 0)
                {
                    return d_1.CompareTo(d_2);
                }
                else if (d_1 != 0)
                {
                    return -1;
                }
                else if (d_2 != 0)
                {
                    return 1;
                }
                else if (w_1 != 0 && l_1 != 0 && w_2 != 0 && l_2 != 0)
                {
                    if (w_1 < w_2)
                    {
                        return -1;
                    }
                    else if (w_1 > w_2)
                    {
                        return 1;
                    }
                    else
                    {
                        return l_1.CompareTo(l_2);
                    }
                }
                // Reached when keys parse neither way, such as "250.5", which compares equal to
                // rectangular keys and sorts after round ones. Also reached by rectangular pairs
                // with a zero or unparsable part.
                return 0;
            };
        }

        /// <summary>
        /// Top, bottom, left and right count for every hood. The left horizontal and vertical
        /// panels count only for right-handed or T-shaped hoods, and the right ones only for
        /// left-handed or T-shaped hoods. A right-handed hood with top, left side and left
        /// horizontal panel gives 3.
        /// </summary>
        private int CountNumberOfCoveredSides(Hood hood)
        {
            int countNumberOfCoveredSides = 0;
            if (hood.hoodBuildInfo.Top.hasSide)
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.Bottom.hasSide)
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.LeftSide.hasSide)
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.RightSide.hasSide)
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.LeftHorizontalSide.hasSide &&
                (hood.IsRightHanded() || hood.IsTShaped()))
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.RightHorizontalSide.hasSide &&
                (hood.IsLeftHanded() || hood.IsTShaped()))
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.LeftVerticalSide.hasSide &&
                (hood.IsRightHanded() || hood.IsTShaped()))
            {
                countNumberOfCoveredSides++;
            }
            if (hood.hoodBuildInfo.RightVerticalSide.hasSide &&
                (hood.IsLeftHanded() || hood.IsTShaped()))
            {
                countNumberOfCoveredSides++;
            }
            return countNumberOfCoveredSides;
        }

        /// <summary>
        /// Maps each size key to its device count for one airside. A device with a "D" parameter
        /// adds the integer from "MDL" under its diameter text, or 1 when "MDL" is missing,
        /// unparsable or not positive. A rectangular device with "H" and "B" adds 1 under "(BxH)",
        /// and a device matching both rules is counted under both keys.
        /// </summary>
        private Dictionary<string, int> GetConnectionSizes(eAirSide airside)
        {
            Dictionary<string, int> sizes = new Dictionary<string, int>();

            List<DeviceInfo> allDevs = GetAllDevicesOfAirside(airside);

            foreach (DeviceInfo dev in allDevs)
            {
                Dictionary<string, string> devQpdParams = dev.GenerateQpdParamsDic();
                string posDiameter = "0.0";
                string rectHeight, rectWidth;
                int posCount = 1;
                if (devQpdParams.TryGetValue("D", out posDiameter))
                {
                    string devModel;
                    if (devQpdParams.TryGetValue("MDL", out devModel))
                    {
                        int.TryParse(devModel, out posCount);
                        if (posCount <= 0)
                        {
                            posCount = 1;
                        }
                    }

                    if (sizes.ContainsKey(posDiameter)) 
                    {
                        sizes[posDiameter] = sizes[posDiameter] + posCount;
                    }
                    else
                    {
                        sizes.Add(posDiameter, posCount);
                    }
                }
                if (dev.IsRectangleProduct() &&
                    devQpdParams.TryGetValue("H", out rectHeight) && devQpdParams.TryGetValue("B", out rectWidth))
                {
                    posDiameter = "(" + rectWidth + "x" + rectHeight + ")";
                    posCount = 1;

                    if (sizes.ContainsKey(posDiameter)) 
                    {
                        sizes[posDiameter] = sizes[posDiameter] + posCount;
                    }
                    else
                    {
                        sizes.Add(posDiameter, posCount);
                    }
                }
            }
            return sizes;
        }

        /// <summary>
        /// Sums UserGivenReqAirFlow in litres per second over the airside's devices. With no
        /// devices it returns 0, though GenerateProductKey only calls it when some exist.
        /// </summary>
        private decimal CalculateTotalAirflow(eAirSide airside)
        {
            decimal TotalAirFlow;

            List<DeviceInfo> allDevs = GetAllDevicesOfAirside(airside);
            TotalAirFlow = 0;

            allDevs.ForEach(dev =>
            {
                TotalAirFlow += dev.UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond);
            });
            return TotalAirFlow;
        }

        private int CountNumberOfAllDevices()
        {
            // Only Supply and Extract devices enter this total.
            return this.CountNumberOfDevicesOfAirside(eAirSide.Supply) + this.CountNumberOfDevicesOfAirside(eAirSide.Extract);
        }

        private int CountNumberOfDevicesOfAirside(eAirSide airside)
        {
            Func<QPDProduct, bool> countPredicate = p =>
                p.GetType() == typeof(DeviceInfo) &&
                ((DeviceInfo)p).Airside == airside;
            // Counts items of exactly type DeviceInfo on the given airside, matching what
            // GetAllDevicesOfAirside returns.
            return this.CountNumber(countPredicate);
        }

        private int countNumberOfLights()
        {
            Func<QPDProduct, bool> countPredicate = p =>
                p.GetType() == typeof(Light);
            return this.CountNumber(countPredicate);
        }

        private int CountNumberOfHoods()
        {
            Func<QPDProduct, bool> countPredicate = p =>
                p.GetType() == typeof(Hood);
            return this.CountNumber(countPredicate);
        }

        private int CountNumber(Func<QPDProduct, bool> findPredicate)
        {
            return this.products.Count(findPredicate);
        }

        private List<T> GetAllOf<T>(Predicate<QPDProduct> findPred)
        {
            // Callers pass predicates that match exactly the runtime type T, which keeps the Cast
            // from failing. Order follows the products list.
            return products.FindAll(findPred).Cast<T>().ToList();
        }
    }
}
