/*
 * Models ventilation products for XML exchange. An AirDevice holds a list of size variants, and
 * one of them is meant to be marked selected with the string "1"; the helper methods find, read
 * and change that selected variant. Variant types carry flow, pressure-drop and sound data.
 * Climate-beam and fan-coil variants add heating and cooling data whose temperatures are read
 * through attached system objects. XmlInclude and XmlArrayItem attributes map each subclass to its
 * own element name, so the serializer writes and reads the right runtime type, and several
 * ShouldSerialize methods drop zero or null values from the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Each XmlInclude registers a derived type, so an AirDevice reference that holds a
    /// ClimateBeam, FanCoil or Fan can be serialized.
    /// </summary>
    [XmlRoot("air_device")]
    [XmlInclude(typeof(AirDevice))]
    [XmlInclude(typeof(ClimateBeam))]
    [XmlInclude(typeof(FanCoil))]
    [XmlInclude(typeof(Fan))]
    public class AirDevice : VentilationProduct, IDatabaseSource, IStatistics
    {
        /// <summary>
        /// The empty variant list lets lookups on a new instance return -1 or null instead of
        /// failing on a null list. VariantSizeIndex is not serialized, so it stays 0 after reading
        /// XML.
        /// </summary>
        public AirDevice()
        {
            Variants = new List<AirDeviceVariant>();
            VariantSizeIndex = 0;
            GeometryModelBase64Encoded = string.Empty;
        }

        /// <summary>
        /// The element written for each variant depends on its runtime type; for example, a
        /// ClimateBeamVariant becomes "cbeam_variant". On reading, the element name decides which
        /// type is created.
        /// </summary>
        [XmlArray("variants")]
        [XmlArrayItem(typeof(AirDeviceVariant), ElementName = "variant")]
        [XmlArrayItem(typeof(ClimateBeamVariant), ElementName = "cbeam_variant")]
        [XmlArrayItem(typeof(FanVariant), ElementName = "fan_variant")]
        [XmlArrayItem(typeof(FanCoilVariant), ElementName = "fan_coil_variant")]
        public List<AirDeviceVariant> Variants { get; set; }

        [XmlIgnore]
        public UInt32 VariantSizeIndex { get; set; }

        /// <summary>
        /// Returns the index of the size selected from the available sizes
        /// </summary>
        /// <returns>Index of the selected size</returns>
        public int GetSelectedVariantIndex()
        {
            // Only the exact string "1" counts as selected; anything else, including null, does
            // not. Returns the first selected position, or -1 when none is selected, and the
            // Variants[...] accessors below rely on this index.
            return Variants.FindIndex(variant => variant.Selected == "1");
        }

        public void SetSelectedVariantWithIndex(int index)
        {
            // Clearing first keeps at most one variant selected. If index is out of range, the
            // indexer throws after the clear, which leaves no variant selected.
            ClearSelectedVariantSelections();
            Variants[index].Selected = "1";
        }

        public bool SelectedVariantExists()
        {
            // True only when exactly one variant is selected. Zero, two or more selected all give
            // false, even though GetSelectedVariant still returns the first match when several are
            // flagged.
            return Variants.Count(variant => variant.Selected == "1") == 1;
        }

        public AirDeviceVariant GetSelectedVariant()
        {
            // Returns the first variant flagged "1", or null when none is.
            return Variants.Find(variant => variant.Selected == "1");
        }

        public void ClearSelectedVariantSelections()
        {
            // Writes "0" to every variant, replacing whatever flag value was there before.
            Variants.ForEach(variant => { variant.Selected = "0"; });
        }

        public AirDeviceVariant GetVariantById(string id)
        {
            // Uses an exact, case-sensitive match. If IDs repeat, the first match wins; if none
            // matches, the result is null.
            return Variants.Find(variant => variant.ID == id);
        }

        public string GetSelectedVariantUserCode()
        {
            // This and the accessors below need a selected variant. With none, the index is -1 and
            // the list indexer throws.
            return Variants[GetSelectedVariantIndex()].UserCode;
        }

        public int GetSelectedVariantProductCodeAllIndex()
        {
            // Finds the product code of the selected variant whose Area is exactly "ALL". The
            // result is -1 when there is none, and GetSelectedVariantProductCodeAll then throws on
            // the indexer.
            return Variants[GetSelectedVariantIndex()].ProductCodes.FindIndex(prodCode => prodCode.Area == "ALL");
        }

        public string GetSelectedVariantProductCodeAll()
        {
            return Variants[GetSelectedVariantIndex()].ProductCodes[GetSelectedVariantProductCodeAllIndex()].Value;
        }

        public string GetSelectedVariantId()
        {
            return Variants[GetSelectedVariantIndex()].ID;
        }

        public void SetSelectedVariantId(string id)
        {
            // Renames the selected variant in place, so a later GetVariantById must use the new
            // id.
            Variants[GetSelectedVariantIndex()].ID = id;
        }

        /// <summary>
        /// Builds a code of at most ten characters: the base cut to its first five characters, plus
        /// the first five characters of a new GUID string, which are hex digits. The default "AirD"
        /// gives nine characters. "Supply1" becomes "Suppl" followed by five hex digits.
        /// </summary>
        public string CreateRandomUserCode(string baseValue = "AirD")
        {
            if (baseValue.Length > 5)
                baseValue = baseValue.Substring(0, 5);

            return baseValue + Guid.NewGuid().ToString().Substring(0, 5);
        }

        public int GetCollarLengthFromQmodelParams()
        {
            try
            {
                short value;
                // Reads the short "CL" geometry model parameter of the selected variant and widens
                // it to int.
                GetSelectedVariant().GetGeometryModelParameterValue("CL", out value);
                return value;
            }
            catch (Exception)
            {
                // Any exception yields 0, including the null reference thrown when no variant is
                // selected. So 0 also covers the case where the value could not be read.
                return 0;
            }
        }

        public List<string> GetDatabaseVariantIdList()
        {
            // Gives one entry per variant in list order; duplicate and null IDs are kept.
            return Variants.Select(variant => variant.ID).ToList();
        }

        public bool ContainsAdditionalDevices()
        {
            // True if at least one variant has an additional device attached; an empty list gives
            // false.
            return Variants.Any(variant => variant.AdditionalVentilationDevice != null);
        }

        public DatabaseSource GetDatabaseSource()
        {
            // Has only two outcomes: JsonFile when the inherited source stream is set, otherwise
            // None.
            return SourceDatabaseStream != null ? DatabaseSource.JsonFile : DatabaseSource.None;
        }

        #region Statistics

        public string StatisticsProductClass()
        {
            // Statistics report the device's Class unchanged as its product class.
            return Class;
        }

        public string StatisticsCustomClass()
        {
            return string.Empty;
        }

        public bool IsAtd()
        {
            // Compares Class exactly and case-sensitively against four class names. Any other
            // class, including null, gives false.
            return Class == "dSupplyType" || Class == "dExtractType" || Class == "dExhaustType" ||
                   Class == "dOutdoorType";
        }

        public bool IsDuctComponent()
        {
            // Follows the same pattern as IsAtd for three other class names. The two sets do not
            // overlap, so no class satisfies both methods.
            return Class == "dSilencerType" || Class == "dFlowDamperType" ||
                   Class == "dFireDamperType";
        }

        #endregion
    }

    /// <summary>
    /// Holds a device's flow and pressure-drop range plus the short fields D1, D2 and Function. All
    /// members are value types, so the copy constructor gives a fully independent copy of all seven
    /// properties.
    /// </summary>
    public class AirDeviceDimData
    {
        public AirDeviceDimData()
        {
        }

        public AirDeviceDimData(AirDeviceDimData airDeviceDimData_)
        {
            Function = airDeviceDimData_.Function;
            D1 = airDeviceDimData_.D1;
            D2 = airDeviceDimData_.D2;
            FlowMin = airDeviceDimData_.FlowMin;
            FlowMax = airDeviceDimData_.FlowMax;
            DpMin = airDeviceDimData_.DpMin;
            DpMax = airDeviceDimData_.DpMax;
        }

        [XmlElement("flow_min_ls")] public float FlowMin { get; set; }

        [XmlElement("flow_max_ls")] public float FlowMax { get; set; }

        [XmlElement("dp_min_pa")] public float DpMin { get; set; }

        [XmlElement("dp_max_pa")] public float DpMax { get; set; }

        [XmlElement("D1")] public short D1 { get; set; }

        [XmlElement("D2")] public short D2 { get; set; }

        [XmlElement("function")] public short Function { get; set; }
    }

    /// <summary>
    /// Represents an extra device attached to a variant, with its own class, airflow, pressure-drop
    /// curve and sound data. It is serialized under "additional_device_data".
    /// </summary>
    public class AdditionalVentilationDevice
    {
        public AdditionalVentilationDevice()
        {
        }

        [XmlElement("class")] public string Class { get; set; }

        [XmlElement("airflow_ls")] public float AirFlow { get; set; }

        [XmlElement("air_device_dim_data")] public AirDeviceDimData AirDeviceDimData { get; set; }

        [XmlElement("dp_curve")] public DpCurve DpCurve { get; set; }

        [XmlArray("sound_generation")]
        [XmlArrayItem(ElementName = "point")]
        public List<QvDpLwPoint> SoundGeneration { get; set; }

        [XmlElement("attenuation")] public QvDpLwPoint Dlw { get; set; }
    }

    /// <summary>
    /// Holds one set of sound levels paired with an adjustment value. Each level is a byte, so it
    /// can only be a whole number from 0 to 255.
    /// </summary>
    public class ADlw
    {
        [XmlElement("a")] public float Adjustment { get; set; }

        [XmlElement("lw63")] public byte Lw63 { get; set; }

        [XmlElement("lw125")] public byte Lw125 { get; set; }

        [XmlElement("lw250")] public byte Lw250 { get; set; }

        [XmlElement("lw500")] public byte Lw500 { get; set; }

        [XmlElement("lw1000")] public byte Lw1000 { get; set; }

        [XmlElement("lw2000")] public byte Lw2000 { get; set; }

        [XmlElement("lw4000")] public byte Lw4000 { get; set; }

        [XmlElement("lw8000")] public byte Lw8000 { get; set; }
    }

    /// <summary>
    /// Holds a reference flow and pressure-drop point for a curve, paired with an adjustment value
    /// in the same way as ADlw.
    /// </summary>
    public class ADpCurve
    {
        [XmlElement("a")] public float Adjustment { get; set; }

        [XmlElement("flow_ref_ls")] public float FlowRef { get; set; }

        [XmlElement("dp_ref_pa")] public float DpRef { get; set; }
    }

    public class AirDeviceVariant : ProductVariant
    {
        public AirDeviceVariant()
        {
            // Included is XmlIgnore, so XML never sets it. Setting it here means variants created
            // by the serializer also start out included.
            Included = true;
        }

        [XmlElement("airflow_ls")] public float AirFlow { get; set; }

        [XmlElement("dp_pa")] public float PressureDrop { get; set; }

        [XmlElement("air_device_dim_data")] public AirDeviceDimData AirDeviceDimData { get; set; }

        [XmlElement("dp_curve")] public DpCurve DpCurve { get; set; }

        [XmlElement("air_dp_exp")] public float AirDpExponent { get; set; }

        [XmlArray("adp_curves")]
        [XmlArrayItem(ElementName = "adp_curve")]
        public List<ADpCurve> ADpCurves { get; set; }

        [XmlArray("qv_dp_points")]
        [XmlArrayItem(ElementName = "point")]
        public List<QvDpPoint> QvDpPoints { get; set; }

        [XmlArray("sound_generation")]
        [XmlArrayItem(ElementName = "point")]
        public List<QvDpLwPoint> SoundGeneration { get; set; }

        [XmlElement("attenuation")] public QvDpLwPoint Dlw { get; set; }

        [XmlArray("a_attenuations")]
        [XmlArrayItem(ElementName = "a_attenuation")]
        public List<ADlw> Adlw { get; set; }

        [XmlElement("elect_conn_data")] public ElectConnDimData ElectConnData { get; set; }

        [XmlElement("elect_comm_data")] public string DataConnectorDescription { get; set; }

        /// <summary>
        /// Derived and not serialized: true exactly when electrical connection data is present.
        /// </summary>
        [XmlIgnore] public bool ContainsElectricalConnection => ElectConnData != null;

        [XmlArray("connection_port_sizes")]
        [XmlArrayItem(ElementName = "port")]
        public List<ConnectionPortSize> ConnectionPortSizes { get; set; }

        [XmlIgnore] public bool? Included { get; set; }

        public string SystemId { get; set; }

        public string DrainageSystemId { get; set; }

        [XmlElement(ElementName = "additional_device_data", IsNullable = true)]
        public AdditionalVentilationDevice AdditionalVentilationDevice { get; set; }


        #region IsNullableTag

        /// <summary>
        /// XmlSerializer calls ShouldSerialize&lt;Property&gt; by naming convention, and a false
        /// result leaves the element out. So a null device writes no element at all rather than a
        /// nil-marked one.
        /// </summary>
        public bool ShouldSerializeAdditionalVentilationDevice()
        {
            return AdditionalVentilationDevice != null;
        }

        #endregion

        public bool ContainsAdditionalDevice()
        {
            return AdditionalVentilationDevice != null;
        }

        /// <summary>
        /// Leaves "air_dp_exp" out when the exponent is exactly 0. On reading, a missing element
        /// leaves the default 0, so the round trip does not change the value.
        /// </summary>
        public bool ShouldSerializeAirDpExponent()
        {
            return AirDpExponent != 0f;
        }

        [XmlElement("lock_dp")] public bool LockDp { get; set; }
    }

    /// <summary>
    /// Adds cooling and heating dimensioning data on top of the air-device data.
    /// </summary>
    [XmlRoot("climate_beam")]
    [XmlInclude(typeof(ClimateBeam))]
    [XmlInclude(typeof(AirDevice))]
    public class ClimateBeam : AirDevice, IHeatingCoolingDevice
    {
        [XmlElement("cn_dim_data")] public HeatingCoolingDimData CoolingDeviceDimData { get; set; }

        [XmlElement("hn_dim_data")] public HeatingCoolingDimData HeatingDeviceDimData { get; set; }
    }

    /// <summary>
    /// Adds water-side curves, exponents and powers. The four system references are not serialized;
    /// they only feed the temperature properties below.
    /// </summary>
    public class ClimateBeamVariant : AirDeviceVariant, IHeatingCoolingDeviceVariant
    {
        [XmlElement("cn_dim_data")] public HeatingCoolingDimData CoolingDeviceDimData { get; set; }

        [XmlElement("hn_dim_data")] public HeatingCoolingDimData HeatingDeviceDimData { get; set; }

        [XmlElement("cn_dp_curve")] public DpCurve CoolingCurve { get; set; }

        [XmlElement("hn_dp_curve")] public DpCurve HeatingCurve { get; set; }

        [XmlElement("hn_dp_exp")] public double HeatingExponent { get; set; }

        [XmlElement("cn_dp_exp")] public double CoolingExponent { get; set; }

        [XmlElement("c_power_w")] public double CoolingPower { get; set; }

        [XmlElement("h_power_w")] public double HeatingPower { get; set; }

        [XmlIgnore] public BelviLixProjectSystem CoolingSupplySystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem HeatingSupplySystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem CoolingReturnSystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem HeatingReturnSystem { get; set; }

        [XmlElement("c_supply_temp")]
        public double CoolingSysTempSupply
        {
            get
            {
                // Gives the cooling supply system's Temp1, or 0 when no cooling supply system is
                // attached.
                if (CoolingSupplySystem != null)
                    return CoolingSupplySystem.Temp1;

                return 0;
            }
        }

        [XmlElement("c_return_temp")]
        public double CoolingSysTempReturn
        {
            get
            {
                // Falls back in order: the return system's Temp1, then the supply system's Temp2,
                // then 0. For example, with no return system and a supply system where Temp1 = 14
                // and Temp2 = 17, the supply property gives 14 and this one gives 17. If Temp2
                // were unset, this would give 0.
                if (CoolingReturnSystem != null)
                    return CoolingReturnSystem.Temp1;

                if (CoolingSupplySystem == null)
                    return 0;

                if (CoolingSupplySystem.Temp2.HasValue)
                    return CoolingSupplySystem.Temp2.Value;

                return 0;
            }
        }

        [XmlElement("h_supply_temp")]
        public double HeatingSysTempSupply
        {
            get
            {
                if (HeatingSupplySystem != null)
                    return HeatingSupplySystem.Temp1;

                return 0;
            }
        }

        [XmlElement("h_return_temp")]
        public double HeatingSysTempReturn
        {
            get
            {
                // Uses the same fallback order as CoolingSysTempReturn, applied to the heating
                // systems.
                if (HeatingReturnSystem != null)
                    return HeatingReturnSystem.Temp1;

                if (HeatingSupplySystem == null)
                    return 0;

                if (HeatingSupplySystem.Temp2.HasValue)
                    return HeatingSupplySystem.Temp2.Value;

                return 0;
            }
        }

        #region IsNullableTag

        /// <summary>
        /// Exponents of exactly 0.0 are left out of the XML; reading a missing element gives 0.0
        /// again.
        /// </summary>
        public bool ShouldSerializeCoolingExponent()
        {
            return CoolingExponent != 0.0;
        }

        public bool ShouldSerializeHeatingExponent()
        {
            return HeatingExponent != 0.0;
        }

        #endregion

        /// <summary>
        /// Needs both dim data and strictly positive power, so a beam with data but 0 W has no
        /// cooling feature.
        /// </summary>
        public bool HasCoolingFeature()
        {
            return CoolingDeviceDimData != null && CoolingPower > 0;
        }

        public bool HasHeatingFeature()
        {
            return HeatingDeviceDimData != null && HeatingPower > 0;
        }

        /// <summary>
        /// Any strictly positive airflow counts as a fresh-air feature; 0 or a negative value does
        /// not.
        /// </summary>
        public bool HasFreshAirFeature()
        {
            return AirFlow > 0;
        }
    }

    /// <summary>
    /// Adds no members and differs from AirDevice only by type, which ProductsList maps to its own
    /// element name.
    /// </summary>
    [XmlRoot("flow_damper")]
    public class FlowDamper : AirDevice
    {
    }

    [XmlRoot("fire_damper")]
    public class FireDamper : AirDevice
    {
    }

    /// <summary>
    /// Reuses all climate-beam data and variant behaviour unchanged, under its own root element.
    /// </summary>
    [XmlRoot("fan_coil")]
    [XmlInclude(typeof(FanCoil))]
    [XmlInclude(typeof(ClimateBeam))]
    public class FanCoil : ClimateBeam
    {
    }

    public class FanCoilVariant : ClimateBeamVariant
    {
    }

    /// <summary>
    /// Stores one point of flow and pressure drop with eight band levels, lw63 to lw8000. Each
    /// level is a byte, so it is a whole number from 0 to 255.
    /// </summary>
    public class QvDpLwPoint
    {
        [XmlElement("flow_ls")] public float Flow { get; set; }

        [XmlElement("dp_pa")] public float Dp { get; set; }

        [XmlElement("lw63")] public byte Lw63 { get; set; }

        [XmlElement("lw125")] public byte Lw125 { get; set; }

        [XmlElement("lw250")] public byte Lw250 { get; set; }

        [XmlElement("lw500")] public byte Lw500 { get; set; }

        [XmlElement("lw1000")] public byte Lw1000 { get; set; }

        [XmlElement("lw2000")] public byte Lw2000 { get; set; }

        [XmlElement("lw4000")] public byte Lw4000 { get; set; }

        [XmlElement("lw8000")] public byte Lw8000 { get; set; }
    }

    /// <summary>
    /// Stores a pressure-drop point together with the fan speed and voltage it belongs to.
    /// </summary>
    public class SupplyPressureDataPoint
    {
        [XmlElement("flow_ls")] public float Flow { get; set; }

        [XmlElement("dp_pa")] public float PressureDrop { get; set; }

        [XmlElement("fan_speed")] public float FanSpeed { get; set; }

        [XmlElement("voltage_v")] public float Voltage { get; set; }
    }

    /// <summary>
    /// Holds the same band levels as QvDpLwPoint, plus the fan speed they belong to.
    /// </summary>
    public class SupplySoundGenerationDataPoint
    {
        [XmlElement("flow_ls")] public float Flow { get; set; }

        [XmlElement("dp_pa")] public float PressureDrop { get; set; }

        [XmlElement("lw63")] public byte Lw63 { get; set; }

        [XmlElement("lw125")] public byte Lw125 { get; set; }

        [XmlElement("lw250")] public byte Lw250 { get; set; }

        [XmlElement("lw500")] public byte Lw500 { get; set; }

        [XmlElement("lw1000")] public byte Lw1000 { get; set; }

        [XmlElement("lw2000")] public byte Lw2000 { get; set; }

        [XmlElement("lw4000")] public byte Lw4000 { get; set; }

        [XmlElement("lw8000")] public byte Lw8000 { get; set; }

        [XmlElement("fan_speed")] public float FanSpeed { get; set; }
    }

    /// <summary>
    /// Serializes a port's id, numeric shape code and its two sizes B and H. The three reserve
    /// fields are read and written but not used here.
    /// </summary>
    public class ConnectionPortSize
    {
        [XmlElement("id")] public short Id { get; set; }

        [XmlElement("shape")] public short Shape { get; set; }

        [XmlElement("b")] public float B { get; set; }

        [XmlElement("h")] public float H { get; set; }

        [XmlElement("reserve1")] public short Reserve1 { get; set; }

        [XmlElement("reserve2")] public int Reserve2 { get; set; }

        [XmlElement("reserve3")] public float Reserve3 { get; set; }
    }
}
