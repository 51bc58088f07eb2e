using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.CAD.Utils;

namespace BelviLix.Plugins.CAD.Water
{
    /// <summary>
    /// Cold water connectors of a product, one per water port of its Q-model, made as
    /// DrainageCADService makes the sewer connectors.
    /// </summary>
    public class WaterCADService
    {
        private readonly MagiComUtils magiCom;
        private const MagiDefines.EWA_SystemType SystemType = MagiDefines.EWA_SystemType.EST_WCOLD;

        public WaterCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        /// <summary>
        /// Returns null when any input is missing, an empty list on any failure, otherwise one
        /// handle per water port of the model.
        /// </summary>
        public List<string> CreateColdWaterConnectors(string parentHandle, string systemId, MemoryStream modelStream, string modelParams, Point3D parentPosition)
        {
            try
            {
                if (string.IsNullOrEmpty(parentHandle) || string.IsNullOrEmpty(systemId) || (modelStream == null) || string.IsNullOrEmpty(modelParams))
                    return null;

                var connectionPorts = new QmodelService(modelStream, modelParams).GetConnectionPortsWater();
                if (connectionPorts == null || !connectionPorts.Any())
                    throw new Exception("Model has No water connection ports");

                // Port positions are offsets from the parent position, as for the sewer ports.
                return connectionPorts.Select(port => magiCom.CreateConnectionStub("WaterDevice", parentHandle,
                    Convert.ToInt32(systemId), (int)SystemType, string.Empty, 0, 0, 0, 0, 0, null, null,
                    new List<IBelviLixConnectionStub>
                    {
                        new BelviLixConnectionStub()
                        {
                            Id = port.ID,
                            Position = ACADUtils.TransformByUCSNoInverse(new Point3D(parentPosition.X + port.Position.X, parentPosition.Y + port.Position.Y, parentPosition.Z + port.Position.Z)),
                            Direction = ACADUtils.TransformByUCS(port.Direction),
                            Normal = ACADUtils.TransformByUCS(port.Normal),
                            SysType = SystemType,
                            ShapeID = (int)MagiDefines.EWA_ShapeIDs.ShapeRound,
                            Diameter = port.Diameter
                        }
                    })).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
