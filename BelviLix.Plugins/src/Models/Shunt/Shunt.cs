/*
 * Models a shunt unit for XML exchange with a calculation tool. The unit is made of primary and
 * secondary circuits, a control valve, a balancing valve and product info rows. Identity works by
 * comparing the geometry model ID and the parsed "key=value;…" model parameters, followed by
 * facility and user code. Further helpers classify the unit by manufacturer, product code, valve
 * type and text in CalcToolData. They also compute a temperature difference and a balancing valve
 * Kv. Members marked XmlIgnore hold run-time state, such as streams and the handle, and never
 * enter the XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Shunt
{
    [XmlRoot("shunt")]
    [XmlType("shunt")]
    public class Shunt : IEquatable<Shunt>, IDatabaseSource, IStatistics
    {      
        /// <summary>
        /// Gets a fresh 30-character ID for each new instance. The XML value replaces it when
        /// deserializing.
        /// </summary>
        [XmlElement("p_id")]
        public string ProductId { get; set; } = NewId();

        /// <summary>
        /// CalcStatus codes of the calculation tool: 0 updated, 1 error, 2 new unit (with a
        /// warning).
        /// </summary>
        public enum CalculationStatus
        {
            Updated = 0,
            Error = 1,
            New = 2
        }

        /// <summary>
        /// Returned by StatisticsProductClass.
        /// </summary>
        [XmlIgnore] public const string Class = "hShuntStationType";
        [XmlIgnore] public const double QvTolPrs = 5.0;
        [XmlIgnore] public const double DpTolPrs = 5.0;
        [XmlIgnore] public const double PremaPr2MinDrivingPressure = 0;
        [XmlIgnore] private string qmodelId;
        [XmlIgnore] private string userCode;
       
        /// <summary>
        /// Starts ProductInfo empty and sets four behaviors by default. GetBehavior writes them out
        /// as numbers.
        /// </summary>
        public Shunt()
        {
            ProductInfo = new List<ProductInfoItem>();
            Behavior = new List<Common.Behavior>
            {
                Common.Behavior.ShuntValveConfTypeDisabledInPP,
                Common.Behavior.ShuntValveKVValuesDisabledInPP,
                Common.Behavior.ShuntSizingFlowDisabledInPP,
                Common.Behavior.ShuntTempDiffDisabledinPP
            };
        }

        [XmlIgnore] public List<Common.Behavior> Behavior { get; set; }

        [XmlElement("plugin_ver")] public string PluginVersion { get; set; }
        [XmlElement("facility")] public string Facility { get; set; }
        [XmlElement("project_number")] public string ProjectNumber { get; set; }
        [XmlElement("p_code")] public string ProductCode { get; set; }

        [XmlElement("user_code")]
        public string UserCode
        {
            get => userCode;
            // Keeps the stored code at most 10 characters and never empty once set. Before any
            // set, the getter returns null.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // A null or empty value gets "S" plus the first 9 hex digits of a new GUID, 10
                    // characters in all.
                    userCode = "S" + Guid.NewGuid().ToString("N").Substring(0, 9);
                }
                else if (value.Length > 10)
                {
                    //Max 10 chars in USER_CODE.PRODUCT parameter.
                    userCode = value.Substring(0, 10);
                }
                else
                {
                    // Example: "ABCDEFGHIJKL" would have become "ABCDEFGHIJ", while "AB12" is kept
                    // as it is.
                    userCode = value;
                }
            }
        }

        [XmlElement("desc_GBR")] public string DescriptionGBR { get; set; }
        [XmlElement("desc_SWE")] public string DescriptionSWE { get; set; }
        [XmlElement("web_link")] public string ProductURL { get; set; }
        [XmlElement("market_area")] public string MarketArea { get; set; }
        [XmlElement("geometry_key")] public string GeometryKey { get; set; }
        /// <summary>
        /// Stores the ID upper-cased, so two IDs that differ only in case compare equal in
        /// ProductDataComparison. Assigning null throws.
        /// </summary>
        [XmlElement("qmodel_id")] public string GeometryModelID { get => qmodelId; set => qmodelId = value.ToUpper(); }
        [XmlElement("qmodel_params")] public string QModelParams { get; set; }

        [XmlElement("calc_status")] public short CalcStatus { get; set; }
        [XmlElement("calc_tool_data")] public string CalcToolData { get; set; }
        [XmlElement("prim_circuit")] public PrimaryCircuit PrimCircuit { get; set; }
        [XmlElement("sec_circuit")] public SecondaryCircuit SecCircuit { get; set; }
        [XmlElement("c_valve")] public ControlValve CValve { get; set; }
        [XmlElement("prim_b_valve")] public BalancingValve BValve { get; set; }

        [XmlArray("product_info")]
        [XmlArrayItem(ElementName = "row")]
        public List<ProductInfoItem> ProductInfo { get; set; }

        /// <summary>
        /// Is not part of the XML. IsNewShuntUnit treats a null or empty handle as a unit not yet
        /// placed.
        /// </summary>
        [XmlIgnore] public string Handle { get; set; }
        [XmlElement("manufacturer")] public string Manufacturer { get; set; }
        [XmlIgnore] public short SizingMode { get; set; }

        /// <summary>
        /// These run-time members never enter the XML.
        /// </summary>
        [XmlIgnore] public string QpdTempFileName { get; set; }
        [XmlIgnore] public MemoryStream QpdMemoryStream { get; set; }
        [XmlIgnore] public MemoryStream SourceDatabaseStream { get; set; }
        [XmlIgnore] public byte[] QModel { get; set; }
        [XmlIgnore] public string GeometryModelBase64Encoded { get; set; }
        
        /// <summary>
        /// Takes the first 30 of the 32 hex digits of a GUID in "N" format.
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 30);
        }
        
        public bool IsNewShuntUnit()
        {
            return string.IsNullOrEmpty(Handle);
        }
        
        /// <summary>
        /// Joins the behaviors' integer values with spaces. Example: values 3 and 7 give "3 7", and
        /// an empty list gives "".
        /// </summary>
        public string GetBehavior()
        {
            List<string> behaviorAsString = Behavior.Select(behavior => ((int)behavior).ToString()).ToList();
            return string.Join(" ", behaviorAsString.ToArray());
        }

        /// <summary>
        /// Parses QModelParams as ';'-separated key=value pairs and trims each key and value.
        /// Example: "a=1; b = 2" gives a → "1" and b → "2". A segment without exactly one '='
        /// throws FormatException. That includes an empty string, a trailing ';' and a value that
        /// contains '='. A key that repeats after trimming makes Add throw.
        /// </summary>
        public Dictionary<string, string> CreateQModelParamsDictionary()
        {
            string[] keyValuePairs = QModelParams.Split(';');
            var keyValuePairsDictionary = new Dictionary<string, string>();
            foreach (string keyValuePair in keyValuePairs)
            {
                string[] keyValue = keyValuePair.Split('=');
                if (!(keyValue.Length == 2))
                    throw new FormatException("QModelParams key value pair " + keyValuePair + " is malformed.");
                keyValuePairsDictionary.Add(keyValue[0].Trim(), keyValue[1].Trim());
            }
            return keyValuePairsDictionary;
        }

        
        /// <summary>
        /// A text that fails to parse counts as 0. Example: "70" and "40" give 30, but an
        /// unparsable supply and "40" give 40. Parsing follows the current culture.
        /// </summary>
        public double DeltaT()
        {
            //PrimCircuit - SupplyTemp
            //SecCircuit - ReturnTemp
            double.TryParse(PrimCircuit.TempSupply, out double supplyTemp);
            double.TryParse(SecCircuit.TempReturn, out double returnTemp);
            return Math.Abs(supplyTemp - returnTemp);
        }
        
        /// <summary>
        /// Needs both geometry IDs to match exactly, then the same parameter keys with equal
        /// values. Equal counts plus every key found in the other means the key sets are identical.
        /// Example: "a=1;b=2" matches " b=2; a=1 ". Malformed parameters throw FormatException from
        /// the parser.
        /// </summary>
        public bool ProductDataComparison(Shunt other)
        {
            if (!GeometryModelID.Equals(other.GeometryModelID))
                return false;

            Dictionary<string, string> dictionary1 = CreateQModelParamsDictionary();
            Dictionary<string, string> dictionary2 = other.CreateQModelParamsDictionary();

            if (!dictionary1.Count.Equals(dictionary2.Count))
                return false;

            foreach (string key in dictionary1.Keys)
            {
                try
                {
                    if (dictionary2.ContainsKey(key))
                    {
                        if (dictionary1.TryGetValue(key, out string value1) && dictionary2.TryGetValue(key, out string value2))
                        {
                            if (!value1.Equals(value2))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the model data first, then Facility and UserCode with string equality.
        /// </summary>
        public bool Equals(Shunt other)
        {
            return ProductDataComparison(other) && Facility == other?.Facility && UserCode == other?.UserCode;
        }

        /// <summary>
        /// Works only on customerShunt and does nothing unless its control valve Position is 0.
        /// Example: 0.5 l/s, driving pressure 30 kPa and a valve drop of 5 kPa give 36·0.5/√25 =
        /// 3.6. A corrected pressure of 0 gives infinity, and a negative one gives NaN.
        /// </summary>
        public void CalculateBValveKV(Shunt customerShunt)
        {
            if (customerShunt.CValve.Position != 0) return;
            double correctedDpd = customerShunt.PrimCircuit.DrivingPressure_kPa - customerShunt.CValve.PressureDropKpa;
            customerShunt.BValve.KV = (36 * customerShunt.PrimCircuit.Flow_ls) / Math.Sqrt(correctedDpd);
        }

        /// <summary>
        /// Values 0 and 3 are the ControlAndBalancing and ControlAndBalancingXml members of
        /// Valve.ValveType.
        /// </summary>
        public bool IsControlAndBalancingValveShunt()
        {
            return CValve.Type == 0 || CValve.Type == 3;
        }

        /// <summary>
        /// All three conditions must hold, and they are tested in order, stopping at the first
        /// false one.
        /// </summary>
        public bool IsTtmShuntWithPressureReq()
        {
            return Manufacturer == CustomerData.CustomerSpecificData.ManufacturerName &&
                   PrimCircuit.FlowFunction == 2 &&
                   IsControlAndBalancingValveShunt();
        }

        public bool IsPremaShuntWithoutMainPump()
        {
            // Returns false when the text lacks "main_pump" or the product is not a PR2
            // type. Only a PR2 shunt with "main_pump" continues to the IndexOf search.
            if (!CalcToolData.Contains("main_pump") || !IsPr2TypeShunt()) 
                return false;
            
            // Reads the one character after the first quote that follows the ':' after
            // "main_pump". Example: "main_pump": "0" returns true, and "main_pump": "1" returns
            // false.
            int indexOfMainPump = CalcToolData.IndexOf("main_pump", StringComparison.InvariantCulture);
            int indexOfDelimiter = CalcToolData.IndexOf(":", indexOfMainPump + "main_pump".Length, StringComparison.InvariantCulture);
            int indexOfNumberStart = CalcToolData.IndexOf("\"", indexOfDelimiter + 1, StringComparison.InvariantCulture);
            string numberStr = CalcToolData.Substring(indexOfNumberStart + 1, 1);
            return numberStr == "0";
        }
        
        /// <summary>
        /// Any source stream means the unit came from the catalogue, and no stream means the
        /// project database.
        /// </summary>
        public DatabaseSource GetDatabaseSource()
        {
            return SourceDatabaseStream == null ? DatabaseSource.ProjectDatabase : DatabaseSource.CatalogueDatabase;
        }
        
        public string StatisticsProductClass()
        {
            return Class;
        }

        public string StatisticsCustomClass()
        {
            return String.Empty;
        }

        /// <summary>
        /// Matches the manufacturer without regard to case. The product code test is case-sensitive
        /// and needs one of the three codes as a substring.
        /// </summary>
        private bool IsPr2TypeShunt()
        {
            return Manufacturer.ToLower() == "prema" && (ProductCode.Contains("PRU-2") || ProductCode.Contains("PRL-2") || ProductCode.Contains("PRH-2"));
        }
    }

    /// <summary>
    /// Is a list of shunts written under the XML root "shunts".
    /// </summary>
    [XmlRoot("shunts")]
    public class Shunts : List<Shunt>
    {
    }
}
