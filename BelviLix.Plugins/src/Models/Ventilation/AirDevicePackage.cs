/*
 * Groups several air devices and an optional roof inlet into one package, serialized as
 * "roof_cowl". The first device is treated as the main one, and the exhaust and outdoor devices
 * are found by exact Class strings. The lookups therefore depend on Devices being set. Statistics
 * report the distinct device classes in the package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Ventilation
{
    [XmlRoot("roof_cowl")]
    [XmlInclude(typeof(RoofInlet))]
    [XmlInclude(typeof(AirDevice))]
    public class AirDevicePackage : IStatistics
    {
        [XmlArray("air_devices")]
        [XmlArrayItem(ElementName = "air_device")]
        public List<AirDevice> Devices { get; set; }

        [XmlElement("roof_inlet")] public RoofInlet Inlet { get; set; }

        [XmlElement("user_code")] public string UserCode { get; set; } = string.Empty;

        [XmlIgnore] public string InletUserCode { get; set; } = string.Empty;

        /// <summary>
        /// Gives the first device, or null for an empty list. MainDeviceClass and MainDeviceModelId
        /// dereference it, so they throw when Devices is empty.
        /// </summary>
        public AirDevice MainDevice => Devices.FirstOrDefault();

        public string MainDeviceClass => MainDevice.Class;

        public string MainDeviceModelId
        {
            get => MainDevice.GeometryModelID;
            set => MainDevice.GeometryModelID = value;
        }

        [XmlIgnore] public int HeightLevel { get; set; }

        [XmlIgnore] public string ExhaustSystemId { get; set; } = string.Empty;

        [XmlIgnore] public string OutdoorSystemId { get; set; } = string.Empty;

        [XmlIgnore] public double ExhaustAirflow { get; set; }

        [XmlIgnore] public double OutdoorAirflow { get; set; }

        public bool IncludesExhaustDevice =>
            Devices.Exists(device => device.Class == "dExhaustType");

        /// <summary>
        /// These lookups match Class exactly. With two exhaust devices only the first is returned,
        /// and the index is -1 when there is none; the outdoor lookups behave the same way.
        /// </summary>
        public AirDevice ExhaustDevice =>
            Devices.FirstOrDefault(airDevice => airDevice.Class == "dExhaustType");

        public int ExhaustDeviceIndex =>
            Devices.FindIndex(ad => ad.Class.Equals("dExhaustType"));

        public bool IncludesOutdoorDevice =>
            Devices.Exists(device => device.Class == "dOutdoorType");

        public AirDevice OutdoorDevice =>
            Devices.FirstOrDefault(airDevice => airDevice.Class == "dOutdoorType");

        public int OutdoorDeviceIndex =>
            Devices.FindIndex(ad => ad.Class.Equals("dOutdoorType"));

        public bool IncludesRoofInletPart =>
            Inlet != null;

        /// <summary>
        /// IncludesRoofInletPart needs only an inlet object, while this also needs its QPD stream.
        /// So an inlet can count as a part without counting as a roof inlet.
        /// </summary>
        public bool IncludesRoofInlet =>
            Inlet != null && Inlet.QpdMemoryStream != null;

        public bool CreateInfoText { get; set; }

        #region Statistics

        public string StatisticsProductClass()
        {
            // Joins the distinct classes with ";" in first-occurrence order. For example, exhaust,
            // outdoor, exhaust gives "dExhaustType;dOutdoorType", and no devices gives an empty
            // string.
            var productClasses = Devices.Select(airDevice => airDevice.Class).Distinct().ToList();
            return string.Join(";", productClasses);
        }

        public string StatisticsCustomClass()
        {
            return "roofHood";
        }

        #endregion
    }

    public class RoofInlet : AirDevice, IStatistics
    {
        [XmlElement("variant")]
        public AirDeviceVariant Variant
        {
            // Maps the single "variant" element onto the inherited list. The getter returns the
            // first variant and throws on an empty list; the setter appends, so each assignment
            // adds a variant instead of replacing one.
            get => Variants.First();
            set => Variants.Add(value);
        }

        [XmlArray("exhaust_connections")]
        [XmlArrayItem(typeof(NConnection), ElementName = "connection")]
        public List<NConnection> ExhaustConnections { get; set; }

        [XmlArray("outdoor_connections")]
        [XmlArrayItem(typeof(NConnection), ElementName = "connection")]
        public List<NConnection> OutdoorConnections { get; set; }

        public bool IsModelReadyToInsert()
        {
            // Runs a plain substring test for "PF=2" on the first variant's geometry parameter
            // string.
            return Variant.GeometryModelParams.Contains("PF=2");
        }

        #region Statistics

        public string StatisticsProductClass()
        {
            var productClasses = new List<string>();
            // Both connection lists must be non-null here. The result lists exhaust before outdoor
            // and is empty when neither list has entries.
            if (ExhaustConnections.Any())
                productClasses.Add("dExhaustType");
            if (OutdoorConnections.Any())
                productClasses.Add("dOutdoorType");

            return string.Join(";", productClasses);
        }

        public string StatisticsCustomClass()
        {
            return "roofDuct";
        }

        #endregion
    }

    public class NConnection
    {
        /// <summary>
        /// Geometry is kept at runtime only; just the size, type and system type reach the XML.
        /// </summary>
        [XmlIgnore] public Vector3D Direction { get; set; }

        [XmlIgnore] public Vector3D Normal { get; set; }

        [XmlIgnore] public Point3D Position { get; set; }

        [XmlElement("Width")] public int Width { get; set; }

        [XmlElement("Height")] public int Height { get; set; }

        [XmlElement("type")] public int ConnectionType { get; set; }

        public MagiDefines.EWA_SystemType SystemType { get; set; }
    }
}
