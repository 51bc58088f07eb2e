/*
 * Builds room spaces from rectangles or polygons that the user draws in the active drawing,
 * collects the BelviLix parts inside each outline into a SpaceProject, and places, updates,
 * replaces and deletes air devices through the magiCom utility. SpaceSelection sends each accepted
 * outline through AddSpaceObject, which calls CreateSpaceObject and then FetchProductsWithinArea.
 * FetchProductsWithinArea selects parts crossing the outline, drops package children and turns
 * each remaining part into an instance with CreateProductInstance. Device data is kept on each
 * part's handle as xrecords under one application name: the serialized device under the configured
 * variable name, and the additional properties and pressure drop under that name plus
 * "_additionalProps" and "_pdrop". PlaceAirDevice and UpdateDevice write these xrecords, and
 * CreateProductInstance and CopySymbolData read them back.
 */
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.CAD.Ventilation;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using AcadApp = Bricscad.ApplicationServices.Application;

namespace BelviLix.Plugins.CAD.Spaces
{
    /// <summary>
    /// Implements the SpaceService overrides against the CAD document, the magiCom part model and
    /// the injected VentilationCADService.
    /// </summary>
    public class SpaceCADService : SpaceService
    {
        /// <summary>
        /// Shared magiCom instance from GetMagiComUtilsInstance, used for part selection, package
        /// part lists and attribute reads and writes.
        /// </summary>
        private MagiComUtils magiCom;
        /// <summary>
        /// The service passed to the constructor. It is used for variant lookup, 2D symbols and
        /// database products. PlaceAirDevice and UpdateDevice also take a parameter of the same
        /// name, which hides this field inside those methods unless it is reached through this.
        /// </summary>
        private VentilationCADService ventilationService;

        public SpaceCADService(VentilationCADService service)
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
            ventilationService = service;
        }

