/*
 * Base device model that carries the drawing handle, placement and part data of a plugin device
 * across DataContract serialization. Default values come from InitializeProperties, which runs
 * both in the constructor and before deserialization, because the data contract serializer does
 * not run constructors. Members without DataMember, such as Position, therefore come back as their
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.CAD.Device
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BaseBelviLixDevice : PluginDevice
    {
        public BaseBelviLixDevice()
        {
            InitializeProperties();
        }

        [DataMember]
        public string Handle { get; set; }

        public Point3D Position { get; set; }

        public Vector3D Direction { get; set; }

        public Vector3D Normal { get; set; }

        [XmlIgnore]
        public string CustomPartGeometry_ACAD_BlockName { get; set; }

        public string MagiPartType { get; set; }

        [DataMember]
        public string RelatedAhusHandle { get; set; }

        /// <summary>
        /// Each class in the hierarchy hides this method with its own and appends its type to the
        /// base list, which KnownType finds by name.
        /// </summary>
        public new static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = PluginDevice.GetKnownTypes();
            knownTypes.Add(typeof(BaseBelviLixDevice));
            return knownTypes;
        }

        public bool SetHeightPosition(double newHeightPostion)
        {
            // Only Z changes; X and Y are kept, and the method always returns true.
            Position = new Point3D(Position.X, Position.Y, newHeightPostion);
            return true;
        }

        [OnDeserializing()]
        void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            Handle = string.Empty;
            Position = new Point3D(0, 0, 0);
            Direction = new Vector3D(1, 0, 0);
            Normal = new Vector3D(0, 0, 1);
            SystemID = string.Empty;
            CustomPartGeometry_ACAD_BlockName = string.Empty;
            MagiPartType = string.Empty;
        }
    }
}
