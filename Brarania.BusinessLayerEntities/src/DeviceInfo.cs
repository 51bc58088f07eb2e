using System;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.Geometry;
using Welvidor.IRTParams;

namespace Brarania.BusinessLayerEntities
{
    /// <summary>
    /// A supply or extract air device of a hood, with the airflow the user asked for and its
    /// connections.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceInfo : QPDProduct
    {
        [DataMember] public eAirSide Airside { get; set; }
        [DataMember] public bool IsLockedDp { get; set; }
        [DataMember] public AirFlow UserGivenReqAirFlow { get; set; } = new AirFlow();
        [DataMember] public AirFlow SpecificAirFlow { get; set; }
        [DataMember] public Length ConnectionSize { get; set; } = new Length();
        [DataMember] public int NumberOfConnections { get; set; }
        public bool IsAdditionalText { get; set; }

        /// <summary>
        /// The parameters of the chosen size, with the number of connections in "MDL" when one is
        /// given; the product key counts round connections from it.
        /// </summary>
        public override string GenerateQPDParams()
        {
            if (NumberOfConnections > 0)
                QpdParams = OverwriteQPDParam("MDL", NumberOfConnections.ToString());
            return QpdParams;
        }

        public string GetInfoText()
        {
            return ProductCode + "\r\n" + decimal.Round(UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond), 1) + " l/s";
        }

        /// <summary>
        /// The text stands 200 units ahead of and 200 to the left of the device, turned with the
        /// device's direction about the Z axis through its position.
        /// </summary>
        public Point3D GetInfoTextLocation()
        {
            Point3d from = new Point3d(Position.X, Position.Y, Position.Z);
            Matrix3d rotation = Matrix3d.Rotation(Math.Atan2(Direction.Y, Direction.X), Vector3d.ZAxis, from);
            Point3d to = from.Add(new Vector3d(200, 200, 0)).TransformBy(rotation);
            return new Point3D(to.X, to.Y, to.Z);
        }
    }
}
