using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using Qdraw;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// One product's Q-model (geometry model) with its parameter values, e.g. "W=300;H=200": its
    /// connection ports, height range, PNG picture and DXF lines. Coordinates are in mm in the
    /// product's own frame.
    /// </summary>
    public class QmodelService
    {
        private readonly C3dGeometry geometry = new C3dGeometry();

        public QmodelService(MemoryStream qmodel, string geometryModelParams)
        {
            geometry.setQModel(qmodel);
            geometry.setQmodelParameterSetValues(geometryModelParams);
        }

        /// <summary>
        /// All ports of the model; empty when no model could be read.
        /// </summary>
        public List<QmodelConnectionPort> GetConnectionPorts()
        {
            return GetPorts(null);
        }

        public List<QmodelConnectionPort> GetVentilationConnectionPorts()
        {
            return GetPorts("DUCT");
        }

        public List<QmodelConnectionPort> GetConnectionPortsSewer()
        {
            return GetPorts("SEWER");
        }

        public List<QmodelConnectionPort> GetConnectionPortsWater()
        {
            return GetPorts("WATER");
        }

        /// <summary>
        /// Lowest and highest Z of the model, relative to its insertion point.
        /// </summary>
        public bool GetPartMinAndMaxLevel(ref double minLevel, ref double maxLevel)
        {
            double xMin = 0, yMin = 0, zMin = 0, xMax = 0, yMax = 0, zMax = 0;
            if (!geometry.getBoundingBox(ref xMin, ref yMin, ref zMin, ref xMax, ref yMax, ref zMax))
                return false;

            minLevel = zMin;
            maxLevel = zMax;
            return true;
        }

        /// <summary>
        /// Draws the model seen from the horizontal angle and elevation (degrees), scaled by zoom.
        /// </summary>
        public bool DrawPng(ref MemoryStream stream, int width, int height, int horizontalAngle, int elevationAngle, float zoom)
        {
            geometry.setViewAngle(horizontalAngle, elevationAngle);
            geometry.setZoomFactor(zoom);
            return geometry.drawPng(ref stream, (short)width, (short)height);
        }

        public bool ConvertQmodelToDxf(string dxfFilePath)
        {
            return geometry.writeDxf(dxfFilePath);
        }

        private List<QmodelConnectionPort> GetPorts(string kind)
        {
            CConnectionPort[] ports = null;
            if (!geometry.getConnectionPorts(ref ports))
                return new List<QmodelConnectionPort>();

            return ports.Where(p => kind == null || p.kind == kind).Select(p => new QmodelConnectionPort
            {
                ID = p.id,
                Position = new Point3D(p.px, p.py, p.pz),
                Direction = new Vector3D(p.dx, p.dy, p.dz),
                Normal = new Vector3D(p.nx, p.ny, p.nz),
                Diameter = p.dim1
            }).ToList();
        }
    }

    /// <summary>
    /// A connection of a Q-model: ID, position, outward direction, normal and, for a round
    /// connection, its diameter.
    /// </summary>
    public class QmodelConnectionPort
    {
        public short ID { get; set; }

        public Point3D Position { get; set; }

        public Vector3D Direction { get; set; }

        public Vector3D Normal { get; set; }

        public double Diameter { get; set; }
    }
}
