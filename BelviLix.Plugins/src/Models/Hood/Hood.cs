/*
 * Models a kitchen hood read from XML: a hood holds modules, and each module carries a parameter
 * string and optional grease separators. Setting QModelParameters on a module parses its width,
 * depth, height, extensions and connection counts, and the supply connection count decides whether
 * it has a supply device. Hood aggregates its modules into totals, statistics classes and
 * per-module user codes, so these derived values follow the current HoodModules list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Hood
{
    [XmlRoot("hood")]
    public class Hood : IStatistics
    {
        public const string ExtractClassName = "dExtractType";
        public const string SupplyClassName = "dSupplyType";

        private string userCode = string.Empty;

        /// <summary>
        /// Returns "dExtractType" alone, or "dExtractType;dSupplyType" when at least one module has
        /// a supply connection.
        /// </summary>
        public string StatisticsProductClass()
        {
            var allclasses = new List<string>() { ExtractClassName };
            if (HoodModules.Any(module => module.HasSupplyDevice))
            {
                allclasses.Add(SupplyClassName);
            }
            return string.Join(";", allclasses);
        }

        public string StatisticsCustomClass()
        {
            return "kitchenHood";
        }

        [XmlElement("product_code")]
        public string ProductCode { get; set; }

        [XmlArray("hood_modules")]
        [XmlArrayItem(typeof(HoodModule), ElementName = "hood_module")]
        public List<HoodModule> HoodModules { get; set; } = new List<HoodModule>();

        [XmlIgnore]
        public bool HasSupplies => HoodModules != null && HoodModules.Any(module => module.HasSupplyDevice);
        
        /// <summary>
        /// The setter writes codes only into the modules present at that moment, so modules added
        /// later get none. Values longer than eight characters are cut to eight before the 1-based
        /// suffix is added: "KITCHEN01" gives "KITCHEN0E1" for the first module. Supply codes such
        /// as "KITCHEN0S1" go only to modules that have a supply device.
        /// </summary>
        [XmlIgnore]
        public string UserCode
        {
            get => userCode;
            set
            {
                userCode = value;
                for (int i = 0; i < HoodModules.Count; i++)
                {
                    if (value.Length > 8)
                    {
                        HoodModules[i].UserCodeExtract = value.Substring(0, 8) + string.Format("E{0}", i + 1);
                        if (HoodModules[i].HasSupplyDevice)
                            HoodModules[i].UserCodeSupply = value.Substring(0, 8) + string.Format("S{0}", i + 1);
                    }
                    else
                    {
                        HoodModules[i].UserCodeExtract = value + string.Format("E{0}", i + 1);
                        if (HoodModules[i].HasSupplyDevice)
                            HoodModules[i].UserCodeSupply = value + string.Format("S{0}", i + 1);
                    }
                }
            }

        }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlIgnore]
        public int TopOffset { get; set; }

        [XmlIgnore]
        public int BottomOffset { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem SupplySystem { get; set; }
        
        [XmlIgnore]
        public BelviLixProjectSystem ExtractSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem DrainageSystem { get; set; }

        [XmlIgnore]
        public BelviLixProjectSystem WaterSystem { get; set; }

        /// <summary>
        /// Both totals sum the per-module airflows read from XML, and an empty module list gives 0.
        /// </summary>
        [XmlIgnore]
        public double SupplyTotalFlow => HoodModules.Sum(mod => mod.SupplyAirFlow);

        [XmlIgnore]
        public double ExtractTotalFlow => HoodModules.Sum(mod => mod.ExtractAirFlow);

        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        [XmlIgnore]
        public bool DatabaseExistent { get; set; }

        [XmlIgnore]
        public MemoryStream QpdMemoryStream { get; set; }

        /// <summary>
        /// Adds each module's left and right extensions to its width. The parameter parser stores
        /// missing or non-positive extensions as 0.
        /// </summary>
        [XmlIgnore]
        public int WidthWithExtensions => HoodModules.Sum(module => module.Width + module.LeftExtension + module.RightExtension);
        
        [XmlIgnore]
        public int WidthWithoutExtensions => HoodModules.Sum(module => module.Width);
        
        [XmlIgnore]
        public int Depth { get; set; }
        
        [XmlIgnore]
        public int Height { get; set; }
        
        [XmlIgnore]
        public MemoryStream ExtractModelStream { get; set; }

        [XmlIgnore]
        public MemoryStream SupplyModelStream { get; set; }
    }


    public class HoodModule
    {
        [XmlElement("product_code")]
        public string ProductCode { get; set; }
        
        /// <summary>
        /// Removes a sign followed by one to five digits and "l/s", so "HOOD-1200+300l/s" becomes
        /// "HOOD-1200".
        /// </summary>
        [XmlIgnore]
        public string ProductCodeAddin => Regex.Replace(this.ProductCode, @"([-+])\d{1,5}l/s", string.Empty);

        [XmlElement("product_id")]
        public string ProductId { get; set; }

        private string qmodelParameters;
        /// <summary>
        /// The order of assignments matters: SupplyConnections must be set before HasSupplyDevice
        /// is read, and SupplyConnSize is parsed only when that property reports at least one
        /// supply connection. Missing or unparsable keys give -1, except PL and PR, which become 0
        /// for any value below 1.
        /// </summary>
        [XmlElement("qmodel_params")]
        public string QModelParameters
        {
            get => qmodelParameters;
            set
            {
                qmodelParameters = value;
                var val = ParseValueFromQmodelParams("PL");
                LeftExtension = val >= 1 ? val : 0;
                val = ParseValueFromQmodelParams("PR");
                RightExtension = val >= 1 ? val : 0;
                Width = ParseValueFromQmodelParams("WDT");
                Depth = ParseValueFromQmodelParams("DPT");
                Height = ParseValueFromQmodelParams("HGT");
                ExtractConnections = ParseValueFromQmodelParams("ENR");
                ExtractConnSize = ParseValueFromQmodelParams("ESZ");
                SupplyConnections = ParseValueFromQmodelParams("SNR");
                if (!HasSupplyDevice) return;
                SupplyConnSize = ParseValueFromQmodelParams("SSZ");
            }
        }

        [XmlArray("separators")]
        [XmlArrayItem(typeof(HoodSeparator), ElementName = "separator")]
        public List<HoodSeparator> HoodSeparators { get; set; }

        [XmlElement("supply_air_flow")]
        public double SupplyAirFlow { get; set; }

        [XmlElement("exhaust_air_flow")]
        public double ExtractAirFlow { get; set; }

        [XmlIgnore]
        public int Width { get; private set; }

        [XmlIgnore]
        public int Depth { get; private set; }

        [XmlIgnore]
        public int Height { get; private set; }

        [XmlIgnore]
        public int ExtractConnSize { get; set; }

        [XmlIgnore]
        public int ExtractConnections { get; set; }

        [XmlIgnore]
        public int SupplyConnSize { get; set; }

        [XmlIgnore]
        public int SupplyConnections { get; set; }

        [XmlIgnore]
        public int LeftExtension { get; set; }

        [XmlIgnore]
        public int RightExtension { get; set; }

        [XmlIgnore]
        public short ExtractDeviceSizingMode { get; set; }

        [XmlIgnore]
        public short SupplyDeviceSizingMode { get; set; }

        [XmlIgnore]
        public bool HasSupplyDevice => SupplyConnections >= 1;

        [XmlIgnore]
        public int Position { get; set; }

        [XmlIgnore]
        public bool HasDrainageConnections { get; set; }
        
        [XmlIgnore]
        public bool HasWaterConnections { get; set; }

        [XmlIgnore]
        public string UserCodeSupply { get; set; } = string.Empty;

        [XmlIgnore]
        public string UserCodeExtract { get; set; } = string.Empty;

        /// <summary>
        /// Each new module gets a fresh 30-character hex ID taken from a GUID. The ID is not stored
        /// in the XML, so every deserialized module receives a new one.
        /// </summary>
        [XmlIgnore]
        public string ExtractDeviceId { get; set; } = System.Guid.NewGuid().ToString("N").Substring(0, 30);
        
        [XmlIgnore]
        public string SupplyDeviceId { get; set; } = System.Guid.NewGuid().ToString("N").Substring(0, 30);
        
        /// <summary>
        /// Appends "=" to the key and parses the integer up to the next ';' or the end of the
        /// string. For "WDT=1200;DPT=900", the value starts at index 4 and ends at the ';' at index
        /// 8, which yields 1200. The presence check is case-sensitive, while IndexOf ignores case.
        /// </summary>
        private int ParseValueFromQmodelParams(string param)
        {
            if (!param.EndsWith("=")) param += "=";
            if (!qmodelParameters.Contains(param)) return -1;

            var length = qmodelParameters.Length;
            var start = qmodelParameters.IndexOf(param, System.StringComparison.InvariantCultureIgnoreCase) + param.Length;
            var end = qmodelParameters.IndexOf(';', start);

            if (end == -1) end = length;

            return int.TryParse(qmodelParameters.Substring(start, end - start), out int res) ? res : -1;
        }
    }
    
    public class HoodSeparator
    {
        private string separatorType;

        [XmlElement("type")]
        public string SeparatorType
        {
            get => separatorType;

            // Only the listed separator codes are kept, and any other value stores an empty type
            // and resets Number to 0. During XML reading, a number element that comes after the
            // type sets Number again.
            set
            {
                if (value == "FT" || value == "FP" || value == "FK" || value == "FUV" || value == "FS" || value == "FMI")
                {
                    separatorType = value;
                }
                else
                {
                    separatorType = string.Empty;
                    Number = 0;
                }
            }
        }

        [XmlElement("number")]
        public int Number { get; set; }
    }
}
