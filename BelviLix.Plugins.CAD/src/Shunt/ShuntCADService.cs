using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.CAD.Shunt
{
    /// <summary>
    /// Shunt units in the BelviLix project and drawing. A unit is a part of type EWAPART_SHUNT on
    /// the primary supply system, with its Q-model as geometry, and a package of connection stubs
    /// on its other ports, in the Q-model's port order: primary return, secondary supply,
    /// secondary return. The shunt itself is kept as XML in the part's Xrecord "shuntAsXML",
    /// which ShuntCADApplication.ShuntSelection reads back.
    /// </summary>
    public class ShuntCADService : ShuntService
    {
        private const string ShuntPartType = "EWAPART_SHUNT";
        private const string ShuntXrecord = "shuntAsXML";

        private readonly MagiComUtils magiCom;

        public ShuntCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        /// <summary>
        /// Creates the unit at the UCS origin and lets the user place it; a cancelled placement
        /// erases it again.
        /// </summary>
        public override bool InsertShunt(Models.Shunt.Shunt shunt)
        {
            try
            {
                Point3D basePoint = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, 0));
                AcadHandlesList handles = CreateShunt(shunt, basePoint, ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)), ACADUtils.TransformByUCS(new Vector3D(0, 0, 1)));
                if (JigglerUtils.Jigg(handles, basePoint) == JigglerUtils.JigglingResult.JigglingResultOk)
                    return true;
                magiCom.ErasePart(handles);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot insert shunt to BelviLix project." + Environment.NewLine + ex.Message, "Shunt insert operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// The geometry is unchanged: the product, user code and stored data of the unit are
        /// updated in place.
        /// </summary>
        public override bool UpdateShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt)
        {
            AddProductToProject(updatedShunt);
            updatedShunt.Handle = belviLixShunt.Handle;
            magiCom.SetPartAttribute(updatedShunt.Handle, "/Part/Usercode", updatedShunt.UserCode);
            XDataUtils.SetXrecord(updatedShunt.Handle, CustomerSpecificData.XRecordApplicationName, ShuntXrecord, XmlSerializeUtils.SerializeObject(updatedShunt));
            return true;
        }

        /// <summary>
        /// The geometry changed: the old unit and its stubs are erased and the new one is created
        /// where the old one stood.
        /// </summary>
        public override bool ReplaceShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt)
        {
            string handle = belviLixShunt.Handle;
            Point3D position = magiCom.GetPartAttribute<Point3D>(handle, "/Part/Position/WCS");
            Vector3D direction = magiCom.GetPartAttribute(handle, "/Part/Direction/WCS", new Vector3D(1, 0, 0));
            Vector3D normal = magiCom.GetPartAttribute(handle, "/Part/Normal/WCS", new Vector3D(0, 0, 1));
            AcadHandlesList oldParts = magiCom.GetPackagePartList(handle);
            oldParts.Add(handle);
            magiCom.ErasePart(oldParts);
            CreateShunt(updatedShunt, position, direction, normal);
            return true;
        }

        /// <summary>
        /// Takes the circuits' temperatures from their systems and the secondary flow and pressure
        /// drop from the drawing (its secondary supply stub), then works out the primary flow.
        /// </summary>
        public override void UpdateShuntData(ref Models.Shunt.Shunt shunt, List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            List<BelviLixProjectSystem> systems = AllSystems(systems1, systems2);
            shunt.PrimCircuit.TempSupply = SystemTemperature(systems, shunt.PrimCircuit.SystemId1, false) ?? shunt.PrimCircuit.TempSupply;
            shunt.PrimCircuit.TempReturn = ReturnTemperature(systems, shunt.PrimCircuit.SystemId1, shunt.PrimCircuit.SystemId2) ?? shunt.PrimCircuit.TempReturn;
            shunt.SecCircuit.TempSupply = SystemTemperature(systems, shunt.SecCircuit.SystemId1, false) ?? shunt.SecCircuit.TempSupply;
            shunt.SecCircuit.TempReturn = ReturnTemperature(systems, shunt.SecCircuit.SystemId1, shunt.SecCircuit.SystemId2) ?? shunt.SecCircuit.TempReturn;

            List<string> stubs = string.IsNullOrEmpty(shunt.Handle) ? new List<string>() : magiCom.GetPackagePartList(shunt.Handle).GetHandlesList();
            if (stubs.Count > 1)
            {
                shunt.SecCircuit.Flow_ls = magiCom.GetPartAttribute(stubs[1], "/Part/qv_SizingFlow/ls", shunt.SecCircuit.Flow_ls);
                shunt.SecCircuit.PressureDrop_pa = magiCom.GetPartAttribute(stubs[1], "/Part/ptot_SizingFlow/pa", shunt.SecCircuit.PressureDrop_pa);
            }
            shunt.PrimCircuit.CalculateFlow(shunt.SecCircuit);
        }

        /// <summary>
        /// The primary network's pressure becomes the driving pressure the unit is sized for; no
        /// pressure leaves it as it was.
        /// </summary>
        public override void UpdateShuntPressureReq(ref Models.Shunt.Shunt shunt, double? primaryPressure)
        {
            if (primaryPressure.HasValue)
                shunt.PrimCircuit.DrivingPressure_Pa = primaryPressure.Value;
        }

        /// <summary>
        /// The primary circuit of the systems the user chose: the supply system first, then the
        /// return system where it is another one.
        /// </summary>
        public override PrimaryCircuit ReadPrimaryCircuitDataFromSystem(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2, List<string> systemIds)
        {
            List<BelviLixProjectSystem> systems = AllSystems(systems1, systems2);
            string supplyId = systemIds.FirstOrDefault(), returnId = systemIds.Skip(1).FirstOrDefault();
            return new PrimaryCircuit
            {
                SystemId1 = supplyId,
                SystemId2 = returnId,
                TempSupply = SystemTemperature(systems, supplyId, false),
                TempReturn = ReturnTemperature(systems, supplyId, returnId)
            };
        }

        /// <summary>
        /// The secondary circuit of the picked secondary supply and return pipes: their systems'
        /// temperatures, the flow and pressure drop of the supply pipe (/Part/qv_SizingFlow/ls,
        /// /Part/ptot_SizingFlow/pa). Null when the user cancels or the circuit is not balanced.
        /// </summary>
        public override SecondaryCircuit ReadSecCircuitPipeData(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            List<BelviLixProjectSystem> systems = AllSystems(systems1, systems2);
            string supplyPipe = PipeSelection("Select the supply pipe of the secondary circuit", systems);
            string returnPipe = supplyPipe == null ? null : PipeSelection("Select the return pipe of the secondary circuit", systems);
            if (returnPipe == null)
                return null;
            // A return pipe of the supply pipe's own system leaves the circuit one system.
            string supplyId = magiCom.GetPartAttribute<string>(supplyPipe, "/Part/System/ID"), returnId = magiCom.GetPartAttribute<string>(returnPipe, "/Part/System/ID");
            if (returnId == supplyId)
                returnId = null;
            var circuit = new SecondaryCircuit
            {
                SystemId1 = supplyId,
                SystemId2 = returnId,
                TempSupply = SystemTemperature(systems, supplyId, false),
                TempReturn = ReturnTemperature(systems, supplyId, returnId),
                Flow_ls = magiCom.GetPartAttribute(supplyPipe, "/Part/qv_SizingFlow/ls", 0d),
                PressureDrop_pa = magiCom.GetPartAttribute(supplyPipe, "/Part/ptot_SizingFlow/pa", 0d)
            };
            try
            {
                CheckSecCircuitBalancing(circuit.PressureDrop_pa, circuit.Flow_ls);
            }
            catch (Exception ex)
            {
                ShowInsertError(ex.Message);
                return null;
            }
            return circuit;
        }

        /// <summary>
        /// The pressure the primary network offers: the total pressure (/Part/ptot_SizingFlow/pa)
        /// of the picked outermost supply pipe less that of the return pipe. Null when the user
        /// cancels.
        /// </summary>
        public override double? ReadPrimCircuitPipeData(List<BelviLixProjectSystem> systems)
        {
            string supplyPipe = PipeSelection("Select the outermost supply pipe of the primary system", systems);
            string returnPipe = supplyPipe == null ? null : PipeSelection("Select the outermost return pipe of the primary system", systems);
            if (returnPipe == null)
                return null;
            return magiCom.GetPartAttribute(supplyPipe, "/Part/ptot_SizingFlow/pa", 0d) - magiCom.GetPartAttribute(returnPipe, "/Part/ptot_SizingFlow/pa", 0d);
        }

        /// <summary>
        /// The unit at the frame (WCS) with its stubs, all in one package; returns its parts, the
        /// unit first.
        /// </summary>
        private AcadHandlesList CreateShunt(Models.Shunt.Shunt shunt, Point3D position, Vector3D direction, Vector3D normal)
        {
            AddProductToProject(shunt);
            string handle = magiCom.CreateAirTerminalDevice(Models.Shunt.Shunt.Class, shunt.UserCode, shunt.ProductId, null, ShuntPartType, shunt.PrimCircuit.SystemId1,
                position, direction, normal, shunt.PrimCircuit.Flow_ls, 0, 0);
            if (string.IsNullOrEmpty(handle))
                throw new Exception("The shunt unit could not be created.");
            shunt.Handle = handle;
            AcadHandlesList parts = new AcadHandlesList(handle);

            byte[] model = shunt.QModel ?? Convert.FromBase64String(shunt.GeometryModelBase64Encoded ?? string.Empty);
            magiCom.SetGeometryForCustomObject_QModel(handle, new MemoryStream(model), shunt.QModelParams);
            List<QmodelConnectionPort> ports = new QmodelService(new MemoryStream(model), shunt.QModelParams).GetConnectionPorts().OrderBy(p => p.ID).ToList();
            if (ports.Count < 4)
                throw new Exception("The shunt model needs four pipe connections.");

            // Frame of the unit: the model's x along direction, z along normal.
            Vector3D side = Vector3D.CrossProduct(normal, direction);
            string[] systemIds = { shunt.PrimCircuit.SystemId2 ?? shunt.PrimCircuit.SystemId1, shunt.SecCircuit.SystemId1, shunt.SecCircuit.SystemId2 ?? shunt.SecCircuit.SystemId1 };
            for (int i = 0; i < systemIds.Length; i++)
            {
                QmodelConnectionPort port = ports[i + 1];
                var connection = new BelviLixConnectionStub()
                {
                    Id = port.ID,
                    Position = position + port.Position.X * direction + port.Position.Y * side + port.Position.Z * normal,
                    Direction = port.Direction.X * direction + port.Direction.Y * side + port.Direction.Z * normal,
                    Normal = port.Normal.X * direction + port.Normal.Y * side + port.Normal.Z * normal,
                    SysType = MagiDefines.EWA_SystemType.HEATING_COOLING,
                    ShapeID = (int)MagiDefines.EWA_ShapeIDs.ShapeRound,
                    Diameter = port.Diameter
                };
                bool primary = i == 0;
                parts.Add(magiCom.CreateConnectionStub("Component", handle, Convert.ToInt32(systemIds[i]), (int)MagiDefines.EWA_SystemType.HEATING_COOLING, shunt.UserCode,
                    primary ? shunt.PrimCircuit.Flow_ls : shunt.SecCircuit.Flow_ls, primary ? 0 : shunt.SecCircuit.PressureDrop_pa, 0, 0, 0, null, null,
                    new List<IBelviLixConnectionStub> { connection }));
            }

            magiCom.CreateProductPackage(handle, parts, "All", "Show", "All");
            XDataUtils.SetXrecord(handle, CustomerSpecificData.XRecordApplicationName, ShuntXrecord, XmlSerializeUtils.SerializeObject(shunt));
            return parts;
        }

        /// <summary>
        /// Puts the unit's product from its product database into the project, under its user
        /// code; a shunt without a database is taken as already there.
        /// </summary>
        private void AddProductToProject(Models.Shunt.Shunt shunt)
        {
            if (shunt.QpdMemoryStream == null)
                return;
            if (magiCom.AddDeviceToBelviLixProject(shunt.QpdMemoryStream, Models.Shunt.Shunt.Class, shunt.UserCode, shunt.ProductId, null, out string errorMessage) != 0)
                throw new Exception(errorMessage);
        }

        /// <summary>
        /// The pipe of one of the systems that the user picks; null when the user cancels. Any
        /// other pick asks again.
        /// </summary>
        private string PipeSelection(string prompt, List<BelviLixProjectSystem> systems)
        {
            while (true)
            {
                SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
                string handle = ACADUtils.SelectObjects(prompt, ref retVal, true).FirstOrDefault();
                if (retVal != SelectObjectsRetVal.OK)
                    return null;
                if (handle != null && magiCom.GetPartAttribute(handle, "/Part/Type/Name", string.Empty).Contains("Pipe")
                    && systems.Any(s => s.ID == magiCom.GetPartAttribute<string>(handle, "/Part/System/ID")))
                    return handle;
                ACADUtils.WriteMessage("\nPlease select a pipe of a heating or cooling system.");
            }
        }

        /// <summary>
        /// The systems of both lists, either of which may be null.
        /// </summary>
        private static List<BelviLixProjectSystem> AllSystems(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            return (systems1 ?? new List<BelviLixProjectSystem>()).Concat(systems2 ?? new List<BelviLixProjectSystem>()).ToList();
        }

        /// <summary>
        /// Kept out of the reads, so that they run where the message box's library is missing.
        /// </summary>
        private static void ShowInsertError(string message)
        {
            MessageBox.Show(message, "Shunt insert operation", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The return temperature of a circuit: that of its return system, or the supply system's
        /// own return temperature when there is no other return system.
        /// </summary>
        private static string ReturnTemperature(List<BelviLixProjectSystem> systems, string supplyId, string returnId)
        {
            return SystemTemperature(systems, returnId ?? supplyId, returnId == null);
        }

        /// <summary>
        /// The supply (or return) temperature of the system with that id as text, or null when
        /// there is no such system or no such temperature.
        /// </summary>
        private static string SystemTemperature(List<BelviLixProjectSystem> systems, string systemId, bool returnTemperature)
        {
            BelviLixProjectSystem system = systems.FirstOrDefault(s => s.ID == systemId);
            double? temperature = returnTemperature ? system?.Temp2 : system?.Temp1;
            return temperature?.ToString(CultureInfo.InvariantCulture);
        }
    }
}
