using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// One connection of a part in the drawing, as the MEP CAD server reports it.
    /// </summary>
    public class PartConnectionData
    {
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }
        public int ShapeId { get; set; }
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
