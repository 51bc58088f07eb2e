/*
 * Inserts a roof inlet object under an existing roof cowl and connects it to the cowl with ducts.
 * Both public methods follow the same order. They open the inlet's QPD stream in qpdManager and
 * fetch the variant record, read its geometry, connection, pressure-drop and attenuation data, and
 * place the custom object relative to the cowl. They then re-orient and resize the model
 * connections, turn each consecutive pair into one connection stub, and draw a duct from each cowl
 * connection to the closest stub. The attribute getters on qpdManager take no record key, so they
 * must run after OpenDb and FetchEqualRec. New stub and duct handles reach the caller's list only
 * when every cowl connection got a duct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.CAD.Ventilation
{
    /// <summary>
    /// Stateless apart from its three collaborators; each call reopens the QPD data of the inlet it
    /// is given.
    /// </summary>
    public class RoofInletService
    {
        /// <summary>
        /// Shared with the caller, so the database opened and the record fetched here stay current
        /// in that manager after a call returns.
        /// </summary>
        private QPD.QPDManager qpdManager;
        /// <summary>
        /// Taken from MagiComUtils.GetMagiComUtilsInstance in the constructor rather than passed
        /// in.
        /// </summary>
        private MagiCOM.MagiComUtils magiCom;
        private VentilationCADService ventilationService;

        public RoofInletService(QPD.QPDManager manager, VentilationCADService ventService)
        {
            this.qpdManager = manager;
            this.magiCom = MagiComUtils.GetMagiComUtilsInstance();
            this.ventilationService = ventService;
        }

        /// <summary>
        /// Returns false on the first failed step, but the inlet handle is added to handles as soon
        /// as the object exists, so it can stay there even when the method returns false.
        /// </summary>
        public bool CreateRoofInlet(AirDevicePackage roofCowl, string cowlHandle, ref AcadHandlesList handles)
        {
            var inlet = roofCowl.Inlet;

            // Without a QPD stream there is nothing to open, so the method stops before touching
            // qpdManager.
            if (inlet.QpdMemoryStream == null)
                return false;

            qpdManager.OpenDb(inlet.QpdMemoryStream);

            var productCode = inlet.Variant.GetProductCodeAll();

            // IDs are looked up only when both are empty; a value already set on either one keeps
            // both as they are.
            if (string.IsNullOrEmpty(inlet.ID) && string.IsNullOrEmpty(inlet.Variant.ID))
            {
                inlet.ID = qpdManager.FindRecordIDWithProductCode(inlet.GetProductCodeAll(), inlet.Class, false,
                    CustomerSpecificData.QPDExcludeApplicationValue);
                inlet.Variant.ID = qpdManager.FindRecordIDWithProductCode(productCode, inlet.Class, true, "");
            }

            // The model stream is read by inlet.ID before the variant record is fetched on the
            // next step.
            var qsmod = qpdManager.GetQmodelStreamForRecord(5724225u, inlet.ID);

            var variant = inlet.Variant;

            // The geometry, connection, dp-curve and attenuation reads below depend on this fetch
            // succeeding.
            if (!qpdManager.FetchEqualRec(5724225u, variant.ID))
                return false;

            // A value already on the variant wins over the one stored in the record.
            if (string.IsNullOrEmpty(variant.GeometryModelParams))
                variant.GeometryModelParams = qpdManager.GetStringAttribute(1507);

            var inletConns = ventilationService.GetPartConnections(ref qsmod, variant.GeometryModelParams,
                roofCowl.MainDeviceClass, roofCowl.MainDeviceClass, 100,
                799);

            // Read right after the fetch, while the variant record is current.
            var dpCurve = qpdManager.GetDpCurveAttribute();
       
           var position = magiCom.GetPartAttribute<Point3D>(cowlHandle, "/part/position/wcs");

            //get cowl connection data
            var cowlDuctConnections = magiCom.GetPartConnectionsData(cowlHandle);

            // The first cowl connection sets the inlet height; First throws if the cowl reports no
            // connections. Offset 2 is passed here, 5 in the combination variant.
            GetInletInstallationInfo(inlet, position,
                cowlDuctConnections.First().Position, 2, out Point3D posInlet, out Vector3D dirInlet,
                out Vector3D norInlet, cowlDuctConnections.Count);

           // The object joins the exhaust system when the cowl includes an exhaust device,
           // otherwise the outdoor system.
           var inletHandle = magiCom.CreateCustomObject(roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemId : roofCowl.OutdoorSystemId,
                    posInlet, dirInlet, norInlet, "Roof inlet", productCode, "0");

            if (string.IsNullOrEmpty(inletHandle))
                return false;

            handles.Add(inletHandle);

            // The geometry has to be set before the direction is read back below, because that
            // actual direction drives the rotation of every connection.
            magiCom.SetGeometryForCustomObject_QModel(inletHandle, qsmod, variant.GeometryModelParams);

            //get actual direction of inlet device
            var actInletDirDrw = ACADUtils.TransformByUCS(
                magiCom.GetPartAttribute<Vector3D>(inletHandle, "/part/direction/wcs"));

            // Counts processed model connections so that each pair of them shares one cowl
            // connection.
            var inletDevCounter = 0;

            //Sort model connections first by X and then by Y                
            var cowlDCSorted = cowlDuctConnections.OrderBy(c => c.Position.X).ThenBy(c => c.Position.Y).ToList();
            // Both lists use the same X-then-Y order, so the n-th pair of inlet connections lines
            // up with the n-th cowl connection.
            var inletMCSorted = inletConns.OrderBy(c => c.Position.X).ThenBy(c => c.Position.Y).ToList();

            var newInletStubConnections = new List<BelviLixConnectionStub>();

            // If the dimension data cannot be read, no connection is updated and no stub is built.
            if (qpdManager.GetConnectionInfoFromAirDeviceDimData(out int inletConnShape, out double inletConnDim1,
                    out double inletConnDim2))
            {
                foreach (var conn in inletMCSorted)
                {
                    // The integer division maps connections 0 and 1 to cowl connection 0, and 2
                    // and 3 to cowl connection 1.
                    UpdateInletConnectionData(conn, cowlDCSorted[(inletDevCounter / 2)], actInletDirDrw, posInlet, 2, inletConnDim1,
                        inletConnDim2, inletConnShape);
                    newInletStubConnections.Add(conn);
                    inletDevCounter++;
                }
            }

            // Fallback reference flow and pressure drop, kept unless the dp curve gives both
            // values above zero.
            double magiCOMDeviceFlowRef = 5000;
            double magiCOMDevicePressDropRef = 0.00001;

            if (dpCurve != null && dpCurve.FlowRef > 0 && dpCurve.DpRef > 0)
            {
                magiCOMDeviceFlowRef = dpCurve.FlowRef;
                magiCOMDevicePressDropRef = dpCurve.DpRef;
            }

            var attenuationInsertionValues = qpdManager.GetAttenuationAttribute();
            // Attenuation values are passed to the stubs whenever the record has them, but the
            // device is registered and linked only if MagiCOM also supports sound attenuation.
            var attenuationRequired = attenuationInsertionValues != null &&
                                      magiCom.BelviLixSupportsSoundAttenuationCalc();

            if (attenuationRequired)
            {
                // The user code is cut to its first 10 characters; "ABCDEFGHIJKL" becomes
                // "ABCDEFGHIJ", and shorter codes pass unchanged.
                var addDeviceResult = magiCom.AddDeviceToBelviLixProject(inlet.QpdMemoryStream,
                    "dOtherComponentType",
                    roofCowl.InletUserCode.Substring(0, Math.Min(10, roofCowl.InletUserCode.Length)),
                    inlet.ID, inlet.Variant.ID,
                    out string fetchedDeviceKey);
                if (addDeviceResult != 0)
                    return false;
            }

            // Keyed by the Id of the first connection of each pair; Dictionary.Add throws on a
            // duplicate Id.
            var addedStubs = new Dictionary<short, string>();
            var addedDevConnections = new List<string>();

            // Steps by two and reads index i + 1, so it expects an even count; connections 0 and 1
            // form one stub, 2 and 3 the next.
            for (int i = 0; i < newInletStubConnections.Count; i += 2)
            {
                var conn1 = newInletStubConnections[i];
                var conn2 = newInletStubConnections[i + 1];

                // The system is chosen from the first connection of the pair: WAT_E gives the
                // exhaust system, any other type the outdoor one.
                var stubHandle = magiCom.CreateConnectionStub("Component", inletHandle,
                    new List<IBelviLixConnectionStub>{conn1,conn2},
                    System.Convert.ToInt32(conn1.SysType == MagiDefines.EWA_SystemType.WAT_E
                        ? roofCowl.ExhaustSystemId
                        : roofCowl.OutdoorSystemId),
                    (int)conn1.SysType, string.Empty, 0, 0, magiCOMDeviceFlowRef, magiCOMDevicePressDropRef, 0, null,
                    attenuationInsertionValues);

                addedDevConnections.Add(stubHandle);
                addedStubs.Add(conn1.Id, stubHandle);
            }

            // Linking waits until every stub exists, and uses the same inlet and variant IDs as
            // the device registration.
            if (attenuationRequired)
            {
                foreach (var conn in addedDevConnections)
                {
                    magiCom.LinkStubToProduct(conn, inlet.ID, inlet.Variant.ID, "AXW");
                }
            }

            // With integer division, 4 updated connections call for 2 stubs.
            if (newInletStubConnections.Count / 2 == addedDevConnections.Count)
            {
                MagiProjDuctSerie magiPipeSerie = null;
                //Create ducts

                var ductHandles = new List<string>();
                // A cowl connection with no usable duct series is skipped, which leaves
                // ductHandles short and makes the count check below fail.
                foreach (var cowlConn in cowlDuctConnections)
                {
                    // Round shapes (ShapeId 0) pass the diameter, other shapes the width.
                    if (!GetSuitableDuctSeries(cowlConn.ShapeId,
                            cowlConn.ShapeId == 0 ? cowlConn.Diameter : cowlConn.Width,
                            cowlConn.Height, ref magiPipeSerie))
                        continue;

                    // Matching is by distance to the repositioned stub connections, not by list
                    // position.
                    var devConn = GetClosestRoofDuctConnection(cowlConn.Position, newInletStubConnections);

                    // The duct size follows the stub connection: diameter for round, width and
                    // height otherwise, with height 0 for round.
                    var ductHandle = magiCom.CreateDuct(cowlHandle, cowlConn.Position, addedStubs[devConn.Id],
                        devConn.Position, roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemId : roofCowl.OutdoorSystemId, -1, cowlConn.Direction,
                        cowlConn.Normal, magiPipeSerie.ID, devConn.ShapeID == 0,
                        devConn.ShapeID == 0 ? devConn.Diameter : devConn.Width, devConn.ShapeID == 0 ? 0 : devConn.Height);

                    if (!string.IsNullOrEmpty(ductHandle))
                        ductHandles.Add(ductHandle);
                }

                // Stub and duct handles reach the caller only if every cowl connection produced a
                // duct.
                if (cowlDuctConnections.Count == ductHandles.Count)
                {
                    foreach (var handle in addedDevConnections)
                    {
                        handles.Add(handle);
                    }

                    foreach (var ductHandle in ductHandles)
                    {
                        handles.Add(ductHandle);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same flow as CreateRoofInlet, but for a cowl serving both exhaust and outdoor air. The
        /// outdoor side may come from a separate connection object, extraConnectionHandle. Any
        /// exception inside the try, including a system ID that does not parse, ends in false.
        /// </summary>
        public bool CreateRoofInletForCombinationCowl(AirDevicePackage roofCowl, string cowlHandle,
            ref AcadHandlesList handles, string extraConnectionHandle = "")
        {
            var inlet = roofCowl.Inlet;
            // The product code is read before the database is opened, from the variant already on
            // the package.
            var inletProductCode = inlet.Variant.GetProductCodeAll();

            qpdManager.OpenDb(inlet.QpdMemoryStream);

            try
            {
            var inletVariant = inlet.Variant;

            var inletQsmod = qpdManager.GetQmodelStreamForRecord(5724225u, inlet.ID);

            // The whole creation runs only if the variant record is found; otherwise execution
            // falls through to return false.
            if (qpdManager.FetchEqualRec(5724225u, inletVariant.ID))
            {
                if (string.IsNullOrEmpty(inletVariant.GeometryModelParams))
                    inletVariant.GeometryModelParams =
                        qpdManager.GetStringAttribute(1507);

                // The second class is the outdoor device's when one is included, otherwise the
                // exhaust device's.
                var inletConns = ventilationService.GetPartConnections(ref inletQsmod,
                    inletVariant.GeometryModelParams, roofCowl.MainDeviceClass,
                    roofCowl.IncludesOutdoorDevice ? roofCowl.OutdoorDevice.Class : roofCowl.ExhaustDevice.Class);

                //get cowl connection data
                var cowlPosition = magiCom.GetPartAttribute<Point3D>(cowlHandle, "/part/position/wcs");

                // The list grows by the extra connection below, so with an extra handle that
                // connection is the last entry.
                var cowlDuctConnections = magiCom.GetPartConnectionsData(cowlHandle);

                if (!string.IsNullOrEmpty(extraConnectionHandle))
                    cowlDuctConnections.Add(magiCom.GetPartConnectionData(extraConnectionHandle, 0));

                // Offset 5 here, against 2 in the single-cowl method.
                GetInletInstallationInfo(inlet, cowlPosition,
                    cowlDuctConnections.First().Position, 5, out Point3D posInlet, out Vector3D dirInlet,
                    out Vector3D norInlet, cowlDuctConnections.Count);

                // Always created in the exhaust system, unlike the single-cowl method.
                var inletHandle = magiCom.CreateCustomObject(roofCowl.ExhaustSystemId,
                    posInlet, dirInlet, norInlet, "Roof inlet", inletProductCode, "0");

                if (string.IsNullOrEmpty(inletHandle))
                    return false;

                handles.Add(inletHandle);

                magiCom.SetGeometryForCustomObject_QModel(inletHandle, inletQsmod,
                    inletVariant.GeometryModelParams);

                //get actual direction of inlet device
                var actInletDirDrw = ACADUtils.TransformByUCS(
                    magiCom.GetPartAttribute<Vector3D>(inletHandle, "/part/direction/wcs"));

                var addedStubs = new Dictionary<short, string>();
                var addedDevConnections = new List<string>();

                var inletDevCounter = 0;

                //Sort model connections first by X and then by Y                
                var cowlDCSorted = cowlDuctConnections.OrderBy(c => c.Position.X).ThenBy(c => c.Position.Y).ToList();
                // Unlike the cowl list, the order depends on whether the model is ready to insert,
                // because that also decides how the inlet is oriented.
                var inletMCSorted =
                    SortInletModelCons(inletConns,
                        inlet.IsModelReadyToInsert());

                var newInletStubConnections = new List<BelviLixConnectionStub>();

                if (qpdManager.GetConnectionInfoFromAirDeviceDimData(out int inletConnShape,
                        out double inletConnDim1,
                        out double inletConnDim2))
                {
                    foreach (var conn in inletMCSorted)
                    {
                        // Same pairing as the single-cowl method: connections 2n and 2n+1 take
                        // cowl connection n.
                        UpdateInletConnectionData(conn, cowlDCSorted[(inletDevCounter / 2)], actInletDirDrw, posInlet, 5,
                            inletConnDim1,
                            inletConnDim2, inletConnShape);
                        newInletStubConnections.Add(conn);
                        inletDevCounter++;
                    }
                }

                double magiCOMDeviceFlowRef = 5000;
                double magiCOMDevicePressDropRef = 0.00001;

                // Read later than in CreateRoofInlet, but still while the variant record is
                // current.
                var dpCurve = qpdManager.GetDpCurveAttribute();

                if (dpCurve != null && dpCurve.FlowRef > 0 && dpCurve.DpRef > 0)
                {
                    magiCOMDeviceFlowRef = dpCurve.FlowRef;
                    magiCOMDevicePressDropRef = dpCurve.DpRef;
                }

                var attenuationInsertionValues = qpdManager.GetAttenuationAttribute();
                var attenuationRequired = attenuationInsertionValues != null &&
                                          magiCom.BelviLixSupportsSoundAttenuationCalc();

                if (attenuationRequired)
                {
                    var addDeviceResult = magiCom.AddDeviceToBelviLixProject(inlet.QpdMemoryStream,
                        "dOtherComponentType",
                        roofCowl.InletUserCode.Substring(0, Math.Min(10, roofCowl.InletUserCode.Length)),
                        inlet.ID, inlet.Variant.ID,
                        out string fetchedDeviceKey);
                    if (addDeviceResult != 0)
                        return false;
                }

                // Both system IDs must be integers; if either fails to parse, the thrown exception
                // reaches the catch and the method returns false.
                if (!int.TryParse(roofCowl.ExhaustSystemId, out int exhSys) ||
                    !int.TryParse(roofCowl.OutdoorSystemId, out int extSys))
                    throw new Exception();

                for (int i = 0; i < newInletStubConnections.Count; i += 2)
                {
                    var conn1 = newInletStubConnections[i];
                    var conn2 = newInletStubConnections[i + 1];
                    int sysID = 0;
                    // Pairs whose first connection is neither WAT_E nor ATT get system 0.
                    if (conn1.SysType == MagiDefines.EWA_SystemType.WAT_E)
                        sysID = exhSys;
                    else if (conn1.SysType == MagiDefines.EWA_SystemType.ATT)
                        sysID = extSys;

                    var stubHandle = magiCom.CreateConnectionStub("Component", inletHandle,
                        new List<IBelviLixConnectionStub>{ conn1,conn2},
                        sysID, (int)conn1.SysType, string.Empty, 0, 0, magiCOMDeviceFlowRef,
                        magiCOMDevicePressDropRef, 0, null, attenuationInsertionValues);

                    addedDevConnections.Add(stubHandle);
                    addedStubs.Add(conn1.Id, stubHandle);
                }

                if (attenuationRequired)
                {
                    foreach (var conn in addedDevConnections)
                    {
                        magiCom.LinkStubToProduct(conn, inlet.ID, inlet.Variant.ID, "AXW");
                    }
                }

                if (newInletStubConnections.Count / 2 == addedDevConnections.Count)
                {
                    //Create ducts
                    MagiProjDuctSerie magiPipeSerie = null;
                    var ductHandles = new List<string>();

                    // The indexes select entries in cowlDuctConnections, which may include the
                    // extra connection added above.
                    var exhCowlDuctIndex = roofCowl.ExhaustDeviceIndex;
                    var outCowlDuctIndex = roofCowl.OutdoorDeviceIndex;

                    //exh 
                    if (GetSuitableDuctSeries(cowlDuctConnections[exhCowlDuctIndex].ShapeId,
                            cowlDuctConnections[exhCowlDuctIndex].ShapeId == 0
                                ? cowlDuctConnections[exhCowlDuctIndex].Diameter
                                : cowlDuctConnections[exhCowlDuctIndex].Width,
                            cowlDuctConnections[exhCowlDuctIndex].Height, ref magiPipeSerie))
                    {
                        // The exhaust duct starts at the cowl itself.
                        var devConn = GetClosestRoofDuctConnection(cowlDuctConnections[exhCowlDuctIndex].Position,
                            newInletStubConnections);

                        var ductHandle = magiCom.CreateDuct(cowlHandle,
                            cowlDuctConnections[exhCowlDuctIndex].Position, addedStubs[devConn.Id],
                            devConn.Position, roofCowl.ExhaustSystemId, -1, cowlDuctConnections[exhCowlDuctIndex].Direction,
                            cowlDuctConnections[exhCowlDuctIndex].Normal, magiPipeSerie.ID,
                            cowlDuctConnections[exhCowlDuctIndex].ShapeId == 0,
                            cowlDuctConnections[exhCowlDuctIndex].ShapeId == 0
                                ? cowlDuctConnections[exhCowlDuctIndex].Diameter
                                : cowlDuctConnections[exhCowlDuctIndex].Width,
                            cowlDuctConnections[exhCowlDuctIndex].ShapeId == 0
                                ? 0
                                : cowlDuctConnections[exhCowlDuctIndex].Height);

                        if (!string.IsNullOrEmpty(ductHandle))
                            ductHandles.Add(ductHandle);
                    }

                    // The series for the outdoor duct is picked from the inlet model connection at
                    // the outdoor index, passing width or diameter and height like the other calls.
                    if (GetSuitableDuctSeries(inletConns[outCowlDuctIndex].ShapeID,
                            inletConns[outCowlDuctIndex].ShapeID == 0 ? inletConns[outCowlDuctIndex].Diameter : inletConns[outCowlDuctIndex].Width,
                            inletConns[outCowlDuctIndex].Height, ref magiPipeSerie))
                    {
                        // This duct starts at extraConnectionHandle rather than at the cowl. The
                        // series check above reads inletConns, whose entries are the same objects
                        // updated into stubs, so when the dimension data was found they already
                        // carry the new shape and size.
                        var devConn = GetClosestRoofDuctConnection(cowlDuctConnections[outCowlDuctIndex].Position,
                            newInletStubConnections);

                        var ductHandle = magiCom.CreateDuct(extraConnectionHandle,
                            cowlDuctConnections[outCowlDuctIndex].Position, addedStubs[devConn.Id],
                            devConn.Position, roofCowl.OutdoorSystemId, -1, cowlDuctConnections[outCowlDuctIndex].Direction,
                            cowlDuctConnections[outCowlDuctIndex].Normal, magiPipeSerie.ID,
                            cowlDuctConnections[outCowlDuctIndex].ShapeId == 0,
                            cowlDuctConnections[outCowlDuctIndex].ShapeId == 0
                                ? cowlDuctConnections[outCowlDuctIndex].Diameter
                                : cowlDuctConnections[outCowlDuctIndex].Width,
                            cowlDuctConnections[outCowlDuctIndex].ShapeId == 0
                                ? 0
                                : cowlDuctConnections[outCowlDuctIndex].Height);

                        if (!string.IsNullOrEmpty(ductHandle))
                            ductHandles.Add(ductHandle);
                    }


                    // At most two ducts are made here, so success needs exactly two cowl
                    // connections, counting the extra one.
                    if (cowlDuctConnections.Count ==
                        ductHandles.Count) // check that all ducts were created succesfully
                    {
                        foreach (var handle in addedDevConnections)
                        {
                            handles.Add(handle);
                        }

                        foreach (var ductHandle in ductHandles)
                        {
                            handles.Add(ductHandle);
                        }

                        return true;
                    }
                }
            }

                return false;
            }
            catch (Exception)
            {
                // Whatever has already been added to handles, such as the inlet handle, stays
                // there.
                return false;
            }
        }

        /// <summary>
        /// Ready-to-insert models sort by X then Y, like the cowl connections; others sort by Y
        /// then Z.
        /// </summary>
        private List<BelviLixConnectionStub> SortInletModelCons(List<BelviLixConnectionStub> inletModelConnections,
            bool modelReadyToInsert)
        {
            return modelReadyToInsert
                ? inletModelConnections.OrderBy(c => c.Position.X).ThenBy(c => c.Position.Y).ToList()
                : inletModelConnections.OrderBy(c => c.Position.Y).ThenBy(c => c.Position.Z).ToList();
        }

        /// <summary>
        /// Returns null for a null list. When distances tie, the strict comparison keeps the
        /// earlier entry: distances 30, 12, 12 return the second connection.
        /// </summary>
        private BelviLixConnectionStub GetClosestRoofDuctConnection(Point3D cowlConnPosition,
            List<BelviLixConnectionStub> roofDuctConnections)
        {
            BelviLixConnectionStub res = null;
            try
            {
                if (roofDuctConnections != null)
                {
                    double minDist = 0;
                    foreach (var roofDuctConnection in roofDuctConnections)
                    {
                        var currDist = ACADUtils.CalculateDistance(cowlConnPosition, roofDuctConnection.Position);
                        if (minDist == 0 || currDist < minDist)
                        {
                            minDist = currDist;
                            res = roofDuctConnection;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return res;
        }

        /// <summary>
        /// The inlet keeps the cowl's X and Y and is lowered by inletDistMm, measured from a
        /// different point depending on the model type. Example: the first cowl connection is at Z
        /// 3000 and the offset is 5, so a model that is not ready to insert lands at Z 2995.
        /// </summary>
        private void GetInletInstallationInfo(RoofInlet inlet, Point3D cowlPosition, Point3D cowlConnPosition,
            int inletDistMm, out Point3D position, out Vector3D direction, out Vector3D normal, int countConnectionsCowl = 0)
        {
            if (inlet.IsModelReadyToInsert())
            {
                // Ready-to-insert models keep the drawing X axis as direction and Z as normal,
                // converted by the UCS transform.
                direction = ACADUtils.TransformByUCS(new Vector3D(1, 0, 0));
                normal = ACADUtils.TransformByUCS(new Vector3D(0, 0, 1));
                // Measured from the cowl's own position, not from its connection.
                position = new Point3D(cowlPosition.X, cowlPosition.Y, (cowlPosition.Z - inletDistMm));
            }
            else
            {
                // Other models point down, with a normal that depends on how many connections the
                // cowl has: X for two, Y for one or any other count.
                direction = ACADUtils.TransformByUCS(new Vector3D(0, 0, -1));
                switch (countConnectionsCowl)
                {
                    case 1:
                        normal = ACADUtils.TransformByUCS(new Vector3D(0, 1, 0));
                        break;
                    case 2:
                        normal = ACADUtils.TransformByUCS(new Vector3D(1, 0, 0));
                        break;
                    default:
                        normal = ACADUtils.TransformByUCS(new Vector3D(0, 1, 0));
                        break;
                }

                position = new Point3D(cowlPosition.X, cowlPosition.Y, (cowlConnPosition.Z - inletDistMm));
            }
        }

        /// <summary>
        /// Returns false after showing a message box when no series fits or a required size cannot
        /// be added. The ref series is overwritten on every call, even with null.
        /// </summary>
        private bool GetSuitableDuctSeries(int shapeId, double widthOrDiameter, double height,
            ref MagiProjDuctSerie series)
        {
            var ductSerieMsg = string.Empty;
            var autoSelected = false;

            series = ventilationService.GetFirsMatchingDuctSeries(ref ductSerieMsg, ref autoSelected, shapeId,
                widthOrDiameter, height);

            if (series == null)
            {
                System.Windows.MessageBox.Show(ductSerieMsg, CustomerSpecificData.GetApplicationNameVersion());
                return false;
            }

            if (autoSelected)
            {
                // Shape 1 gives a size such as "400x200"; any other shape gives only the width or
                // diameter, such as "160".
                var addedSize = shapeId == 1
                    ? $"{widthOrDiameter}x{height}"
                    : $"{widthOrDiameter}";

                // A negative result means the size was not added, and the series is reported as
                // unusable.
                if (magiCom.AddDuctSizeToDuctSerie(series.ID, addedSize, "1", "0", "15") < 0)
                {
                    var errorMessage = "Failed to add required duct size to series.";
                    System.Windows.MessageBox.Show(errorMessage, CustomerSpecificData.GetApplicationNameVersion());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rotates a model connection into the inlet's actual orientation, moves it into place and
        /// sets its size. Cowl-facing connections copy the cowl connection's size; the rest take
        /// the dimensions from the device record.
        /// </summary>
        private void UpdateInletConnectionData(BelviLixConnectionStub conn, PartConnectionData cowlConnData,
            Vector3D inletDirDrw, Point3D inletPos, int inletDist, double dim1, double dim2, int shapeId)
        {
            var originDirDrw = new Vector3D(1, 0, 0);
            // The angle between the drawing X axis and the inlet's actual direction; the
            // connection's direction and position are both turned by it about the Y axis.
            var angle = ACADUtils.GetAngle(originDirDrw, inletDirDrw);
            conn.Direction = ACADUtils.RotateVector(conn.Direction, angle, new Vector3D(0, 1, 0));

            // Rounding snaps rotation noise to axis values, so 0.9999 becomes 1 and 1e-16 becomes
            // 0.
            conn.Direction = new Vector3D(Math.Round(conn.Direction.X), Math.Round(conn.Direction.Y),
                Math.Round(conn.Direction.Z));

            // A vertical direction gets a -X normal; any other direction gets Y.
            conn.Normal = Math.Round(Math.Abs(conn.Direction.Z)) == 1
                ? ACADUtils.TransformByUCS(new Vector3D(-1, 0, 0))
                : ACADUtils.TransformByUCS(new Vector3D(0, 1, 0));

            // Uses the same angle, so position and direction are rotated together.
            CalculateInletConnPosition(conn, inletDist, cowlConnData.Position, inletPos, angle);

            if (conn.IsUpwardDirection())
            {
                // The connection facing the cowl copies its shape and size, so the duct between
                // them needs no size change.
                conn.ShapeID = cowlConnData.ShapeId;
                conn.Diameter = cowlConnData.Diameter;
                conn.Height = cowlConnData.Height;
                conn.Width = cowlConnData.Width;
            }
            else
            {
                conn.ShapeID = shapeId;
                // A dim2 above zero means rectangular, with dim1 as width; otherwise dim1 is the
                // diameter, so 160 and 0 give a round connection of diameter 160.
                if (dim2 > 0)
                {
                    conn.Height = dim2;
                    conn.Width = dim1;
                }
                else
                {
                    conn.Diameter = dim1;
                }
            }
        }

        /// <summary>
        /// The position is rotated like the direction and then passed through the UCS transform.
        /// After that, cowl-facing connections are moved below the cowl connection, and others are
        /// offset by the inlet's height.
        /// </summary>
        private void CalculateInletConnPosition(BelviLixConnectionStub conn, int inletDistance, Point3D cowlConnPos,
            Point3D inletPos, double angle)
        {
            var newPos = ACADUtils.RotateVector(
                new Vector3D(conn.Position.X, conn.Position.Y, conn.Position.Z), angle,
                new Vector3D(0, 1, 0));

            conn.Position = new Point3D(newPos.X, newPos.Y, newPos.Z);
            conn.Position = ACADUtils.TransformByUCSNoInverse(conn.Position);

            if (conn.IsUpwardDirection())
            {
                // The offset runs from the connection to a point inletDistance below the cowl
                // connection, with the same X and Y.
                var connPosVector =
                    new Vector3D(cowlConnPos.X - conn.Position.X, cowlConnPos.Y - conn.Position.Y,
                        cowlConnPos.Z - inletDistance - conn.Position.Z);
                conn.Position = ACADUtils.MovePointByVector(conn.Position, connPosVector);
            }
            else
            {
                // Here the connection's own Z acts as an offset from the inlet's Z, and X and Y
                // stay as rotated.
                conn.Position = new Point3D(conn.Position.X, conn.Position.Y, inletPos.Z + conn.Position.Z);
            }
        }
    }
}