        /// <summary>
        /// Collects one space per drawn outline until selType becomes DEFAULT, then returns the
        /// project. With the default selType of CANCEL it returns null at once. A failed outline,
        /// an invalid polygon, SUCCESSFUL_RUNCOMMAND or any exception also returns null and
        /// discards the spaces gathered so far. roomHeight is passed by ref to RoomTypeSelection,
        /// so a height the user enters there applies to later outlines.
        /// </summary>
        public override SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.CANCEL,
                                                     double roomHeight = 0, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.RECTANGULAR, bool showErrorMessageForDisallowedShapes = false)
        {
            SpaceProject customerSpaceProject = new SpaceProject();
            try
            {
                // Each pass handles the current selection type and then picks the next one at the
                // bottom of the loop.
                while (selType != RoomSelectionType.DEFAULT)
                {
                    switch (selType)
                    {
                        case RoomSelectionType.RECTANGULAR_SELECTION:
                            Polyline polyRec = null;
                            // polyRec receives the drawn rectangle through ref, so it can be
                            // erased together with the space outline once products have been
                            // fetched.
                            List<Point3D> pointRecs = JigglerUtils.StartRectangularJig(Properties.Resources.FirstCornerSelectText, Properties.Resources.SecondCornerSelectText, true, ref polyRec);

                            // The rectangle is wrapped in a list so that AddSpaceObject can delete
                            // it the same way it deletes polygon lines.
                            List<Entity> recEntities = new List<Entity> { polyRec };

                            if (!AddSpaceObject(pointRecs, recEntities, ref customerSpaceProject, roomHeight))
                                return null;
                            break;
                        case RoomSelectionType.POLYGON_SELECTION:
                            PolygonDraw polygonDraw = new PolygonDraw();
                            List<Point3D> polygonPoints = polygonDraw.StartPolygonDraw(Properties.Resources.RoomBorderSelectionText);

                            // A polygon whose edges cross is rejected. Its temporary lines are
                            // deleted before returning null.
                            if (!ValidatePolygonForIntersections(polygonDraw.LineEntities))
                            {
                                MessageBox.Show(Properties.Resources.InvalidRoomShapeText, CustomerData.CustomerSpecificData.ApplicationName);
                                ACADUtils.DeleteEntities(polygonDraw.LineEntities);
                                return null;
                            }

                            if (!AddSpaceObject(polygonPoints, polygonDraw.LineEntities, ref customerSpaceProject, roomHeight))
                                return null;
                            break;
                        case RoomSelectionType.CANCEL:
                            return null;
                    }

                    // With singleOnly the loop ends after the first outline. Otherwise the user
                    // chooses the next selection type. The second argument is true unless only
                    // polygonal shapes are allowed.
                    selType = singleOnly ? RoomSelectionType.DEFAULT : VentilationApplication.RoomTypeSelection(ref roomHeight, allowedRoomShapes != SupportedRoomShapes.POLYGONAL, false, false);

                    if (selType == RoomSelectionType.SUCCESSFUL_RUNCOMMAND)
                        return null;
                }

                return customerSpaceProject;
            }
            catch (Exception ex)
            {
                // Exceptions, including the one AddSpaceObject throws when the outline entities
                // cannot be deleted, are shown to the user and turn into a null result.
                MessageBox.Show(ex.Message, CustomerData.CustomerSpecificData.ApplicationName);
                return null;
            }
        }

        /// <summary>
        /// Creates a temporary QPD database for the device, adds the product to the BelviLix
        /// project, and then creates the part in one of three ways by device type. If a handle
        /// comes back, it stores xrecords, the 2D symbol and the pressure drop lock on it, and
        /// finally deletes the temporary database. Every path returns string.Empty.
        /// </summary>
        public override string PlaceAirDevice(Space space, AirDevice airDevice, ProductInstance productInstance, VentilationService ventilationService)
        {
            Bricscad.EditorInput.Editor editor = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            // The explicit cast throws InvalidCastException for a service of another type. A null
            // parameter skips all work and returns string.Empty.
            VentilationCADService cadService = (VentilationCADService)ventilationService;

            if (cadService != null)
            {
                // airDevice is passed by ref, and its QpdTempFileName is used right after by
                // AddDeviceToBelviLixProject and at the end by DeleteTempDatabase.
                QPDManager.CreateTempDatabase(ref airDevice);

                int addDeviceResult = magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class, productInstance.UserCode, productInstance.FamilyId, productInstance.VariantId, out string productCodes);
                // A result of -1070 means the BelviLix project product list is full. Nothing is
                // placed in that case.
                if (addDeviceResult == -1070)
                {
                    MessageBox.Show("Failed to add the product. BelviLix project product list is full.", CustomerData.CustomerSpecificData.ApplicationName);
                    return string.Empty;
                }

                string xdataValue = string.Empty;
                string handle = string.Empty;
                // Climate beams are created in a single magiCom call. A missing cooling or heating
                // system is passed as "-1".
                if (airDevice is ClimateBeam)
                {
                    ClimateBeamInstance climateBeamInstance = (ClimateBeamInstance)productInstance;

                    // The position is transformed with TransformByUCSNoInverse and the direction
                    // with TransformByUCS. The normal is passed as it is.
                    handle = magiCom.CreateClimateBeam(
                        airDevice.Class,
                        climateBeamInstance.UserCode,
                        climateBeamInstance.FamilyId,
                        climateBeamInstance.VariantId,
                        climateBeamInstance.SystemId,
                        ACADUtils.TransformByUCSNoInverse(climateBeamInstance.Position),
                        ACADUtils.TransformByUCS(new Vector3D(climateBeamInstance.Direction.X, climateBeamInstance.Direction.Y, climateBeamInstance.Direction.Z)),
                        new Vector3D(climateBeamInstance.Normal.X, climateBeamInstance.Normal.Y, climateBeamInstance.Normal.Z),
                        climateBeamInstance.AirFlow,
                        climateBeamInstance.CoolingSystem != null ? climateBeamInstance.CoolingSystem.ID : "-1",
                        climateBeamInstance.CoolingPower,
                        climateBeamInstance.HeatingSystem != null ? climateBeamInstance.HeatingSystem?.ID : "-1",
                        climateBeamInstance.HeatingPower);

                    xdataValue = XmlSerializeUtils.SerializeObject((ClimateBeam)airDevice);
                }
                else if (airDevice is FlowDamper || airDevice is FireDamper)
                {
                    // Dampers are created by editor commands instead of a magiCom call. The last
                    // object id is read before the command runs and is passed, together with the
                    // user code, to GetHandleOfInsertedProduct to find the new part's handle.
                    ObjectId lastId = ACADUtils.GetLastObjectId();
                    AirDeviceInstance instance = (AirDeviceInstance)productInstance;
                    if (airDevice is FlowDamper)
                    {
                        xdataValue = XmlSerializeUtils.SerializeObject((FlowDamper)airDevice); ;
                        editor.Command("FLOWDAMPERX", airDevice.ID, instance.UserCode);
                    }
                    else
                    {
                        xdataValue = XmlSerializeUtils.SerializeObject((FireDamper)airDevice); ;
                        editor.Command("FIREDAMPERX", airDevice.ID, instance.UserCode);
                    }
                    handle = cadService.GetHandleOfInsertedProduct(lastId, airDevice, instance.UserCode);
                }
                else
                {
                    AirDeviceInstance instance = (AirDeviceInstance)productInstance;
                    // Every other device class becomes an air terminal device. Its type define is
                    // looked up from the QPD class name.
                    handle = magiCom.CreateAirTerminalDevice(
                        airDevice.Class,
                        productInstance.UserCode,
                        instance.FamilyId,
                        instance.VariantId,
                        MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class),
                        productInstance.SystemId,
                        ACADUtils.TransformByUCSNoInverse(instance.Position),
                        ACADUtils.TransformByUCS(new Vector3D(instance.Direction.X, instance.Direction.Y, instance.Direction.Z)),
                        new Vector3D(instance.Normal.X, instance.Normal.Y, instance.Normal.Z),
                        ((AirDeviceInstance)productInstance).AirFlow);

                    xdataValue = XmlSerializeUtils.SerializeObject(airDevice);
                }

                // An empty handle skips all xrecord, symbol and lock writes, but the temporary
                // database is still deleted below.
                if (!string.IsNullOrEmpty(handle))
                {
                    CustomerData customerData = CustomerData.CustomerSpecificData;

                    // This xrecord holds the serialized device that FetchProductsWithinArea and
                    // CopySymbolData later deserialize.
                    XDataUtils.SetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName, xdataValue);

                    // The "_additionalProps" and "_pdrop" xrecords are written only when the
                    // instance has at least one additional property.
                    if (productInstance.AdditionalProperties != null && productInstance.AdditionalProperties.Count > 0)
                    {
                        string xdataAdditionalProps = XmlSerializeUtils.SerializeObject(productInstance.AdditionalProperties);
                        string additionalPropsVariable = CustomerData.CustomerSpecificData.XRecordVariableName + "_additionalProps";

                        XDataUtils.SetXrecord(handle, customerData.XRecordApplicationName, additionalPropsVariable, xdataAdditionalProps);
                        // CreateProductInstance reads this "_pdrop" value back when the part's
                        // sizing pressure drop is zero or below.
                        string pressurdropVariable = CustomerData.CustomerSpecificData.XRecordVariableName + "_pdrop";

                        XDataUtils.SetXrecord(handle, customerData.XRecordApplicationName, pressurdropVariable, ((AirDeviceInstance)productInstance).PressureDrop.ToString());
                    }

                    // Uses the field ventilationService, not the parameter of the same name.
                    if (!string.IsNullOrEmpty(airDevice.Symbol2D.Id))
                        this.ventilationService.Set2DSymbolForProduct(airDevice, handle);

                    // The as cast yields null for instances that are not AirDeviceInstance, and
                    // the lock is skipped for them.
                    AirDeviceInstance newInst = productInstance as AirDeviceInstance;
                    if (newInst != null && newInst.LockDp)
                    {
                        // Locking writes the flag 1 and then the set pressure drop. UpdateDevice
                        // writes 0 to both to unlock.
                        magiCom.SetPartAttribute(handle, "/internal/part/locked/dp", 1d);
                        magiCom.SetPartAttribute(handle, "/part/dp_set/pa", newInst.PressureDrop);
                    }
                }

                QPDManager.DeleteTempDatabase(airDevice.QpdTempFileName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes new values onto the existing part. newInst takes origInst's Id, which is the part
        /// handle, so every attribute and xrecord write below targets that handle. Climate beams
        /// are updated part by part through their package list, while other devices get only the
        /// airflow set on the main handle. Afterwards the serialized device and the additional
        /// properties are stored, and the pressure drop lock is set or cleared.
        /// </summary>
        public override string UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice, VentilationService ventilationService, Space space)
        {
            string serializedOriginal = string.Empty;
            newInst.Id = origInst.Id;

            if (newInst is ClimateBeamInstance beamInstance)
            {
                ClimateBeam climateBeam = (ClimateBeam)newDevice;
                serializedOriginal = XmlSerializeUtils.SerializeObject(climateBeam);
                AcadHandlesList handles = magiCom.GetPackagePartList(newInst.Id);
                foreach (string handle in handles)
                {
                    string systemId = magiCom.GetPartAttribute<string>(handle, "/part/system/id");
                    // The system list is fetched again for each part. AddRange appends the piping
                    // heating and cooling systems to the returned ventilation list, so one Find
                    // covers both kinds.
                    var cadSystems = CADSystemsService.GetVentilationSystems();
                    cadSystems.AddRange(CADSystemsService.GetPipingHeatingAndCoolingSystems());
                    BelviLixProjectSystem pipingSystem = cadSystems.Find(sys => sys.ID.Equals(systemId));
                    if (pipingSystem != null && pipingSystem.SystemTypeID == MagiDefines.EWA_SystemType.HEATING_COOLING)
                    {
                        // The temperature order decides which power is written. For example, Temp1
                        // 60 and Temp2 40 writes HeatingPower, 40 and 60 writes CoolingPower, and
                        // equal temperatures leave the part unchanged.
                        if (pipingSystem.Temp1 > pipingSystem.Temp2)
                            magiCom.SetPartAttribute<double>(handle, "/part/p_heating/w", beamInstance.HeatingPower);
                        else if (pipingSystem.Temp1 < pipingSystem.Temp2)
                            magiCom.SetPartAttribute<double>(handle, "/part/p_heating/w", beamInstance.CoolingPower);
                    }
                    else
                    {
                        // Parts without a heating/cooling system, including parts with no matching
                        // system at all, get the instance airflow.
                        magiCom.SetPartAttribute(handle, "/part/qv_set/ls", newInst.AirFlow);
                    }
                }
            }
            else
            {
                magiCom.SetPartAttribute(newInst.Id, "/part/qv_set/ls", newInst.AirFlow);
                serializedOriginal = XmlSerializeUtils.SerializeObject(newDevice);
            }

            CustomerData customerData = CustomerData.CustomerSpecificData;
            XDataUtils.SetXrecord(newInst.Id, customerData.XRecordApplicationName, customerData.XRecordVariableName, serializedOriginal);

            // Unlike PlaceAirDevice, no "_pdrop" xrecord is written here.
            if (newInst.AdditionalProperties != null && newInst.AdditionalProperties.Count > 0)
            {
                string xdataAdditionalProps = XmlSerializeUtils.SerializeObject(newInst.AdditionalProperties);
                string additionalPropsVariable = CustomerData.CustomerSpecificData.XRecordVariableName + "_additionalProps";

                XDataUtils.SetXrecord(newInst.Id, customerData.XRecordApplicationName, additionalPropsVariable, xdataAdditionalProps);
            }

            // Both branches write the two attributes, so the part's lock always follows
            // newInst.LockDp.
            if (newInst.LockDp)
            {
                magiCom.SetPartAttribute(newInst.Id, "/internal/part/locked/dp", 1d);
                magiCom.SetPartAttribute(newInst.Id, "/part/dp_set/pa", newInst.PressureDrop);
            }
            else
            {
                magiCom.SetPartAttribute(newInst.Id, "/internal/part/locked/dp", 0d);
                magiCom.SetPartAttribute(newInst.Id, "/part/dp_set/pa", 0d);
            }

            return string.Empty;
        }

        /// <summary>
        /// CopySymbolData reads the original's xrecord through origInstance.Id, so it must run
        /// before DeleteDevice removes that object. If deletion fails, nothing is placed and
        /// string.Empty is returned.
        /// </summary>
        public override string ReplaceDevice(Space space, ProductInstance origInstance, ProductInstance newInstance, AirDevice newDevice, VentilationService ventilationService)
        {
            CopySymbolData(origInstance, newDevice);
            if (DeleteDevice(space, origInstance))
            {
                return PlaceAirDevice(space, newDevice, newInstance, ventilationService);
            }

            return string.Empty;
        }

        /// <summary>
        /// For climate beams, the package children are deleted before the beam itself. The first
        /// child that fails to delete returns false, which leaves any children already deleted gone
        /// and the beam in place.
        /// </summary>
        public override bool DeleteDevice(Space space, ProductInstance productInstance)
        {
            if (productInstance is ClimateBeamInstance)
            {
                AcadHandlesList childrenInstances = magiCom.GetPackagePartList(productInstance.Id);

                foreach (string handle in childrenInstances)
                {
                    if (!ACADUtils.DeleteObject(handle))
                        return false;
                }
            }

            return ACADUtils.DeleteObject(productInstance.Id);
        }

        /// <summary>
        /// Shows the insert products dialog and returns its result. It returns false without a
        /// dialog when BelviLix is not loaded at the required version. Only the first space's
        /// instances are checked, so SpaceList must hold at least one space. A viewConfig that is
        /// not an InsertProductsViewConfig makes the cast throw.
        /// </summary>
        public override bool ShowInsertProductsView(SpaceProject customerSpaceProject, object viewConfig = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null)
        {
            if (magiCom.IsBelviLixLoaded(Constants.VERSION_20130400))
            {
                InsertProductsViewConfig ipViewConfig = (InsertProductsViewConfig)viewConfig;
                List<ProductInstance> productInstances = customerSpaceProject.SpaceList[0].ProductInstances;
                // The dialog is skipped only when the config explicitly sets ShowProductsToDelete
                // to false and no instance has an operation other than DELETE. An empty instance
                // list also takes this path. A null config gives null here, not false, so the
                // dialog is shown.
                if (ipViewConfig?.ShowProductsToDelete == false && !productInstances.Exists(prod => prod.Operation != ProductInstance.OperationType.DELETE))
                {
                    // In the skip path, every instance is marked executable and true is returned
                    // as if the dialog had been confirmed.
                    productInstances.ForEach(prod => prod.CanExecuteOperation = true);
                    return true;
                }

                bool? result = false;
                // The customer flag picks the new or the old view. Both are built from the same
                // project, systems, config and settings.
                if (CustomerData.CustomerSpecificData.UseNewInsertProductsView)
                {
                    InsertProductsViewModelNew insertProductsViewModel = new InsertProductsViewModelNew(customerSpaceProject, CADSystemsService.GetVentilationSystems(), CADSystemsService.GetPipingHeatingAndCoolingSystems(), ipViewConfig, selectedSystems, settings, true) { IsAutoCad = true };
                    Application.Views.InsertProductsViewNew insertProductsView = new Application.Views.InsertProductsViewNew(insertProductsViewModel);

                    result = insertProductsView.ShowDialog();
                }
                else
                {
                    InsertProductsViewModel insertProductsViewModel = new InsertProductsViewModel(customerSpaceProject, CADSystemsService.GetVentilationSystems(), CADSystemsService.GetPipingHeatingAndCoolingSystems(), ipViewConfig, selectedSystems, settings, true) { IsAutoCad = true };
                    Application.Ventilation.InsertProductsView insertProductsView = new InsertProductsView(insertProductsViewModel);

                    result = insertProductsView.ShowDialog();
                }

                // A null dialog result counts as false.
                return result.GetValueOrDefault();
            }

            // Returns false when BelviLix is not loaded at this version or newer.
            return false;
        }

        /// <summary>
        /// Copies the 2D symbol id, GM model data, series id and symbol size from the device stored
        /// on the original part. Nothing changes when there is no xrecord or it does not
        /// deserialize to a device.
        /// </summary>
        private void CopySymbolData(ProductInstance origInst, AirDevice targetDevice)
        {
            string xdataValue = XDataUtils.GetXrecord(origInst.Id, CustomerData.CustomerSpecificData.XRecordApplicationName, CustomerData.CustomerSpecificData.XRecordVariableName);
            if (!string.IsNullOrEmpty(xdataValue))
            {
                AirDevice originalDevice = Plugins.Utils.DeserializeToProduct(xdataValue);
                if (originalDevice != null)
                {
                    targetDevice.Symbol2D.Id = originalDevice.Symbol2D.Id;
                    targetDevice.Symbol2D.GmModelData = originalDevice.Symbol2D.GmModelData;
                    targetDevice.SymbolSize = originalDevice.SymbolSize;
                    targetDevice.Symbol2D.SeriesId = originalDevice.Symbol2D.SeriesId;
                }
            }
        }

        /// <summary>
        /// For each project device that the BelviLix project already contains, the user code found
        /// there is copied to every instance in every space whose FamilyId equals the device ID.
        /// </summary>
        private void CheckIfProductsAlreadyAddedToMcProject(SpaceProject project)
        {
            foreach (AirDevice device in project.AirDevices)
            {
                string userCode = magiCom.FindProductInBelviLixProject(device.Class, device.ID);
                if (!string.IsNullOrEmpty(userCode))
                {
                    foreach (Space space in project.SpaceList)
                    {
                        // Instances are matched by FamilyId against the device ID. Every match in
                        // every space gets the user code already present in the BelviLix project.
                        List<ProductInstance> instances = space.ProductInstances.FindAll(prod => prod.FamilyId == device.ID);
                        if (instances.Count > 0)
                        {
                            instances.ForEach(inst => inst.UserCode = userCode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a space for the outline and fills it with the parts inside, then deletes the
        /// outline entities. A null or empty point list returns false and adds nothing. The space
        /// is added before fetching, so Count - 1 is its index. A failed deletion throws, and
        /// SpaceSelection catches it.
        /// </summary>
        private bool AddSpaceObject(List<Point3D> polygonPoints, List<Entity> entities, ref SpaceProject project, double roomHeight)
        {
            if (polygonPoints != null && polygonPoints.Count > 0)
            {
                Space space = CreateSpaceObject(polygonPoints, roomHeight);

                project.SpaceList.Add(space);

                if (FetchProductsWithinArea(polygonPoints, ref project, project.SpaceList.Count - 1))
                {
                    if (ACADUtils.DeleteEntities(entities))
                        return true;
                    else
                        throw new Exception("Failed to delete the area selection entities.");
                }
            }

            return false;
        }

        //check for intersections between polygon lines.
        private bool ValidatePolygonForIntersections(List<Entity> entities)
        {
            Point3dCollection points = new Point3dCollection();
            for (int i = 0; i < entities.Count; i++)
            {
                Line line = (Line)entities[i];
                for (int j = 0; j < entities.Count; j++)
                {
                    if (i == j) continue;
                    // IntersectWith appends to points, so the collection is cleared after each
                    // pair to keep earlier results from being checked again.
                    line.IntersectWith(entities[j], Intersect.OnBothOperands, points, IntPtr.Zero, IntPtr.Zero);
                    if (points.Count > 0)
                    {
                        foreach (Point3d point3D in points)
                        {
                            if (!line.StartPoint.IsEqualTo(point3D, Tolerance.Global) && !line.EndPoint.IsEqualTo(point3D, Tolerance.Global))
                            {
                                return false;
                            }
                        }
                        points.Clear();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Makes one Line curve per point and closes the last point back to the first. Four corners
        /// p0 to p3 give four curves, the last from p3 to p0. A single point gives one curve from
        /// p0 to itself.
        /// </summary>
        private Space CreateSpaceObject(List<Point3D> areaPoints, double heightLevel)
        {
            Space space = new Space();
            space.Height = heightLevel;
            space.Name = "Room";

            for (int i = 0; i < areaPoints.Count; i++)
            {
                if (i == areaPoints.Count - 1)
                {
                    SpaceCurve curve = new SpaceCurve() { StartPoint = areaPoints[i], EndPoint = areaPoints[0], Type = "Line" };

                    space.Curves.Add(curve);
                }
                else
                {
                    SpaceCurve curve = new SpaceCurve() { StartPoint = areaPoints[i], EndPoint = areaPoints[i + 1], Type = "Line" };
                    space.Curves.Add(curve);
                }
            }

            return space;
        }

        /// <summary>
        /// Collects the pathway devices and components selected by the polygon with the " CP " mode
        /// and removes package children. Parts above the space height are skipped. Parts with a
        /// stored device xrecord become instances whose device and variant are merged into the
        /// project. Parts without one are handled as database products when the customer data
        /// allows it. Returns true for any non-empty point list, even when no parts are found.
        /// </summary>
        private bool FetchProductsWithinArea(List<Point3D> points, ref SpaceProject project, int activeSpaceIndex)
        {
            if (points != null && points.Count > 0)
            {
                string handlesList = magiCom.SelectPart(points, "MAGIPathwayDevice", " CP ");
                AcadHandlesList packageHandles = new AcadHandlesList(handlesList);

                handlesList = magiCom.SelectPart(points, "MAGIPathwayComponent", " CP ");
                AcadHandlesList packageComponents = new AcadHandlesList(handlesList);

                packageHandles.Add(packageComponents);
                List<string> productHandles = new List<string>();
                productHandles.AddRange(packageHandles);

                productHandles = FilterOutSubPartHandles(productHandles);

                CustomerData customerData = CustomerData.CustomerSpecificData;

                foreach (string handle in productHandles)
                {
                    Point3D location = magiCom.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
                    // Only the WCS Z of the part is compared with the space height. For example,
                    // with a height of 2.7, a part at Z 3.0 is skipped, while one at 2.7 or below
                    // is kept.
                    if (location.Z > project.SpaceList[activeSpaceIndex].Height)
                        continue;

                    string xdataValue = XDataUtils.GetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName);

                    if (!string.IsNullOrEmpty(xdataValue))
                    {
                        /// Check if the product data already exists in X record on the table.
                        AirDevice device = Plugins.Utils.DeserializeToProduct(xdataValue);

                        //Check if the device has already been added to the space project airdevice list, i.e derive correct family and variant data from it
                        AirDevice listAirDevice = project.AirDevices.Find(a => a.ID == device.ID);
                        if (listAirDevice == null)
                        {
                            listAirDevice = device;
                            project.AirDevices.Add(device);
                        }

                        AirDeviceVariant deviceVariant = ventilationService.GetActiveVariant(ref device, handle);

                        AirDeviceInstance instance = CreateProductInstance(handle, device, deviceVariant);

                        if (instance != null)
                            project.SpaceList[activeSpaceIndex].ProductInstances.Add(instance);

                        //Check if our space project airdevices list device already has the variant in its internal variant list, if not, add it.
                        if (instance != null && !VariantExistsInList(listAirDevice, instance, handle, true))
                            listAirDevice.Variants.Add(device.Variants.FirstOrDefault(v => v.ID == instance.VariantId));
                    }
                    else if (customerData.SupportMcDatabaseProducts)
                    {
                        HandleMcDatabaseProduct(handle, ref project, activeSpaceIndex);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the device has a variant with the instance's VariantId. Failing that,
        /// and only when compareProductCodes is true, it reads the part's product code and looks
        /// for a variant that lists it. The first such variant becomes the instance's VariantId,
        /// which changes the instance as a side effect.
        /// </summary>
        private bool VariantExistsInList(AirDevice device, AirDeviceInstance instance, string handle, bool compareProductCodes = false)
        {
            if (device.Variants.Find(v => v?.ID == instance.VariantId) != null)
                return true;

            if (!compareProductCodes)
                return false;

            string productCode = magiCom.GetPartAttribute<string>(handle, "/part/productcode");
            foreach (AirDeviceVariant variant in device.Variants)
            {
                if (variant.ProductCodes.Find(code => code.Value == productCode) != null)
                {
                    instance.VariantId = variant.ID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a product from the part through the ventilation service and always uses its first
        /// variant. For a device already in the project, that variant is added to it if its ID is
        /// missing, but the instance is still built from the newly returned product.
        /// </summary>
        private void HandleMcDatabaseProduct(string handle, ref SpaceProject project, int activeSpaceIndex)
        {
            AirDevice product = ventilationService.HandleMcDatabaseProduct(handle, false);
            if (product != null)
            {
                ProductInstance instance = null;
                AirDevice device = project.AirDevices.Find(airDevice => airDevice.ID == product.ID);
                if (device == null)
                {
                    project.AirDevices.Add(product);
                    instance = CreateProductInstance(handle, product, product.Variants[0]);
                }
                else
                {
                    AirDeviceVariant newVariant = product.Variants[0];
                    if (!device.Variants.Exists(variant => variant.ID == newVariant.ID))
                        device.Variants.Add(newVariant);

                    instance = CreateProductInstance(handle, product, newVariant);
                }

                if (instance != null)
                    project.SpaceList[activeSpaceIndex].ProductInstances.Add(instance);
            }
        }

        /// <summary>
        /// Builds an instance only for the listed class names, with both capitalisations accepted.
        /// Any other class returns null, and callers then skip the part. After the switch, the
        /// position, direction, normal, user code, system, airflow, pressure drop and additional
        /// properties are read from the part and its xrecords.
        /// </summary>
        private AirDeviceInstance CreateProductInstance(string handle, AirDevice airDevice, AirDeviceVariant variant)
        {
            Bricscad.ApplicationServices.Document acadDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            
            AirDeviceInstance productInstance = null;
            switch (airDevice.Class)
            {
                case "dSupplyType":
                case "dExtractType":
                case "dExhaustType":
                case "dOutdoorType":
                case "dFlowDamperType":
                case "dFlowdamperType":
                case "dFireDamperType":
                case "dFiredamperType":
                case "dSilencerType":
                    productInstance = new AirDeviceInstance
                    {
                        Id = handle,
                        FamilyId = airDevice.ID,
                        Operation = ProductInstance.OperationType.ADDED,
                        Deleted = false,
                        VariantId = variant.ID,
                    };
                    break;
                case "CoolingBeamType":
                case "CoolingbeamType":
                    ClimateBeamInstance climateBeam = new ClimateBeamInstance
                    {
                        Id = handle,
                        FamilyId = airDevice.ID,
                        Operation = ProductInstance.OperationType.ADDED,
                        Deleted = false,
                        VariantId = variant.ID,
                    };

                    // Power attributes that cannot be read are ignored, so the powers keep their
                    // defaults.
                    try
                    {
                        climateBeam.CoolingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/cooling/p/w");
                        climateBeam.HeatingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/heating/p/w");
                    }
                    catch (Exception)
                    {
                    }

                    AcadHandlesList partList = magiCom.GetPackagePartList(climateBeam.Id);
                    foreach (string partHandle in partList)
                    {
                        // Only piping heating and cooling systems are searched here, and the list
                        // is fetched again for each package part.
                        var systems = CADSystemsService.GetPipingHeatingAndCoolingSystems();
                        string systemId = magiCom.GetPartAttribute<string>(partHandle, "/part/system/id");
                        BelviLixProjectSystem pipingSystem = systems.Find(sys => sys.ID == systemId);

                        // As in UpdateDevice, equal temperatures assign neither system. A later
                        // part whose system has the same temperature order overwrites an earlier
                        // one.
                        if (pipingSystem != null && pipingSystem.SystemTypeID == MagiDefines.EWA_SystemType.HEATING_COOLING)
                        {
                            //Compare the system temperatures to know if it is heating or cooling.
                            if (pipingSystem.Temp1 > pipingSystem.Temp2)
                                climateBeam.HeatingSystem = pipingSystem;
                            else if (pipingSystem.Temp1 < pipingSystem.Temp2)
                                climateBeam.CoolingSystem = pipingSystem;
                        }
                    }
                    productInstance = climateBeam;
                    break;
            }

            if (productInstance != null)
            {
                productInstance.Position = magiCom.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
                // The position is converted with TransformByUCS, the direction with
                // TransformByUCSInverse, and the normal is not transformed.
                productInstance.Position = ACADUtils.TransformByUCS(productInstance.Position);

                Vector3D dir = magiCom.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");
                dir = ACADUtils.TransformByUCSInverse(dir);

                // The direction is rounded to four decimals, so 0.70710678 becomes 0.7071.
                productInstance.Direction = new Point3D(System.Math.Round(dir.X, 4), System.Math.Round(dir.Y, 4), System.Math.Round(dir.Z, 4));
                
                productInstance.Normal = magiCom.GetPartAttribute<Point3D>(handle, "/part/normal/wcs");
                productInstance.Normal = new Point3D(System.Math.Round(productInstance.Normal.X, 4), System.Math.Round(productInstance.Normal.Y, 4), System.Math.Round(productInstance.Normal.Z, 4));

                productInstance.UserCode = magiCom.GetPartAttribute<string>(handle, "/part/usercode");

                try
                {
                    // If either read throws, the remaining values keep their defaults. A failed
                    // airflow read also skips the pressure drop read.
                    productInstance.AirFlow = magiCom.GetPartAttribute<double>(handle, "/part/qv_sizingflow/ls");
                    productInstance.PressureDrop = magiCom.GetPartAttribute<double>(handle, "/part/dptot_sizingflow/pa");
                }
                catch (Exception)
                {
                }

                // A pressure drop of zero or below falls back first to the "_pdrop" xrecord and
                // then to the variant's value.
                if(productInstance.PressureDrop <= 0)
                {
                    //Check if there is existing pressure drop value in xdata.
                    string pressurdropVariable = CustomerData.CustomerSpecificData.XRecordVariableName + "_pdrop";
                    string xdataPressDropValue = XDataUtils.GetXrecord(handle, CustomerData.CustomerSpecificData.XRecordApplicationName, pressurdropVariable);

                    if (!string.IsNullOrEmpty(xdataPressDropValue))
                    {
                        productInstance.PressureDrop = Convert.ToDouble(xdataPressDropValue);
                    }
                    else
                    {
                        productInstance.PressureDrop = variant.PressureDrop;
                    }
                }

                try
                {
                    string additionalPropsVariable = CustomerData.CustomerSpecificData.XRecordVariableName + "_additionalProps";
                    string xdataValue = XDataUtils.GetXrecord(handle, CustomerData.CustomerSpecificData.XRecordApplicationName, additionalPropsVariable);

                    if (!string.IsNullOrEmpty(xdataValue))
                        productInstance.AdditionalProperties = XmlSerializeUtils.DeserializeObject<List<KeyValueItem>>(xdataValue);

                    // An empty or missing xrecord list falls back to the variant's additional
                    // properties. Deserialization errors are swallowed by the empty catch.
                    if (productInstance.AdditionalProperties == null || productInstance.AdditionalProperties.Count == 0)
                    {
                        productInstance.AdditionalProperties = variant.AdditionalProperties;
                    }
                }
                catch (Exception)
                {

                }

                productInstance.SystemId = magiCom.GetPartAttribute<string>(handle, "/part/system/id");
                productInstance.UserCode = magiCom.GetPartAttribute<string>(handle, "/part/usercode");
            }

            return productInstance;
        }

        // Filter out package child part handles. These handles are removed from collection since we want to get only main part handles from collection, e.g ventilation elements.
        private List<string> FilterOutSubPartHandles(List<string> productHandles)
        {
            List<string> subPartHandles = new List<string>();

            foreach (string handle in productHandles)
            {
                AcadHandlesList partList = magiCom.GetPackagePartList(handle);
                foreach (string partHandle in partList)
                {
                    subPartHandles.Add(partHandle);
                }
            }

            subPartHandles.ForEach(handle => productHandles.Remove(handle));

            return productHandles;
        }
    }
}
