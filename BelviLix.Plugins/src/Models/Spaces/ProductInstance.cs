using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// One placed product of a space: which family and variant it is, where it stands, and what
    /// is to be done with it.
    /// </summary>
    public class ProductInstance
    {
        /// <summary>
        /// Several spellings of the same operation share one value.
        /// </summary>
        public enum OperationType
        {
            Undefined,
            Insert,
            ADD = Insert,
            ADDED = Insert,
            Update,
            UPDATE = Update,
            Replace,
            UPDATE_2 = Replace,
            Delete,
            DELETE = Delete,
            Unchanged,
            SymbolUpdated
        }

        [XmlElement("id")] public string Id { get; set; }

        [XmlElement("family_id")] public string FamilyId { get; set; }

        [XmlElement("variant_id")] public string VariantId { get; set; }

        [XmlElement("user_code")] public string UserCode { get; set; }

        [XmlElement("system_id")] public string SystemId { get; set; }

        [XmlElement("space_name")] public string SpaceName { get; set; }

        [XmlElement("mark")] public string Mark { get; set; }

        [XmlElement("operation")] public OperationType Operation { get; set; }

        [XmlElement("position")] public Point3D Position { get; set; }

        [XmlElement("direction")] public Point3D Direction { get; set; }

        [XmlElement("normal")] public Point3D Normal { get; set; }

        [XmlArray("additional_params")]
        [XmlArrayItem(ElementName = "param")]
        public List<KeyValueItem> AdditionalProperties { get; set; }

        [XmlIgnore] public bool Deleted { get; set; }

        [XmlIgnore] public bool CanExecuteOperation { get; set; } = true;

        [XmlIgnore] public bool? Included { get; set; } = true;

        /// <summary>
        /// Same product in the same place: family, variant, user code, system and position.
        /// </summary>
        public virtual bool Compare(ProductInstance other)
        {
            return other != null && FamilyId == other.FamilyId && VariantId == other.VariantId &&
                   UserCode == other.UserCode && SystemId == other.SystemId && Position == other.Position;
        }
    }

    public class AirDeviceInstance : ProductInstance
    {
        [XmlElement("airflow_ls")] public double AirFlow { get; set; }

        [XmlElement("dp_pa")] public double PressureDrop { get; set; }

        [XmlElement("lock_dp")] public bool LockDp { get; set; }
    }

    /// <summary>
    /// Beam powers and the pipe systems they are connected to; the systems come from the drawing
    /// and are not stored.
    /// </summary>
    public class ClimateBeamInstance : AirDeviceInstance
    {
        [XmlElement("c_power_w")] public double CoolingPower { get; set; }

        [XmlElement("h_power_w")] public double HeatingPower { get; set; }

        [XmlIgnore] public BelviLixProjectSystem CoolingSystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem CoolinRetSystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem HeatingSystem { get; set; }

        [XmlIgnore] public BelviLixProjectSystem HeatingRetSystem { get; set; }
    }
}
