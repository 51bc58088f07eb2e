using System;
using System.Windows.Media.Media3D;
using static BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// One connection of a connection stub to be created: where it is, which way it points, its
    /// system type and its duct or pipe size.
    /// </summary>
    public interface IBelviLixConnectionStub
    {
        short Id { get; set; }
        Point3D Position { get; set; }
        Vector3D Direction { get; set; }
        Vector3D Normal { get; set; }
        EWA_SystemType SysType { get; set; }
        int ShapeID { get; set; }
        double Diameter { get; set; }
        double Width { get; set; }
        double Height { get; set; }
    }

    /// <summary>
    /// A connection of a product model (a port of its Q-model). Stubs sort by Id.
    /// </summary>
    public class BelviLixConnectionStub : IBelviLixConnectionStub, IComparable
    {
        public short Id { get; set; }
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }
        public EWA_SystemType SysType { get; set; } = EWA_SystemType.EWAT_UNKNOWN;
        public int ShapeID { get; set; }
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// The connection points up: its direction is mostly +Z.
        /// </summary>
        public bool IsUpwardDirection()
        {
            return Math.Round(Direction.Z) >= 1;
        }

        public int CompareTo(object obj)
        {
            return obj is BelviLixConnectionStub other ? Id.CompareTo(other.Id) : 1;
        }
    }
}
