/*
 * Creates sewer connection stubs on a placed part, one per sewer port read from the part's model
 * data. Each port's offset is added to the parent position and converted through the UCS. Each
 * stub is created separately, with the fixed sewer system type and a round shape of the port's
 * diameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.CAD.Utils;

namespace BelviLix.Plugins.CAD.Drainage
{
    public class DrainageCADService
    {
        private readonly MagiComUtils magiCom;
        private const MagiDefines.EWA_SystemType SystemType = MagiDefines.EWA_SystemType.SEWER_TYPE;


        public DrainageCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        public List<string> CreateDrainageConnectors(string parentHandle, string systemId, MemoryStream modelStream, string modelParams, Point3D parentPosition)
        {
            var result = new List<string>();
            var drainageConnectorHandles = new List<string>();
            try
            {
                // Returns null for any missing argument. It returns an empty list when something
                // fails later, such as a model with no sewer ports or a systemId that
                // Convert.ToInt32 cannot parse.
                if (string.IsNullOrEmpty(parentHandle) || string.IsNullOrEmpty(systemId) || (modelStream == null) || string.IsNullOrEmpty(modelParams))
                    return null;

                result = new List<string>();
                var qmodelService = new QmodelService(modelStream, modelParams);
                var connectionPorts = qmodelService.GetConnectionPortsSewer();
                if (connectionPorts == null || !connectionPorts.Any())
                    throw new Exception("Model has No sewer connection ports");

                var connections = connectionPorts.Select(port => new BelviLixConnectionStub()
                {
                    Id = port.ID,
                    Position = ACADUtils.TransformByUCSNoInverse(new Point3D(parentPosition.X + port.Position.X, parentPosition.Y + port.Position.Y, parentPosition.Z + port.Position.Z)),
                    Direction = ACADUtils.TransformByUCS(port.Direction),
                    Normal = ACADUtils.TransformByUCS(port.Normal),
                    SysType = SystemType,
                    ShapeID = (int)MagiDefines.EWA_ShapeIDs.ShapeRound,
                    Diameter = port.Diameter
                }).ToList();

                foreach (var connection in connections)
                {
                    // Each call gets a one-element list, so the handles come back in port order,
                    // one per port.
                    var drainageConnectorHandle = magiCom.CreateConnectionStub("SewerDevice", parentHandle,
                        Convert.ToInt32(systemId), (int)SystemType, string.Empty, 0, 0, 0, 0, 0, null, null,
                        new List<IBelviLixConnectionStub> { connection });
                    drainageConnectorHandles.Add(drainageConnectorHandle);
                }

                result = drainageConnectorHandles;
            }
            catch
            {
                result = new List<string>();
            }

            return result;
        }
    }
}
