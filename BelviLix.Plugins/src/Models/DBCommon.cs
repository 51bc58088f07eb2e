using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Common base class for product and variants.
    /// </summary>
    public class DBCommon
    {
        /// <summary>
        /// Class name. (ductfitting, pipefitting, ductterminal, coil, damper, fan, filter, pump etc)
        /// </summary>
        [XmlElement("class")]
        public string Class { get; set; }

        /// <summary>
        /// Runtime-only data that is not written to XML.
        /// </summary>
        [XmlIgnore]
        public string NationalCode { get; set; } = string.Empty;

        /// <summary>
        /// Product code variables.
        /// </summary>
        [XmlIgnore]
        public List<string> ProductVariables { get; set; } = Enumerable.ToList(Enumerable.Repeat(string.Empty, 5));

        /// <summary>
        /// Not initialized; ProductCode and GetProductCodeAllIndex throw while this is null.
        /// </summary>
        [XmlArray("product_codes")]
        [XmlArrayItem(ElementName = "product_code")]
        public List<ProductCode> ProductCodes { get; set; }

        /// <summary>
        /// Manufacturer name for validation, name is used to match manufacturer specific settings. 
        /// Must match Manufacturer in variant.
        /// </summary>
        [XmlElement("manufacturer")]
        public string Manufacturer { get; set; }

        [XmlElement("man_article_number")]
        public string ManufArticleNumber { get; set; }

        [XmlElement("market_areas")]
        public string MarketAreas { get; set; }

        [XmlArray("web_links")]
        [XmlArrayItem(ElementName = "web_link")]
        public List<MarketAreaWebLink> WebLinks { get; set; }

        /// <summary>
        /// Container GUID (product type), 
        /// which product belongs to. 
        /// 
        /// NOTE: This will be set and overridden by plugin host!
        /// </summary>
        [XmlElement("id")]
        public string ID { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 30);

        /// <summary>
        /// Container GUID (product type), 
        /// which product belongs to. 
        /// 
        /// NOTE: This will be set and overridden by plugin host!
        /// </summary>
        [XmlElement("geometry_model_id")]
        public string GeometryModelID { get; set; }

        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        [XmlIgnore]
        public MemoryStream QpdMemoryStream { get; set; }

        [XmlIgnore]
        public bool? DatabaseExistent { get; set; }

        /// <summary>
        /// Not serialized; starts empty.
        /// </summary>
        [XmlIgnore]
        public List<int> Behavior { get; set; } = new List<int>();

        /// <summary>
        /// Same as variant.SourceDatabaseStream property but also stored here to use when importing products from variant in "many rows per QPD/product". 
        /// </summary>
        [XmlIgnore]
        public MemoryStream SourceDatabaseStream { get; set; } = null;

        [XmlIgnore]
        public bool IsLegacyModel { get; set; }

        [XmlIgnore]
        public byte[] QModel { get; set; } = null;

        /// <summary>
        /// Host character encoded geometry model. 
        /// </summary>
        [XmlElement("geometry_model")]
        public string GeometryModelBase64Encoded { get; set; }

        [XmlIgnore]
        public Symbol2D Symbol2D { get; set; } = new Symbol2D(Symbol2D.SymbolType2D);

        [XmlIgnore]
        public Symbol2D AdditionalSymbol2D { get; set; } = new Symbol2D(Symbol2D.SymbolType2DAdditional);

        [XmlArray("descriptions")]
        [XmlArrayItem(ElementName = "description")]
        public List<ProductDescription> Descriptions { get; set; }

        [XmlElement("installation_definition")]
        public string InstallationDefinition { get; set; }

        [XmlIgnore]
        public bool AllowSymbolSelection { get; set; } = true;

        [XmlIgnore]
        public string DeviceType { get; set; }

        [XmlIgnore]
        public bool AddAllVariants { get; set; } = false;

        [XmlIgnore]
        public bool RfaFamilyExists { get; set; } = false;

        /// <summary>
        /// Calculation mode 1 for better version installed, otherwise 0. 
        /// </summary>
        [XmlIgnore]
        public short SizingMode { get; set; }

        [XmlIgnore]
        public int SymbolSize { get; set; }

        [XmlElement("custom_data")]
        public List<string> CustomData { get; set; } = new List<string>();

        /// <summary>
        /// Get product code value for comparing product in filter string. 
        /// </summary>
        public string ProductCode => GetProductCodeAll();

        public string ErrorText { get; set; }

        public bool AddtoMcDataSet { get; set; }

        public string GetProductCodeAll()
        {
            int index = GetProductCodeAllIndex();
            // Returns the value for area "ALL", or empty when there is no such entry.
            return (index >= 0 && index < ProductCodes.Count) ? ProductCodes[index].Value : string.Empty;
        }

        public bool ShouldSerializeMarketAreas()
        {
            // A null value still passes this test, but XmlSerializer writes nothing for null
            // strings, so only the empty string is suppressed.
            return MarketAreas != string.Empty;
        }

        public bool ShouldSerializeManufacturer()
        {
            return Manufacturer != string.Empty;
        }

        public bool ShouldSerializeDescriptions()
        {
            // An empty descriptions element is not written.
            return Descriptions != null && Descriptions.Count != 0;
        }

        public int GetProductCodeAllIndex()
        {
            // A code with a null Area throws here.
            return ProductCodes.FindIndex(productCode => productCode.Area.Equals("ALL", StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
