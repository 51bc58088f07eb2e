/*
 * Describes a hood project for XML: a project root holds hood definitions and the product
 * catalogue they use. Each hood holds height levels, properties and placed product instances.
 * Element names map to concrete subclasses, so airdev_instance, otherdev_instance and instance
 * become the matching instance types, and air_device, other_device and product do the same for
 * products. HoodData also reports, for statistics, which ventilation classes its products contain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.HoodProject
{
    [XmlRoot(ElementName = "hood_data")]
    public class HoodData : IStatistics
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlIgnore]
        public int HoodHeight { get; set; }

        [XmlIgnore]
        public int DefaultHeight { get; set; }

        [XmlIgnore]
        public int DefaultConnectionHeight { get; set; }

        /// <summary>
        /// These level fields are serialized directly under hood_data, separately from the
        /// same-named fields inside HeightLevels, and neither set is copied into the other here.
        /// </summary>
        [XmlElement("top_level")]
        public int TopLevel { get; set; }

        [XmlElement("connection_level")]
        public int ConnectionLevel { get; set; }

        [XmlElement("bottom_level")]
        public int BottomLevel { get; set; }

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; } = string.Empty;

        [XmlElement("height_levels")]
        public HeightLevels HeightLevels { get; set; } = new HeightLevels();

        [XmlArray("properties")]
        [XmlArrayItem(typeof(Property), ElementName = "property")]
        public List<Property> Properties { get; set; } = new List<Property>();

        [XmlIgnore]
        public bool InsertHood { get; set; } = true;

        /// <summary>
        /// On reading, the element name chooses the instance type; on writing, the runtime type
        /// chooses the element name.
        /// </summary>
        [XmlArray("hood_objects")]
        [XmlArrayItem(typeof(HoodAirDeviceInstance), ElementName = "airdev_instance")]
        [XmlArrayItem(typeof(HoodOtherDeviceInstance), ElementName = "otherdev_instance")]
        [XmlArrayItem(typeof(HoodProductInstance), ElementName = "instance")]
        public List<HoodProductInstance> ProductInstances { get; set; } = new List<HoodProductInstance>();

        /// <summary>
        /// This property has no XML mapping attribute, so XmlSerializer writes it under its
        /// property name.
        /// </summary>
        public List<HoodProduct> HoodProducts { get; set; } = new List<HoodProduct>();

        [XmlIgnore]
        public BelviLixProjectSystem SelectedSupplySystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem SelectedExtractSystem { get; set; }

        [XmlIgnore]
        public bool SupplySystemsEnabled { get; set; }
        
        [XmlIgnore]
        public bool ExtractSystemsEnabled { get; set; }

        /// <summary>
        /// Only products whose exact type is not HoodOtherDevice count, so a HoodOtherDevice with
        /// Class "dSupplyType" is ignored. The result is "dExtractType;dSupplyType" when both
        /// classes occur, the single class when only one does, and an empty string when neither
        /// does.
        /// </summary>
        public string StatisticsProductClass()
        {
            var supply = HoodProducts.Any(h => h.GetType() != typeof(HoodOtherDevice) && h.Class == "dSupplyType");
            var extract = HoodProducts.Any(h => h.GetType() != typeof(HoodOtherDevice) && h.Class == "dExtractType");
            if (supply)
            {
                if (extract) return "dExtractType;dSupplyType";
                return "dSupplyType";
            }
            if (extract) return "dExtractType";
            return string.Empty;
        }

        public string StatisticsCustomClass()
        {
            return "kitchenHood";
        }
    }

    public class HeightLevels
    {
        [XmlElement("top_level")]
        public int TopLevel { get; set; }

        [XmlElement("connection_level")]
        public int ConnectionLevel { get; set; }

        /// <summary>
        /// BottomLevel starts at 2500 for a new instance, and a bottom_level element in the XML
        /// replaces it.
        /// </summary>
        [XmlElement("bottom_level")]
        public int BottomLevel { get; set; } = 2500;
    }

    [XmlRoot(ElementName = "project")]
    public class HoodProject
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; } = string.Empty;
        
        [XmlIgnore]
        public string HoodProjectTempPath { get; set; } = string.Empty;
        
        [XmlArray("hoods")]
        [XmlArrayItem(typeof(HoodData), ElementName = "hood_data")]
        public List<HoodData> Hoods { get; set; } = new List<HoodData>();

        [XmlArray("hood_products")]
        [XmlArrayItem(typeof(HoodAirDevice), ElementName = "air_device")]
        [XmlArrayItem(typeof(HoodOtherDevice), ElementName = "other_device")]
        [XmlArrayItem(typeof(HoodProduct), ElementName = "product")]
        public List<HoodProduct> HoodProducts { get; set; } = new List<HoodProduct>();
    }

    /// <summary>
    /// Extends the shared ProductInstance with the family and variant product codes of the placed
    /// product.
    /// </summary>
    public class HoodProductInstance : Models.Spaces.ProductInstance
    {
        [XmlElement("family_product_code")]
        public string FamilyProductCode { get; set; }

        [XmlElement("variant_product_code")]
        public string VariantProductCode { get; set; }
    }

    public class HoodAirDeviceInstance : HoodProductInstance
    {
        [XmlElement("airflow_ls")]
        public double AirFlow { get; set; }

        [XmlElement("dp_pa")]
        public double PressureDrop { get; set; }
    }

    public class HoodOtherDeviceInstance : HoodProductInstance
    {
    }

    public class HoodAirDevice : HoodProduct
    {
    }

    public class HoodOtherDevice : HoodProduct
    {
    }

    public class HoodProduct : Models.Ventilation.VentilationProduct
    {
        [XmlElement("product_type")]
        public string ProductType { get; set; }

        [XmlArray("variants")]
        [XmlArrayItem(typeof(Ventilation.AirDeviceVariant), ElementName = "variant")]
        public List<Ventilation.AirDeviceVariant> Variants { get; set; }

        /// <summary>
        /// Each new product is given a code from CreateUserCode(5), and a userID element in the XML
        /// overwrites it during reading.
        /// </summary>
        [XmlElement("userID")]
        public string UserCode { get; set; } = CustomerData.CustomerSpecificData.CreateUserCode(5);
    }

    /// <summary>
    /// Every field of a property is stored as an XML attribute, and Value is kept as text, with
    /// Unit naming its unit.
    /// </summary>
    public class Property
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("unit")]
        public string Unit { get; set; }

        [XmlAttribute("visibility")]
        public bool Visibility { get; set; }
    }
}
