/*
 * Inserts ventilation products such as air terminals, fan coils, climate beams, dampers, silencers
 * and roof hood packages into the active CAD drawing through the BelviLix COM wrapper, and reads
 * them back as plugin models. An insert first builds a temporary product database for the device.
 * It then either shows the insert dialog and places the part with a jig, or installs it through a
 * database-connected command, or runs a command-line install, and it writes the device as XML into
 * an xrecord on the created parts. Reading goes the other way: a picked part's xrecord is
 * deserialized, or, when it has none, the part's attributes are mapped onto a new model. The
 * qpdManager field is shared by the database helpers, and a fan picked for update leaves its
 * handle behind so that the next database-connected insert erases it first.
 */
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.CAD.Drainage;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;
using Teigha.DatabaseServices;
using CadApplication = Bricscad.ApplicationServices.Application;
using Editor = Bricscad.EditorInput.Editor;
using Objectid = Teigha.DatabaseServices.ObjectId;
using Vector3d = Teigha.Geometry.Vector3d;

namespace BelviLix.Plugins.CAD.Ventilation
{
    /// <summary>
    /// One instance keeps state between calls, so a fan selection for update and the insert that
    /// replaces it must go through the same instance.
    /// </summary>
    public class VentilationCADService : VentilationService
    {
        /// <summary>
        /// Fetched once in the constructor and used for every part attribute read, attribute write,
        /// part creation and erase in this class.
        /// </summary>
        MagiComUtils magiCom;
        /// <summary>
        /// Replaced by CreateTempDatabase on each single-device insert and by
        /// InsertAirDevicePackage on each package insert; DeleteTempDatabase, CreateAirDevice,
        /// CreateCombinationDevice and the roof inlet service all act on whichever manager was
        /// assigned last.
        /// </summary>
        QPDManager qpdManager;

        /// <summary>
        /// Must be set by the caller before HandleMcDatabaseProduct is used; while it is null that
        /// method shows a message and returns null instead of building a model.
        /// </summary>
        public VentilationConnectionModule ConnectionModule { get; set; } = null;

        /// <summary>
        /// Written by SelectDuctFanForUpdate only after the picked fan passes all its checks, then
        /// consumed and cleared by RemovePart at the start of a database-connected insert, so a
        /// picked fan is erased at most once.
        /// </summary>
        string ProductToBeRemovedHandle { get; set; } = null;

        public VentilationCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        /// <summary>
        /// Maps the dialog flag onto an insert mode: true selects AnyMode, which shows the insert
        /// view, and false selects the legacy mode, which lands in the final else branch below
        /// because that branch handles every mode other than AnyMode and
        /// InstallAsDeviceWithDbConnection.
        /// </summary>
        public override string InsertAirDevice(AirDevice airDevice, bool showInsertView, object viewConfig = null, List<BelviLixProjectSystem> preSelectedSystems = null, bool oneInstanceOnly = false)
        {
            return InsertAirDevice(airDevice, showInsertView ? InsertMode.AnyMode : InsertMode.LegacyModeWithDbConnection, viewConfig, preSelectedSystems);
        }

        /// <summary>
        /// Builds the temporary database, then branches on the mode and returns a product code
        /// string. It returns null when the jig ends without a kept placement or the dialog is
        /// closed without confirming, and an empty string when creation fails or the project
        /// product list is full. Every exception is caught and shown in a message box, after which
        /// whatever product code was set so far, usually null, is returned.
        /// </summary>
        public override string InsertAirDevice(AirDevice airDevice, InsertMode insertMode, object viewConfig = null, List<BelviLixProjectSystem> preSelectedSystems = null)
        {
            string productCode = null;
            try
            {
                // The customer settings supply the xrecord application and variable names, used
                // both for the device XML on parts and for the document property that remembers
                // the last height.
                var customer = CustomerData.CustomerSpecificData;

                // Passed by ref so that the database helpers can hand back an updated device;
                // later steps read QpdTempFileName from it for the project add and for deletion.
                CreateTempDatabase(ref airDevice);
                var settings = PlatformSettings.Get();

                // Only AnyMode shows the dialog and the jig; the other modes skip the last-height
                // lookup entirely.
                if (insertMode == InsertMode.AnyMode)
                {
                    // The document keeps plugin metadata as XML in a custom document property.
                    // When it is present, its last used height pre-fills the selected variant's
                    // offset, so consecutive inserts default to the same level; a stored height of
                    // zero or less leaves the variant's own offset unchanged.
                    var metadataFromXMLPlugin = XDataUtils.GetDataFromCustomDocProperties(customer.XRecordVariableName);
                    if (!string.IsNullOrEmpty(metadataFromXMLPlugin))
                    {
                        var plugin = XmlSerializeUtils.DeserializeObject<PluginMetaData>(metadataFromXMLPlugin);
                        if (plugin.LastUsedHeightLevel > 0)
                        {
                            airDevice.GetSelectedVariant().Offset = plugin.LastUsedHeightLevel;
                        }
                    }

                    // When the dialog returns false nothing is inserted; the method still deletes
                    // the temporary database and returns null.
                    if (ShowInsertProductsView(airDevice, settings, preSelectedSystems, (InsertProductsViewConfig)viewConfig))
                    {
                        string variantProductCode = airDevice.GetSelectedVariantUserCode();
                        // Registers the product in the project from the temporary database file
                        // before any part is created; only the error code -1070 is handled here,
                        // and any other result carries on to part creation.
                        var err = magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class, variantProductCode, airDevice.ID, null, out var additionToDbErrorMessage);
                        if (err == -1070)
                        {
                            MessageBox.Show("Failed to add the product. BelviLix project product list is full.", CustomerData.CustomerSpecificData.ApplicationName);
                            return string.Empty;
                        }

                        // partHandles collects the main part and its package members, so that the
                        // jig moves them together and an erase removes all of them.
                        var variant = airDevice.GetSelectedVariant();
                        AcadHandlesList partHandles = new AcadHandlesList();
                        var part = string.Empty;
                        string attributesJson = string.Empty;
                        // Counts the fan coil packages the user kept; it decides whether the fan
                        // coil branch returns null, when none was kept, or the full product code.
                        var errorCount = 0;
                        // Fan coils are placed in a loop. Each pass creates a fresh part with its
                        // drainage connectors, bundles them into a package and jigs it. A
                        // ManualSelection result keeps the package, tags it with the device XML
                        // and starts the next copy; any other result erases the pending package
                        // and ends the insert. For example, keeping two copies and then ending the
                        // jig leaves the counter at 2 and returns the product code. This branch
                        // always leaves the method from inside the loop, so the shared xrecord,
                        // metadata and pressure-drop steps below never run for fan coils.
                        if (airDevice is FanCoil fanCoil)
                        {
                            var fanCoilVariant = fanCoil.GetSelectedVariant() as FanCoilVariant;
                            if (fanCoilVariant == null) throw new Exception("Incorrect fan coil variant.");

                            // The offset is a point straight above the origin at the variant
                            // height, transformed to the UCS; an offset of 2700 gives (0, 0, 2700)
                            // before transformation. The same point is the jig's start point and
                            // the base for the drainage connectors.
                            var offsetVectorUcs = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, fanCoilVariant.Offset));

                            var result = JigglerUtils.JigglingResult.ManualSelection; //Initialized to trigger first while
                            while (result == JigglerUtils.JigglingResult.ManualSelection)
                            {
                                //Send the system id of last inserted system to BelviLix
                                string supplySystemId = !fanCoilVariant.HasCoolingFeature() ? fanCoilVariant.HeatingSupplySystem.ID : fanCoilVariant.CoolingSupplySystem.ID;
                                // Cooling or heating supply systems that are not set are passed as
                                // "-1". The direction is the UCS-transformed X axis and the normal
                                // is the world Z axis.
                                part = magiCom.CreateFanCoil(fanCoil.Class, variantProductCode, fanCoil.ID, fanCoil.GetSelectedVariantId(),
                                                             supplySystemId, offsetVectorUcs,
                                                             ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)),
                                                             new Vector3D(0, 0, 1), fanCoilVariant.CoolingSupplySystem == null ? "-1" : fanCoilVariant.CoolingSupplySystem.ID, fanCoilVariant.CoolingPower,
                                                             fanCoilVariant.HeatingSupplySystem == null ? "-1" : fanCoilVariant.HeatingSupplySystem.ID, fanCoilVariant.HeatingPower,
                                                             fanCoilVariant.AirFlow, fanCoilVariant.SystemId,
                                                             "", "", "", "");
                                // A null handle aborts through the outer catch, which shows the
                                // message and returns the product code, still null at this point.
                                if (part == null) throw new Exception("Fan coil product creation failed.");

                                // The package member list is read first and the main part
                                // appended, so the handle list holds both the members and the part
                                // itself.
                                partHandles = magiCom.GetPackagePartList(part);
                                partHandles.Add(part);

                                // Drainage connectors are created against the new part from the
                                // fan coil's model stream, geometry parameters and offset point;
                                // any handles returned join the package so they move and erase
                                // with it.
                                var drainageCADService = new DrainageCADService();
                                List<string> drainageParts = drainageCADService.CreateDrainageConnectors(part, fanCoilVariant.DrainageSystemId, fanCoil.GetModelStream(), fanCoilVariant.GeometryModelParams, offsetVectorUcs);
                                if (drainageParts != null && drainageParts.Any())
                                {
                                    foreach (string drainagePart in drainageParts)
                                        partHandles.Add(drainagePart);
                                }

                                // The group is bundled into a product package before the jig, so
                                // the jig receives the complete handle list including the drainage
                                // parts.
                                magiCom.CreateProductPackage(part, partHandles, "All", "Show", "Main", "");
                                result = JigglerUtils.Jigg(partHandles, offsetVectorUcs, fanCoilVariant.Offset);
                                if (result == JigglerUtils.JigglingResult.ManualSelection)
                                {
                                    errorCount++;
                                    // The xrecord carries the serialized fan coil, which
                                    // GetAirDevice later reads back to rebuild the model from the
                                    // drawing.
                                    XDataUtils.SetXrecord(part, CustomerData.CustomerSpecificData.XRecordApplicationName, CustomerData.CustomerSpecificData.XRecordVariableName, XmlSerializeUtils.SerializeObject(fanCoil));
                                }
                                else
                                {
                                    // Only the package created in this last pass is erased;
                                    // packages kept in earlier passes stay in the drawing.
                                    magiCom.ErasePart(partHandles);
                                    // Returns null when no copy was kept and the product code for
                                    // all areas otherwise.
                                    return errorCount == 0 ? null : fanCoilVariant.GetProductCodeAll();
                                }
                            }
                        }
                        else if (airDevice is ClimateBeam climateBeam)
                        {
                            // Climate beams are created once at the UCS-transformed variant
                            // height, jigged, and then moved so that their final Z equals the
                            // variant offset.
                            var offsetVectorUcs = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, variant.Offset));
                            var climateBeamVariant = (ClimateBeamVariant)variant;

                            var directionVectorUcs = ACADUtils.TransformByUCS(new Vector3D(1, 0, 0));
                            var normalVectorUcs = new Vector3D(0, 0, 1);
                            // Cooling and heating supply systems that are not set are passed as
                            // "-1", together with their powers and the variant's air flow and
                            // system.
                            part = magiCom.CreateClimateBeam(climateBeam.Class, variantProductCode, climateBeam.ID, airDevice.GetSelectedVariantId(), variant.SystemId, offsetVectorUcs,
                                directionVectorUcs, normalVectorUcs, variant.AirFlow,
                                climateBeamVariant.CoolingSupplySystem != null ? climateBeamVariant.CoolingSupplySystem.ID : "-1", climateBeamVariant.CoolingPower,
                                climateBeamVariant.HeatingSupplySystem != null ? climateBeamVariant.HeatingSupplySystem.ID : "-1", climateBeamVariant.HeatingPower);

                            // Unlike the fan coil path, a failed creation here shows a message and
                            // returns an empty string instead of throwing.
                            if (string.IsNullOrEmpty(part))
                            {
                                MessageBox.Show("Product creation failed.", CustomerData.CustomerSpecificData.ApplicationName);
                                return string.Empty;
                            }
                            partHandles = magiCom.GetPackagePartList(part);
                            partHandles.Add(part);

                            //Jigging must be done after the partHandles are initialized.
                            if (JigglerUtils.Jigg(partHandles, offsetVectorUcs, null) != JigglerUtils.JigglingResult.ManualSelection)
                            {
                                // On any jig result other than ManualSelection, the part and its
                                // package members are erased and the temporary database is deleted
                                // before null is returned.
                                magiCom.ErasePart(partHandles);
                                DeleteTempDatabase(airDevice);
                                return null;
                            }

                            attributesJson = XmlSerializeUtils.SerializeObject(climateBeam);
                            // After the jig, the part's real world position is read back and a
                            // target point is built with the same X and Y but with Z set to the
                            // variant offset; moving from one to the other with direction and
                            // normal unchanged fixes the elevation. A part placed at (5000, 3000,
                            // 0) with an offset of 2700 ends at (5000, 3000, 2700).
                            offsetVectorUcs = magiCom.GetPartAttribute<Point3D>(part, "/part/position/wcs");
                            Point3D endPoint = new Point3D(offsetVectorUcs.X, offsetVectorUcs.Y, variant.Offset);
                            magiCom.MovePart(new AcadHandlesList(part), offsetVectorUcs, directionVectorUcs, normalVectorUcs, endPoint, directionVectorUcs, normalVectorUcs);
                        }
                        else if (airDevice is FlowDamper)
                        {
                            // Flow dampers and silencers are inserted by running an editor
                            // command. The last object id is captured first, so that the handle
                            // search only looks at objects created after it.
                            ObjectId entityObjectId = ACADUtils.GetLastObjectId();
                            Editor ed = CadApplication.DocumentManager.MdiActiveDocument.Editor;
                            ed.Command("FLOWDAMPERX", airDevice.ID, variant.UserCode);
                            // The new part is found by its variant user code and QPD class, and
                            // the device XML to store on it is serialized through the damper type.
                            part = GetHandleOfInsertedProduct(entityObjectId, airDevice, variant.UserCode);
                            attributesJson = XmlSerializeUtils.SerializeObject((FlowDamper)airDevice);
                        }
                        else if (airDevice is Silencer)
                        {
                            // Same pattern as the flow damper branch, using the silencer command
                            // and a Silencer cast for the XML.
                            ObjectId entityObjectId = ACADUtils.GetLastObjectId();
                            Editor ed = CadApplication.DocumentManager.MdiActiveDocument.Editor;
                            ed.Command("SILENCERX", airDevice.ID, variant.UserCode);
                            part = GetHandleOfInsertedProduct(entityObjectId, airDevice, variant.UserCode);
                            attributesJson = XmlSerializeUtils.SerializeObject((Silencer)airDevice);
                        }
                        else
                        {
                            // Generic air terminal devices are created with the CL geometry model
                            // parameter of the variant. After creation the optional 2D symbol is
                            // set, the part is jigged, and then it is moved to the variant height
                            // as for climate beams.
                            Vector3D directionVectorUcs = ACADUtils.TransformByUCS(new Vector3D(1, 0, 0));
                            Vector3D normalVectorUcs = new Vector3D(0, 0, 1);
                            short CL = 0;
                            variant.GetGeometryModelParameterValue("CL", out CL);
                            var offsetVectorUcs = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, variant.Offset));

                            // The device type define passed to creation is looked up from the QPD
                            // class name; the system, the offset point, both vectors and the air
                            // flow come from the selected variant and the UCS.
                            part = magiCom.CreateAirTerminalDevice(airDevice.Class, variantProductCode, airDevice.ID, airDevice.GetSelectedVariantId(),
                                MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class), variant.SystemId, offsetVectorUcs,
                                directionVectorUcs, normalVectorUcs, variant.AirFlow, 90, CL);

                            if (string.IsNullOrEmpty(part))
                            {
                                MessageBox.Show("Product creation failed.", CustomerData.CustomerSpecificData.ApplicationName);
                                return string.Empty;
                            }
                            
                            //Add 2d symbol
                            if (!string.IsNullOrEmpty(airDevice.Symbol2D.Id))
                                Set2DSymbolForProduct(airDevice, part);
                            
                            // Only the single part handle is jigged here; unlike the climate beam
                            // branch, no package member list is read.
                            partHandles.Add(part);

                            //Jigging must be done after the partHandles are initialized.
                            if (JigglerUtils.Jigg(partHandles, offsetVectorUcs, null) != JigglerUtils.JigglingResult.ManualSelection)
                            {
                                magiCom.ErasePart(partHandles);
                                DeleteTempDatabase(airDevice);
                                return null;
                            }

                            attributesJson = XmlSerializeUtils.SerializeObject(airDevice);
                            offsetVectorUcs = magiCom.GetPartAttribute<Point3D>(part, "/part/position/wcs");
                            var endPoint = new Point3D(offsetVectorUcs.X, offsetVectorUcs.Y, variant.Offset);
                            magiCom.MovePart(new AcadHandlesList(part), offsetVectorUcs, directionVectorUcs, normalVectorUcs, endPoint, directionVectorUcs, normalVectorUcs);
                        }

                        // Every branch that reaches this point tags its part with the device XML,
                        // so that GetAirDevice and SelectDuctFanForUpdate can later rebuild the
                        // model from the drawing.
                        XDataUtils.SetXrecord(part, CustomerData.CustomerSpecificData.XRecordApplicationName,
                                        CustomerData.CustomerSpecificData.XRecordVariableName,
                                        attributesJson);
                        // The chosen height is written back into the document property read at the
                        // start of AnyMode, which makes it the default for the next insert in this
                        // document.
                        customer.PluginMetaData.LastUsedHeightLevel = variant.Offset;
                        var pluginMetaDataJson = XmlSerializeUtils.SerializeObject(customer.PluginMetaData);
                        XDataUtils.SaveDataToCustomDocProperties(customer.XRecordVariableName, pluginMetaDataJson);

                        // The return value for AnyMode is the selected variant's product code for
                        // all areas.
                        productCode = airDevice.GetSelectedVariantProductCodeAll();

                        // The lock is applied only when a part handle exists; the flag is set to 1
                        // and the variant's pressure drop is written as the target in pascals.
                        if (!string.IsNullOrEmpty(part) && variant.LockDp)
                        {
                            magiCom.SetPartAttribute<double>(part, "/internal/part/locked/dp", 1);
                            magiCom.SetPartAttribute<double>(part, "/part/dp_set/pa", variant.PressureDrop);
                        }
                    }
                }
                else if (insertMode == InsertMode.InstallAsDeviceWithDbConnection)
                {
                    // A fan picked earlier by SelectDuctFanForUpdate is erased first, so this mode
                    // replaces it with the new product.
                    RemovePart();
                    // The database-connected install runs only when IsBelviLixLoaded reports true
                    // for this argument; otherwise the product is converted to DXF and installed
                    // from that file.
                    if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(2022_0000))
                    {
                        // Taken before the install, so that only objects created by the install
                        // are searched for the new handles.
                        ObjectId lastObjectIdBeforeInstall = ACADUtils.GetLastObjectId();
                        McCadClient.CLI.AcadCommand.BelviLixInstallProduct(airDevice, false);

                        // One install can produce several parts, each whose product key equals a
                        // variant ID, and every one of them gets the xrecord and additional
                        // properties.
                        var insertedProductVariantHandles = GetHandlesOfInsertedProductVariants(airDevice, lastObjectIdBeforeInstall);
                        foreach (var handle in insertedProductVariantHandles)
                        {
                            var customerData = CustomerData.CustomerSpecificData;
                            if (!string.IsNullOrEmpty(customerData.XRecordApplicationName) && !string.IsNullOrEmpty(customerData.XRecordVariableName))
                            {
                                // Fans are stored as their original XML when that is present and
                                // as a Fan serialization otherwise; every other device uses the
                                // general product serializer.
                                var data = BelviLix.Plugins.Utils.SerializeProductToXml(airDevice);
                                if (airDevice.IsFanType())
                                {
                                    var origData = ((Fan)airDevice).OriginalData;
                                    if (origData != null && !string.IsNullOrEmpty(origData))
                                    {
                                        data = origData;
                                    }
                                    else
                                    {
                                        data = XmlSerializeUtils.SerializeObject((Fan)airDevice);
                                    }
                                }
                                // The xrecord and pressure-drop lock are written only when both
                                // customer xrecord names are set.
                                XDataUtils.SetXrecord(handle, customerData.XRecordApplicationName,
                               customerData.XRecordVariableName,
                               data);

                                var variant = airDevice.GetSelectedVariant();
                                if (variant.LockDp)
                                {
                                    // A locked pressure drop sets the lock flag to 1 and stores
                                    // the target in pascals, as in the AnyMode path.
                                    magiCom.SetPartAttribute<double>(handle, "/internal/part/locked/dp", 1);
                                    magiCom.SetPartAttribute<double>(handle, "/part/dp_set/pa", variant.PressureDrop);
                                }
                            }
                            // Additional properties and, for fans, the description are written to
                            // all collected handles.
                            SetAdditionalProperties(insertedProductVariantHandles, airDevice);
                        }
                    }
                    else
                    {
                        // The DXF path writes no xrecord here; the device XML goes to the install
                        // service instead.
                        InstallAsDxf(airDevice);
                    }

                    // This mode returns the product code of the device, not that of the selected
                    // variant.
                    productCode = airDevice.GetProductCodeAll();
                }
                else
                {
                    // Every remaining mode, including the legacy one, goes through the
                    // command-line insert.
                    productCode = McCommandLineInsert(airDevice);
                }

                // Removes the temporary database file once the selected mode has finished without
                // throwing.
                DeleteTempDatabase(airDevice);
            }
            catch (Exception e)
            {
                // Errors from all modes, including the empty-message exception thrown by
                // McCommandLineInsert, end here as a single message box.
                System.Windows.MessageBox.Show($"Cannot insert device to BelviLix project.{Environment.NewLine}{e.Message}", "Air device insert operation",
                                               MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return productCode;
        }


        /// <summary>
        /// Install product by creating dxf and installing it in McCad
        /// </summary>
        /// <param name="airDevice"></param>
        public void InstallAsDxf(AirDevice airDevice)
        {
            // Nothing is reported back: the caller cannot tell whether the conversion or the
            // install succeeded.
            try
            {
                // create dxf
                string dxfFileName = $"{Guid.NewGuid().ToString("N").Substring(0, 8)}.dxf";
                // The DXF gets a random eight-character name taken from a GUID, such as
                // "3f2a9c1b.dxf", and lives in the application's temp folder, so repeated installs
                // write different files.
                string tempDxfPath = CustomerData.CustomerSpecificData.GetApplicationTempFilePath(dxfFileName);
                // The geometry comes from the device's model stream evaluated with the selected
                // variant's geometry parameters.
                var qmodelService = new QmodelService(airDevice.GetModelStream(), airDevice.GetSelectedVariant().GeometryModelParams);
                qmodelService.ConvertQmodelToDxf(tempDxfPath);

                // Fans are serialized through a Fan cast and every other device as AirDevice.
                var xmlData = airDevice.IsFanType()
                    ? XmlSerializeUtils.SerializeObject((Fan)airDevice)
                    : XmlSerializeUtils.SerializeObject(airDevice);

                // The install service receives both the DXF path and the XML; its message output
                // is not used.
                InstallService installService = new InstallService(tempDxfPath, xmlData);
                installService.InstallDxf(out var installMessage, "", null);
            }
            catch
            {
                // eat the exception
            }
        }

        /// <summary>
        /// Builds a roof hood package either from one device, with an optional roof inlet, or from
        /// an exhaust and outdoor combination, then jigs the whole group at the package height and
        /// optionally writes an info text. It returns the product code set by CreateAirDevice for
        /// the first device created, which is the exhaust device in a combination. The result is an
        /// empty string when creation fails, the device count is neither 1 nor 2, or the jig ends
        /// without ManualSelection.
        /// </summary>
        public override string InsertAirDevicePackage(AirDevicePackage package)
        {
            AcadHandlesList partHandles = new AcadHandlesList();
            var part = string.Empty;
            var variantProductCodeExhaust = string.Empty;
            try
            {
                // A new manager is assigned to the shared field, so the package helpers and the
                // roof inlet service all work on the same database connection.
                qpdManager = new QPDManager();
                CreateAirDevicePackageDatabase(package);

                // Any other device count leaves part empty, which the check below turns into an
                // exception and an empty return.
                switch (package.Devices.Count)
                {
                    case 1:
                        part = CreateAirDevice(package, package.Devices.First(), ref variantProductCodeExhaust);
                        if (string.IsNullOrEmpty(part))
                            break;
                        partHandles.Add(part);
                        if (package.IncludesRoofInlet)
                        {
                            // The roof inlet service receives this service and the shared manager,
                            // and appends its parts to the handle list.
                            var roofInletService = new RoofInletService(qpdManager, this);
                            roofInletService.CreateRoofInlet(package, part, ref partHandles);
                        }
                        break;
                    case 2:
                        part = CreateCombinationDevice(package, ref partHandles, ref variantProductCodeExhaust);
                        break;
                }

                if (string.IsNullOrEmpty(part))
                    throw new Exception("Roof hood creation failed");

                //position at wcs origin, rotated and movend afterwards
                magiCom.CreateProductPackage(part, partHandles, "All", "Hide", "All", string.Empty);
                // The jig starts at the UCS point at the package height, and the same height is
                // passed as its elevation argument.
                var result = JigglerUtils.Jigg(partHandles, ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, package.HeightLevel)), package.HeightLevel);
                if (result != JigglerUtils.JigglingResult.ManualSelection)
                {
                    magiCom.ErasePart(partHandles);
                    return string.Empty;
                }

                // The info text is created only after a kept placement, so it is based on the
                // part's final position and direction.
                if (package.CreateInfoText)
                    CreateInfoTextForAirDevicePackage(package, part);

                // The shared manager is closed only after a successful placement.
                qpdManager.CloseDatabase();
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return variantProductCodeExhaust;
        }

        /// <summary>
        /// Returns the plugin model for one picked part: a single preselected object is used
        /// directly, otherwise the user is prompted. The part's xrecord is deserialized, and when
        /// it has none and the customer supports database products the model is built from part
        /// attributes instead. cancelled is set only when the prompt was cancelled, preSelected
        /// only on the preselection path, and any exception yields null.
        /// </summary>
        public override AirDevice GetAirDevice(out bool cancelled, out bool preSelected, string userPrompt = "Select product")
        {
            cancelled = false;
            preSelected = false;

            try
            {
                CustomerData customer = CustomerData.CustomerSpecificData;
                if (ACADUtils.SingleObjectSelected(out string objectHandle))
                {
                    preSelected = true;

                    // A preselected object with an empty handle falls through to the final null.
                    if (!string.IsNullOrEmpty(objectHandle))
                    {
                        var objectData = XDataUtils.GetXrecord(objectHandle, customer.XRecordApplicationName, customer.XRecordVariableName);

                        // Parts without plugin XML are mapped from their BelviLix attributes only
                        // when the customer allows database products; otherwise the empty XML goes
                        // to the deserializer.
                        if (string.IsNullOrEmpty(objectData) && customer.SupportMcDatabaseProducts)
                            return HandleMcDatabaseProduct(objectHandle);

                        return SerializeAndReadAirDevice(objectData, objectHandle);
                    }
                }
                else
                {
                    var cancelledValue = SelectObjectsRetVal.Ok;
                    AcadHandlesList ahList = ACADUtils.SelectObjects(userPrompt, ref cancelledValue, true);

                    if (cancelledValue == SelectObjectsRetVal.Cancelled)
                        cancelled = true;

                    if (cancelledValue == SelectObjectsRetVal.Ok && ahList.Any())
                    {
                        objectHandle = ahList.First();
                        var xmlPluginData = XDataUtils.GetXrecord(objectHandle, customer.XRecordApplicationName, customer.XRecordVariableName);

                        if (string.IsNullOrEmpty(xmlPluginData) && customer.SupportMcDatabaseProducts)
                            return HandleMcDatabaseProduct(objectHandle);

                        var airDevice = SerializeAndReadAirDevice(xmlPluginData, objectHandle);

                        // Extra properties live in a second xrecord under the variable name plus
                        // "_additionalProps", such as "PluginData_additionalProps" for a variable
                        // named "PluginData"; they are read only on the prompted path, not for
                        // preselected objects.
                        var metadataAdditionalProps = CustomerData.CustomerSpecificData.XRecordVariableName + "_additionalProps";
                        var metadataAdditionalPropsXrecord = XDataUtils.GetXrecord(
                            objectHandle,
                            CustomerData.CustomerSpecificData.XRecordApplicationName,
                            metadataAdditionalProps);
                        if (!string.IsNullOrEmpty(metadataAdditionalPropsXrecord))
                        {
                            var selectedVariant = airDevice.GetSelectedVariant();
                            if (selectedVariant != null)
                            {
                                selectedVariant.AdditionalProperties = XmlSerializeUtils.DeserializeObject<List<KeyValueItem>>(metadataAdditionalPropsXrecord);
                            }
                        }

                        return airDevice;
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Handle a product that was selected only from BelviLix DeviceBase
        /// </summary>
        /// <param name="handle">Handle of the product</param>
        /// <returns>AirDevice object for the product</returns>
        public AirDevice HandleMcDatabaseProduct(string handle, bool readWorkingPoints = true)
        {
            // The part's manufacturer and QPD class decide whether the plugin can model it; an
            // unsupported combination returns null.
            string mf = magiCom.GetPartAttribute<string>(handle, "/part/product/manufacturer");
            string cl = magiCom.GetPartAttribute<string>(handle, "/part/qpdclass/name");
            var customerData = CustomerData.CustomerSpecificData;
            if (customerData.IsDBProductSupportedByPlugin(mf, cl))
            {
                AirDevice airDevice = null;
                AirDeviceVariant airDeviceVariant = null;

                //On 2023 versions of BelviLix, there was a typo in product type names, fixed the wrong type name.
                if (cl == "CoolingbeamType") cl = "CoolingBeamType";

                int recordType = QPDManager.MagiQpdSrvClassId(cl);

                string partKey = magiCom.GetPartAttribute<string>(handle, "/part/productkey");

                // Checked after the class lookups, so the message appears only for parts the
                // plugin supports.
                if (ConnectionModule == null)
                {
                    System.Windows.MessageBox.Show("Connection module object is null.", CustomerData.CustomerSpecificData.ApplicationName);
                    return null;
                }

                // Supply, extract, exhaust and outdoor classes become plain air devices, cooling
                // beam classes a climate beam, and flow damper classes a flow damper; any other
                // class leaves the device null, and the method returns null.
                switch (cl)
                {
                    case "dSupplyType":
                    case "dExtractType":
                    case "dExhaustType":
                    case "dOutdoorType":
                        airDevice = new AirDevice();
                        airDeviceVariant = new AirDeviceVariant();
                        break;
                    case "CoolingBeamType":
                    case "CoolingbeamType":
                        airDevice = new ClimateBeam();
                        var climateBeamVariant = new ClimateBeamVariant();
                        // Each power attribute is read in its own try, so a missing one leaves
                        // only that value at its default.
                        if (readWorkingPoints)
                        {
                            try
                            {
                                climateBeamVariant.CoolingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/cooling/p/w");
                            }                            
                            catch (Exception) { }
                            try
                            {
                                climateBeamVariant.HeatingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/heating/p/w");
                            }
                            catch (Exception) { }
                        }
                        //Possible connections are stored in attributes Part[].Connection[].Reference while Part[].Connections[].Type is -1.
                        //No way to dig them out from here.
                        //Possible cooling (HEATINGSECCOOLING) and heating (HEATINGSECHEATING) circuits for the climate beam are stored in McConnections database.
                        //But plugin has no way of knowing them when choosing device from BelviLix.
                        airDeviceVariant = climateBeamVariant;
                        break;
                    case "dFlowDamperType":
                    case "dFlowdamperType":
                        airDevice = new FlowDamper();
                        airDeviceVariant = new AirDeviceVariant();
                        break;
                }
                if (airDevice != null)
                {

                    // The device ID comes from the series ID attribute, and the product code fills
                    // both the manufacturer article number and a single "ALL" area product code.
                    airDevice.ID = magiCom.GetPartAttribute<string>(handle, "/Part/Serie/ID");
                    var productCode = magiCom.GetPartAttribute<string>(handle, "/part/product/productcode");
                    airDevice.ManufArticleNumber = productCode;
                    airDevice.ProductCodes = new List<ProductCode>();
                    airDevice.ProductCodes.Add(new ProductCode() { Area = "ALL", Value = productCode });
                    airDevice.Class = cl;

                    //Get the geometry model id from BelviLix project database for symbols
                    airDevice.GeometryModelID = ReadGeometryModelIdFromMcProject(airDevice.ID, airDevice.Class);

                    airDevice.Variants = new List<AirDeviceVariant>();

                    //Read the variant productcode
                    airDeviceVariant.ID = magiCom.GetPartAttribute<string>(handle, "/part/productkey");
                    // The variant ID is the part's product key, and the variant product code goes
                    // into a single "ALL" area entry, mirroring the device-level code.
                    var variantProductCode = magiCom.GetPartAttribute<string>(handle, "/part/productcode");
                    airDeviceVariant.ProductCodes = new List<ProductCode>();
                    airDeviceVariant.ProductCodes.Add(new ProductCode() { Area = "ALL", Value = variantProductCode });
                    // The geometry model parameters are copied from the part as a raw string.
                    airDeviceVariant.GeometryModelParams = magiCom.GetPartAttribute<string>(handle, "/part/geometry/qmodel/parameters");

                    //Read the airflow
                    if (readWorkingPoints)
                    {
                        // Airopening can have both a PATTERN QPD class dependant attributes. This will set them both and can remain like this.
                        try
                        {
                            // Air flow in l/s and total pressure drop in Pa at sizing flow; if the
                            // air flow read throws, the pressure drop is not read either and both
                            // keep their defaults.
                            airDeviceVariant.AirFlow = magiCom.GetPartAttribute<float>(handle, "/part/qv_sizingflow/ls");
                            airDeviceVariant.PressureDrop = magiCom.GetPartAttribute<float>(handle, "/part/dptot_sizingflow/pa");
                        }
                        catch (Exception) { }
                    }

                    // The returned device always carries exactly one variant.
                    airDevice.Variants.Add(airDeviceVariant);
                    return airDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts silencer to McCad
        /// </summary>
        /// <param name="silencer">Silencer model</param>
        /// <returns></returns>
        public override string InsertSilencer(Silencer silencer)
        {
            // Uses only the first product code of the silencer and the first product code of its
            // first variant to find the device and variant record IDs in the product database.
            var qpd = new QPDManager();
            qpd.OpenDb();

            // An empty record ID means the product code was not found, and this is thrown to the
            // caller; this method has no catch of its own.
            var deviceID = qpd.FindRecordIDWithProductCode(silencer.ProductCodes[0].Value, silencer.Class);

            if (deviceID == string.Empty)
            {
                throw new Exception("Product could not be found from database.");
            }

            var variantID = qpd.FindRecordIDWithProductCode(silencer.Variants[0].ProductCodes[0].Value, silencer.Class, isVariant: true);

            if (variantID == string.Empty)
            {
                throw new Exception("Variant could not be found from database.");
            }

            // The first variant is marked selected and given the found record ID, so later
            // selected-variant lookups resolve to it.
            silencer.Variants[0].Selected = "1";
            silencer.SetSelectedVariantId(variantID);
            silencer.ID = deviceID;

            AirDevice device = silencer;
            // The records are copied into a temporary database file, which the install command
            // receives by name together with the class and device ID.
            qpd.OpenTempDb(ref device);
            qpd.CopyAirDeviceRecords(ref device);

            Editor ed = CadApplication.DocumentManager.MdiActiveDocument.Editor;
            ed.Command("-MAGIINSTALLNEWPRODUCT", device.QpdTempFileName, silencer.Class, deviceID);

            // The temporary file is deleted after the command, and any failure to delete it is
            // ignored.
            try
            {
                if (File.Exists(device.QpdTempFileName))
                {
                    File.Delete(device.QpdTempFileName);
                }
            }
            catch (Exception)
            {
            }

            // Returns the device record ID, not a product code.
            return deviceID;
        }

        /// <summary>
        /// Duct accessories always go through the database-connected install path and never show
        /// the insert view.
        /// </summary>
        public override string InsertDuctAccessory(AirDevice ductAccessory, object viewConfig, bool oneInstanceOnly = false)
        {
            return InsertAirDevice(ductAccessory, InsertMode.InstallAsDeviceWithDbConnection, viewConfig, null);
        }

        /// <summary>
        /// Finds the part an editor command just created. Handles created after lastObjectId are
        /// searched first, and when there are none all handles are searched in reversed order. The
        /// first part whose user code equals prodUserCode exactly and whose QPD class equals the
        /// device class ignoring case is returned; an empty string means no match.
        /// </summary>
        public string GetHandleOfInsertedProduct(Objectid lastObjectId, AirDevice device, string prodUserCode)
        {

            var installedobjectHandles = ACADUtils.GetInstalledObjectHandles(lastObjectId);

            if (installedobjectHandles == null || installedobjectHandles.Count == 0)
            {
                installedobjectHandles = ACADUtils.GetAllObjectHandles();
                installedobjectHandles.Reverse();
            }

            foreach (var handle in installedobjectHandles)
            {
                var usercode = magiCom.GetPartAttribute<string>(handle, "/part/usercode");
                var qpdObjectName = magiCom.GetPartAttribute<string>(handle, "/part/qpdclass/name");
                if (usercode == prodUserCode && qpdObjectName.Equals(device.Class, StringComparison.CurrentCultureIgnoreCase))
                    return handle;
            }

            return string.Empty;
        }

        public override DuctData ReadDuctData(string applicationName)
        {
            // The prompt tells the user that Esc continues without duct data; the result is passed
            // back as BelviLixMgr returns it.
            var ductData = BelviLixMgr.ReadDuctData(applicationName, $"Select duct or bend where device will be connected or continue without data by pressing Esc button");
            return ductData;
        }

        /// <summary>
        /// Reads the connection ports from the qmodel evaluated with the given parameters and keeps
        /// those whose IDs lie in the inclusive range from minId to maxId. Ports 200 to 260 take
        /// their system type from partClass and ports 790 to 799 from partClassExtraConn, and only
        /// exhaust and outdoor classes set one. With the range 790 to 799 and partClassExtraConn
        /// "dOutdoorType", port 795 is kept as outdoor air and port 210 is dropped. The list is
        /// sorted with the stub type's own ordering.
        /// </summary>
        public List<BelviLixConnectionStub> GetPartConnections(ref MemoryStream modelStream, string modelParams, string partClass, string partClassExtraConn, short minId = 0, short maxId = 1000)
        {
            var qm = new QmodelService(modelStream, modelParams);
            var obj = new List<BelviLixConnectionStub>();

            var conn = qm.GetConnectionPorts();
            foreach (var con in conn)
            {
                BelviLixConnectionStub stub = new BelviLixConnectionStub()
                {
                    Id = con.ID,
                    Position = con.Position,
                    Direction = con.Direction,
                    Normal = con.Normal,
                };

                // Both bounds are inclusive; the defaults keep every port with an ID from 0 to
                // 1000.
                if (con.ID >= minId && con.ID <= maxId)
                {
                    // Ports outside both ID bands, or whose class is neither exhaust nor outdoor,
                    // keep the stub's default system type.
                    if (con.ID >= 200 && con.ID <= 260)
                    {
                        switch (partClass)
                        {
                            case "dExhaustType":
                                stub.SysType = MagiDefines.EWA_SystemType.EWAT_EXHAUSTAIR;
                                break;
                            case "dOutdoorType":
                                stub.SysType = MagiDefines.EWA_SystemType.EWAT_OUTDOORAIR;
                                break;
                        }
                    }
                    else if (con.ID >= 790 && con.ID <= 799)
                    {
                        switch (partClassExtraConn)
                        {
                            case "dExhaustType":
                                stub.SysType = MagiDefines.EWA_SystemType.EWAT_EXHAUSTAIR;
                                break;
                            case "dOutdoorType":
                                stub.SysType = MagiDefines.EWA_SystemType.EWAT_OUTDOORAIR;
                                break;
                        }
                    }
                    obj.Add(stub);
                }
            }
            obj.Sort();
            return obj;
        }

        /// <summary>
        /// Chooses a project duct series for a circular duct (shape 0, size name "dim1") or a
        /// rectangular one (shape 1, "dim1xdim2"). The search first takes a series whose user code
        /// equals the customer manufacturer name ignoring case and whose shape matches, then series
        /// holding the exact size name, then any series with a size of the right shape. sizeMissing
        /// reports whether the chosen series lacks the exact size, and errMsg is set when nothing
        /// is found.
        /// </summary>
        public MagiProjDuctSerie GetFirsMatchingDuctSeries(ref string errMsg, ref bool sizeMissing, int shapeID, double dim1, double dim2 = 0)
        {
            var ductSeries = magiCom.GetDuctSeries();
            // With no series at all the method returns before errMsg is cleared and sizeMissing
            // reset, so sizeMissing keeps the caller's value.
            if (ductSeries == null || !ductSeries.Any())
            {
                errMsg = "BelviLix project does not contain duct series.";
                return null;
            }
 
            var sizeName = string.Empty;
            errMsg = string.Empty;
            sizeMissing = false;
            // Shape 1 with 400 and 200 gives "400x200", and shape 0 with 250 gives "250"; any
            // other shape ID leaves the name empty.
            switch (shapeID)
            {
                case 0:
                    sizeName = $"{dim1}";
                    break;
                case 1:
                    sizeName = $"{dim1}x{dim2}";
                    break;
            }

            var ductSeriesForManufacturer = ductSeries.Where(series => series.UserCode.Equals(CustomerData.CustomerSpecificData.ManufacturerName, StringComparison.InvariantCultureIgnoreCase)).ToList();

            // The first manufacturer series of the right shape is returned even when it lacks the
            // size; sizeMissing then tells the caller so.
            foreach (var series in ductSeriesForManufacturer)
            {
                if (series.IsRectangularSeries && shapeID == 1)
                {
                    sizeMissing = !series.Sizes.Any(size => size.Name.Equals(sizeName));
                    return series;
                }

                if (!series.IsRectangularSeries && shapeID == 0)
                {
                    sizeMissing = !series.Sizes.Any(size => size.Name.Equals(sizeName));
                    return series;
                }
            }

            // Across all series, exact size-name matches are collected. One match is returned
            // directly; with several, the first whose lower-cased name lacks a fixed substring is
            // preferred, and if every match contains it the search falls through to the shape scan
            // below.
            var seriesList = ductSeries.Where(series => series.Sizes.Find(ductSize => ductSize.Name == sizeName) != null).ToList();
            switch (seriesList.Count)
            {
                case 0:
                    // No exact match anywhere sets sizeMissing before the shape scan.
                    sizeMissing = true;
                    break;
                case 1:
                    return seriesList.First();
                default:
                    foreach (var series in seriesList.Where(series => !series.Name.ToLower().Contains("lindab")))
                    {
                        return series;
                    }
                    // Default to some of the series in list if no good match was found.
                    break;
            }

            // Last resort: the first series holding any size whose name contains "x" for
            // rectangular, or lacks it for circular, skipping series whose name contains the
            // capitalised substring, compared case-sensitively this time.
            foreach (var series in ductSeries)
            {
                if (shapeID == 1)
                {
                    if (series.Sizes.Find(ductSize => ductSize.Name.Contains("x") && !series.Name.Contains("Lindab")) != null)
                        return series;
                }
                else
                {
                    if (series.Sizes.Find(ductSize => !ductSize.Name.Contains("x") && !series.Name.Contains("Lindab")) != null)
                        return series;
                }
            }

            errMsg = $"Could not find {(shapeID == 1 ? "rectangular" : "circular")} duct series.";
            return null;
        }

        /// <summary>
        /// Selects and returns the first variant whose ID equals the part's product key or whose
        /// product codes include the part's product code; each variant is tested against both
        /// before the next is tried. If the second variant's code matches, index 1 is selected and
        /// that variant returned. Null means no variant matched, and the selection is left
        /// unchanged.
        /// </summary>
        public AirDeviceVariant GetActiveVariant(ref AirDevice airDevice, string handle)
        {
            var count = 0;
            foreach (var variant in airDevice.Variants)
            {
                var partKey = magiCom.GetPartAttribute<string>(handle, "/part/productkey");
                if (partKey == variant.ID)
                {
                    airDevice.SetSelectedVariantWithIndex(count);
                    return variant;
                }

                var productCode = magiCom.GetPartAttribute<string>(handle, "/part/productcode");
                var matchingCode = variant.ProductCodes.Find(code => code.Value == productCode);
                if (matchingCode != null)
                {
                    airDevice.SetSelectedVariantWithIndex(count);
                    return variant;
                }
                count++;
            }

            return null;
        }

        /// <summary>
        /// Sets 2D symbol for inserted product using 2D symbol binary data
        /// </summary>
        /// <param name="airDevice"></param>
        /// <param name="handle"></param>
        public void Set2DSymbolForProduct(AirDevice airDevice, string handle)
        {
            // The symbol model bytes are loaded into binary variable slot 0, and the part's symbol
            // attribute is then pointed at that same slot.
            if (!string.IsNullOrEmpty(airDevice.Symbol2D.Id))
            {
                var binDataSetResult = magiCom.BinVariableSetData(0, airDevice.Symbol2D.GmModelData);
                magiCom.SetPartAttribute<int>(handle, "/part/geometry/symbol/gm_model/binvar", 0);

                // Set symbol scale size (default is -1 so that "Main grid dn size 50" is 1:1)
                double symbolSize = airDevice.SymbolSize > 0 ? airDevice.SymbolSize : 100;
                // A SymbolSize of zero or less falls back to 100, so 0 gives 100 and 250 stays
                // 250.
                magiCom.SetPartAttribute<double>(handle, "/part/geometry/symbol/length", symbolSize);

                // If is flow damper or fire damper set symbol scale to size
                if (airDevice is FlowDamper || airDevice is FireDamper)
                {
                    //set symbol scale size v1.0.2.6 - Scale size (02/01/2019)
                    magiCom.SetPartAttribute<int>(handle, "/part/geometry/symbol/scalemode/id", 2);
                }
                else
                {
                    // Every device type other than flow and fire dampers gets scale mode 0.
                    magiCom.SetPartAttribute<int>(handle, "/part/geometry/symbol/scalemode/id", 0);
                }
            }
        }

        /// <summary>
        /// Searches the same way as GetHandleOfInsertedProduct. A handle is kept when its product
        /// key equals the ID of any variant. An empty Variants list matches no handle.
        /// </summary>
        public List<string> GetHandlesOfInsertedProductVariants(AirDevice device, ObjectId lastObjectId)
        {
            var ahList = new List<string>();
            var installedobjectHandles = ACADUtils.GetInstalledObjectHandles(lastObjectId);

            if (installedobjectHandles == null || installedobjectHandles.Count == 0)
            {
                installedobjectHandles = ACADUtils.GetAllObjectHandles();
                installedobjectHandles.Reverse();
            }

            // Unlike GetHandleOfInsertedProduct, every matching handle is collected, in search
            // order, rather than only the first.
            foreach (var handle in installedobjectHandles)
            {
                var productKey = magiCom.GetPartAttribute<string>(handle, "/part/productkey");
                if (device.Variants.Any(v => v.ID == productKey))
                {
                    ahList.Add(handle);
                }
            }

            return ahList;
        }

        public override FanDuctData ReadFanDuctData(string applicationName, bool bendIsAllowed = true)
        {
            // Delegates to BelviLixMgr with a fixed prompt; bendIsAllowed is passed through
            // unchanged.
            var ductData = BelviLixMgr.ReadFanDuctData(applicationName, $"Select duct for reading the data or press ESC key to continue:", bendIsAllowed);
            return ductData;
        }

        /// <summary>
        /// The picked handle is stored for removal only when it passes validation, so a later
        /// database-connected insert erases it.
        /// </summary>
        public override AirDeviceVariant SelectDuctFanForUpdate(ref FanDuctData ductData)
        {
            var customerData = CustomerData.CustomerSpecificData;

            var cancelledValue = SelectObjectsRetVal.Ok;
            // Cleared before the prompt, so a cancelled or rejected pick leaves nothing for
            // RemovePart to erase.
            ProductToBeRemovedHandle = null;
            var ahList = ACADUtils.SelectObjects($"{customerData.ApplicationName}: Select fan", ref cancelledValue, true);

            if (ahList != null && cancelledValue == SelectObjectsRetVal.Ok && ahList.Count > 0)
            {
                var handle = ahList.First();
                // Each check below returns null without storing the handle: the part needs plugin
                // XML, the XML must contain the fan class name, and the stored manufacturer must
                // equal the customer's ignoring case.
                if (!string.IsNullOrEmpty(handle) &&
                    !string.IsNullOrEmpty(customerData.XRecordApplicationName) &&
                    !string.IsNullOrEmpty(customerData.XRecordVariableName))
                {
                    var xmlFanData = XDataUtils.GetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName);

                    if (string.IsNullOrEmpty(xmlFanData))
                    {
                        MessageBox.Show($"Please select {customerData.ManufacturerName} fan which is inserted via the plugin to BelviLix project or directly to AutoCAD drawing.", customerData.ApplicationName,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }

                    // The class test is a plain substring search over the XML text.
                    if (!xmlFanData.Contains("dFanType"))
                    {
                        MessageBox.Show($"Selected device is not fan type. Please select a fan.", customerData.ApplicationName,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }

                    var airDevice = BelviLix.Plugins.Utils.DeserializeToProduct(xmlFanData);
                    if (!customerData.ManufacturerName.ToLower().Equals(airDevice.Manufacturer.ToLower()))
                    {
                        MessageBox.Show($"Selected fan is not {customerData.ManufacturerName} fan. Please select another fan.", customerData.ApplicationName,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }

                    // Connected ducts are read only when IsBelviLixLoaded reports true for this
                    // argument; otherwise ductData is left as the caller passed it.
                    if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(2015_1100))
                    {
                        var magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
                        var otherConnectedParts = magiComUtils.GetAllConnectedParts(handle, true);
                        // Each connected duct replaces ductData, so with several ducts the last
                        // one read wins. A rectangular 500x300 duct gives DuctType 2 with width
                        // 500 and height 300; a round 250 duct gives DuctType 1 with diameter 250.
                        foreach (var otherHandle in otherConnectedParts)
                        {
                            if (magiComUtils.IsPartOfType(otherHandle, "EWAPART_DUCT"))
                            {
                                // Missing flow and pressure values default to 0, and a missing
                                // system type defaults to unknown.
                                var airFlowLs = magiComUtils.GetPartAttribute(otherHandle, "/Part/qv_SizingFlow/ls", 0d);
                                var pressureDropPa = magiComUtils.GetPartAttribute(otherHandle, "/Part/p_SizingFlow/Pa", 0d);
                                var systemType = magiComUtils.GetPartAttribute(otherHandle, "/Part/System/Type/ID", MagiDefines.EWA_SystemType.EWAT_UNKNOWN);

                                ductData = new FanDuctData()
                                {
                                    AirFlowLs = airFlowLs,
                                    Pressuredrop_Pa = pressureDropPa,
                                    SystemType = systemType.ToString()
                                };

                                var ductShape = magiComUtils.GetPartAttribute<string>(otherHandle, "/part/shape/name");
                                // The shape name is tested for "rect" in lower case; any other
                                // shape is read as circular.
                                if (ductShape.ToLower().Contains("rect"))
                                {
                                    var width = magiComUtils.GetPartAttribute<double>(otherHandle, "/part/width");
                                    var height = magiComUtils.GetPartAttribute<double>(otherHandle, "/part/height");
                                    ductData.DuctType = 2;
                                    ductData.WidthMm = width;
                                    ductData.HeightMm = height;
                                }
                                else
                                {
                                    var diameter = magiComUtils.GetPartAttribute<double>(otherHandle, "/part/diameter");
                                    ductData.DuctType = 1;
                                    ductData.DiameterMm = diameter;
                                }
                            }
                        }
                    }

                    ProductToBeRemovedHandle = handle;
                    // Returns the selected variant of the fan stored on the part, or null when
                    // deserialization gave no device.
                    return airDevice?.GetSelectedVariant();
                }
            }

            return null;
        }

        /// <summary>
        /// Creates database for the record (gets the data from Qmodel stream) and saves it as a temporary file.
        /// </summary>
        /// <param name="package"></param>
        private void CreateAirDevicePackageDatabase(AirDevicePackage package)
        {
            // Nothing is built when the package has no devices or when its first device reports
            // that no database is needed; that first device decides for the whole package.
            if (package.Devices == null || !package.Devices.Any() || !package.Devices.First().ShouldCreateDatabase())
                return;

            if (package.IncludesExhaustDevice)
            {
                AirDevice device = package.ExhaustDevice;
                // Each part opens its own temporary database, creates its records and closes it;
                // the instance returned through ref is then written back into the package, at the
                // exhaust or outdoor index or as the inlet.
                qpdManager.OpenTempDb(ref device);
                qpdManager.CreateAirDeviceRecords(device);
                qpdManager.CloseDB();

                package.Devices[package.ExhaustDeviceIndex] = device;
            }

            if (package.IncludesOutdoorDevice)
            {
                var device = package.OutdoorDevice;
                qpdManager.OpenTempDb(ref device);
                qpdManager.CreateAirDeviceRecords(device);
                qpdManager.CloseDB();

                package.Devices[package.OutdoorDeviceIndex] = device;
            }

            if (package.IncludesRoofInletPart)
            {
                RoofInlet device = package.Inlet;
                qpdManager.OpenTempDb(ref device);
                qpdManager.CreateAirDeviceRecords(device);
                qpdManager.CloseDB();

                package.Inlet = device;
            }
        }

        string ReadGeometryModelIdFromMcProject(string dbDeviceId, string className)
        {
            var geometryModeSqlId = string.Empty;

            // The project database sits beside the drawing's project file with the extension
            // swapped, so "Job.EPJ" or "Job.epj" becomes "Job.qpd".
            string epjPathname = magiCom.GetPartAttribute<string>(string.Empty, "/dwg/epjfilename");
            string dbProjectPath = epjPathname.Replace(".EPJ", ".qpd");
            dbProjectPath = dbProjectPath.Replace(".epj", ".qpd");

            var qpd = new QPDManager();
            qpd.OpenDb(dbProjectPath);

            uint qpdClassId = QPDManager.MagiQpdClassId(className);
            // When the record is found, the first attribute is used and the second one only when
            // the first is empty; a record that is not found gives an empty string.
            if (qpd.FetchEqualRec(qpdClassId, dbDeviceId))
            {
                geometryModeSqlId = qpd.GetStringAttribute(1549);

                if (string.IsNullOrEmpty(geometryModeSqlId))
                {
                    geometryModeSqlId = qpd.GetStringAttribute(1525);
                }
            }

            // The database is closed before returning whether or not the record was found.
            qpd.CloseDatabase();

            return geometryModeSqlId;
        }

        /// <summary>
        /// Creates an info text cowl to ontop of the device package
        /// </summary>
        // EX-160-24
        // 100 - 200 l / s
        // I1000x30 / 267
        // (C)2383118 / 001
        // H = 425

        private void CreateInfoTextForAirDevicePackage(AirDevicePackage devicePackage, string handle)
        {
            //Get first duct connection
            var sizeShape = magiCom.GetPartAttribute<int>(handle, $"/part/connection[0]/ductsize/shape/id");

            // The text has up to three lines: the package user code with the size of the first
            // connection, the air flow, and, for a roof inlet, the inlet code with its size and
            // height.
            string infoText = string.Empty;

            //Create text 1
            //Check if duct is circular
            switch (sizeShape)
            {
                // Shape 0 appends the diameter and shape 1 appends width x height; any other shape
                // leaves the first line empty.
                case 0:
                    var diameter = magiCom.GetPartAttribute<int>(handle, $"/part/connection[0]/ductsize/diameter");
                    infoText = $"{devicePackage.UserCode}-{diameter}\n";
                    break;
                case 1:
                    var width = magiCom.GetPartAttribute<int>(handle, $"/part/connection[0]/ductsize/width");
                    var height = magiCom.GetPartAttribute<int>(handle, $"/part/connection[0]/ductsize/height");
                    infoText = $"{devicePackage.UserCode}-{width}x{height}\n";
                    break;
            }


            //Create text 2
            if (devicePackage.Devices.Count == 1)
            {
                // A single device shows its own air flow, exhaust when present and outdoor
                // otherwise; a combination shows outdoor and exhaust, so 120 outdoor and 100
                // exhaust give "120/100 l/s".
                infoText += $"{(devicePackage.IncludesExhaustDevice ? devicePackage.ExhaustAirflow : devicePackage.OutdoorAirflow)}";
                infoText += " l/s\n";
            }
            else
            {
                infoText += $"{devicePackage.OutdoorAirflow}/{devicePackage.ExhaustAirflow} l/s\n";
            }


            //Create text 3
            if (devicePackage.IncludesRoofInlet)
            {
                // Size and height are cut from the inlet's first product code; for any other
                // manufacturer both come back empty, leaving only the inlet code, the hyphen and
                // "H=".
                var inletSize = GetInletSizeFromProductCode(devicePackage.Inlet.Variant.ProductCodes[0].Value);
                var inletHeight = GetInletHeightFromProductCode(devicePackage.Inlet.Variant.ProductCodes[0].Value);
                infoText += $"{devicePackage.InletUserCode}-{inletSize} H={inletHeight}";
            }

            //Get package user variables and direction
            var handlePosition = magiCom.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
            Vector3D handleDirectionVector = magiCom.GetPartAttribute<Vector3D>(handle, "/part/direction/wcs");

            Point3D xpos = handlePosition;

            // The text position is the part position moved 1400 drawing units along the part
            // direction turned by -90 degrees, and the same 1400 is passed again to the text call.
            Vector3D ductNormal = ACADUtils.RotateVector(handleDirectionVector, -90);


            //Convert Vector3D to Vector3d
            var xxnrm = new Vector3d(ductNormal.X, ductNormal.Y, ductNormal.Z);
            xxnrm = xxnrm.MultiplyBy(1400);

            //convert to point3D
            xpos = ACADUtils.MovePointByVector(xpos, ACADUtils.AcadVectorToDotNetVector(xxnrm));

            ACADUtils.CreateMultilineText(infoText, xpos, handleDirectionVector, 1400, "Cowl Text", "cowltxt", 150, 0xFF0000);
        }

        string GetInletSizeFromProductCode(string productCode)
        {
            // Used only for one named manufacturer; returns the text between the first and second
            // hyphen, so "AB-315-900-01" gives "315". Without two hyphens the result is empty.
            if (CustomerData.CustomerSpecificData.ManufacturerName == "TeltaTec")
            {
                var index = productCode.IndexOf("-");
                if (index >= 0)
                {
                    var productCode1 = productCode.Remove(0, index + 1);
                    var index2 = productCode1.IndexOf("-");
                    if (index2 >= 0)
                    {
                        var productCode2 = productCode1.Substring(0, index2);
                        return productCode2;
                    }
                }
            }

            return string.Empty;
        }

        bool RemovePart()
        {
            // Returns true only when the part was erased through the BelviLix wrapper and the
            // drawing regenerated; the plain object removal path returns false. In both cases the
            // stored handle is cleared, so the next insert does not try to remove it again.
            var retVal = false;

            if (!string.IsNullOrEmpty(ProductToBeRemovedHandle))
            {
                if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(2015_1100))
                {
                    var magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
                    magiComUtils.ErasePart(ProductToBeRemovedHandle);
                    retVal = true;
                    CadApplication.DocumentManager.MdiActiveDocument.Editor.Regen();
                }
                else
                {
                    ACADUtils.RemoveObject(ProductToBeRemovedHandle);
                }
                ProductToBeRemovedHandle = null;
            }
            return retVal;
        }

        private void SetAdditionalProperties(List<String> handles, AirDevice airDevice)
        {
            // Each handle gets the visible additional properties as user variables, and fans also
            // get their description when it is set.
            foreach (string handle in handles)
            {
                InsertAdditionalProperties(airDevice, handle);

                if (!airDevice.IsFanType())
                {
                    continue;
                }

                var fan = (Fan)airDevice;
                if (fan?.FanDescription != null)
                {
                    magiCom.SetPartAttribute<string>(handle, "/part/Description", fan.FanDescription);
                }
            }
        }


        string GetInletHeightFromProductCode(string productCode)
        {
            // Returns the segment before the last hyphen: "AB-315-900-01" is first cut to
            // "AB-315-900", and the text after its last hyphen, "900", is returned.
            if (CustomerData.CustomerSpecificData.ManufacturerName == "TeltaTec")
            {
                var index = productCode.LastIndexOf("-");
                var productCode1 = productCode.Substring(0, index);
                index = productCode1.LastIndexOf("-");
                var height = productCode1.Substring(index + 1);
                return height;
            }

            return string.Empty;
        }

        AirDevice SerializeAndReadAirDevice(string metaData, string handle)
        {
            // Rebuilds the model from the xrecord XML, selects the variant that matches the part,
            // and refreshes working values from the drawing: fan coils come back as stored,
            // climate beams read their package members, and all other devices read air flow and
            // pressure drop from the part.
            AirDevice airDevice = BelviLix.Plugins.Utils.DeserializeToProduct(metaData);
            if (airDevice != null)
            {
                AirDeviceVariant activeVariant = GetActiveVariant(ref airDevice, handle);

                if (airDevice is FanCoil fanCoil)
                {
                    return fanCoil;
                }
                else if (airDevice is ClimateBeam climateBeam)
                {
                    var climateBeamVariant = activeVariant as ClimateBeamVariant;
                    if (climateBeamVariant != null)
                    {

                        // Each package member's system is looked up among the ventilation and
                        // piping systems; members on a climate-beam system supply heating or
                        // cooling power and the supply system, and other members supply the air
                        // flow and pressure drop.
                        var stubs = magiCom.GetPackagePartList(handle);
                        var systems = CADSystemsService.GetVentilationSystems();
                        systems.AddRange(CADSystemsService.GetPipingHeatingAndCoolingSystems());

                        foreach (var stub in stubs)
                        {
                            var partSystemId = magiCom.GetPartAttribute<string>(stub, "/part/system/id");
                            var partSystem = systems.Find(system => system.ID == partSystemId);

                            if (partSystem.SystemTypeID == MagiDefines.EWA_SystemType.EWAT_CLIMATE_BEAM)
                            {
                                if (partSystem.PipeSystemType == BelviLix.Plugins.Utils.PipeSystemType.HEATING_SUPPLY)
                                {
                                    // The power defaults to 0 when the attribute is absent on the
                                    // member.
                                    climateBeamVariant.HeatingPower = magiCom.GetPartAttribute<double>(stub, "/part/p_heating/w", 0);
                                    climateBeamVariant.HeatingSupplySystem = partSystem;
                                }
                                if (partSystem.PipeSystemType == BelviLix.Plugins.Utils.PipeSystemType.COOLING_SUPPLY)
                                {
                                    climateBeamVariant.CoolingPower = magiCom.GetPartAttribute<double>(stub, "/part/p_heating/w", 0);
                                    climateBeamVariant.CoolingSupplySystem = partSystem;
                                }
                            }
                            else
                            {
                                climateBeamVariant.AirFlow = magiCom.GetPartAttribute<float>(stub, "/part/qv_sizingflow/ls", 0);
                                // The pressure drop is read from the main part handle, not from
                                // the member.
                                ReadPressureDrop(handle, climateBeamVariant);
                            }
                        }
                    }
                }
                else
                {
                    activeVariant.AirFlow = magiCom.GetPartAttribute<float>(handle, "/part/qv_sizingflow/ls", 0);
                    ReadPressureDrop(handle, activeVariant);
                }

                return airDevice;
            }

            return null;
        }

        private void ReadPressureDrop(string handle, AirDeviceVariant airDeviceVariant)
        {
            // The part's total pressure drop is tried first, then, when it is zero or less, the
            // "_pdrop" xrecord, and last the value the variant already had. An attribute of 0 with
            // an xrecord of "35.5" gives 35.5, and an attribute of 0 with no xrecord keeps a
            // previous 20. The xrecord text is parsed with the current culture.
            float prevPressureDrop = airDeviceVariant.PressureDrop;

            airDeviceVariant.PressureDrop = (float)magiCom.GetPartAttribute<double>(handle, "/part/dptot_sizingflow/pa");
            if (airDeviceVariant.PressureDrop <= 0)
            {
                var metadataPressureDrop = CustomerData.CustomerSpecificData.XRecordVariableName + "_pdrop";
                var xRecordPressureDrop = XDataUtils.GetXrecord(
                    handle,
                    CustomerData.CustomerSpecificData.XRecordApplicationName,
                    metadataPressureDrop);

                if (!string.IsNullOrEmpty(xRecordPressureDrop))
                    airDeviceVariant.PressureDrop = (float)Convert.ToDouble(xRecordPressureDrop);

                else
                    airDeviceVariant.PressureDrop = prevPressureDrop;
            }
        }

        /// <summary>
        /// Creates product for airdevice after database module has be copied to database.
        /// </summary>
        /// <param name="devicePackage"></param>
        /// <param name="airDevice"></param>
        /// <param name="variantProductCode"></param>
        /// <returns></returns>
        private string CreateAirDevice(AirDevicePackage devicePackage, AirDevice airDevice, ref string variantProductCode)
        {
            string handle;
            try
            {
                // The shared manager opens the device's in-memory database, and the variant
                // product code is written to the ref parameter before the project add, so the
                // caller receives it even when the add fails.
                qpdManager.OpenDb(airDevice.QpdMemoryStream);

                variantProductCode = airDevice.GetSelectedVariantProductCodeAll();
                //<<2022-10-16 This is direct magiCOM call!
                var err = magiCom.AddDeviceToBelviLixProject(airDevice.QpdMemoryStream, airDevice.Class, devicePackage.UserCode,
                                                            airDevice.ID, airDevice.GetSelectedVariantId(), out var addToDbErrorMessage);
                // Any non-zero result stops creation with an empty handle. Otherwise the device is
                // created at the package height with the UCS X direction and the world Z normal;
                // exhaust devices take the exhaust system and air flow, and every other class
                // takes the outdoor ones.
                if (err != 0) return string.Empty;
                //>>


                handle = magiCom.CreateAirTerminalDevice(airDevice.Class, devicePackage.UserCode, airDevice.ID, airDevice.GetSelectedVariantId(),
                                          MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class),
                                          airDevice.Class == "dExhaustType" ? devicePackage.ExhaustSystemId : devicePackage.OutdoorSystemId,
                                          ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, devicePackage.HeightLevel)),
                                          ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)), new Vector3D(0, 0, 1),
                                          airDevice.Class == "dExhaustType" ? devicePackage.ExhaustAirflow : devicePackage.OutdoorAirflow, 90, 1);

                //Blocks creation of renumber event when placing products using Excel import.
                magiCom.SetPartAttribute<string>(handle, "/part/behavior/list/append", "131001");
            }
            catch (Exception)
            {
                // Every failure, including failures inside the wrapper calls, becomes an empty
                // handle.
                return string.Empty;
            }

            return handle;
        }

        /// <summary>
        /// Creates combination cowl
        /// </summary>
        /// <param name="devicePackage"></param>
        /// <param name="handles"></param>
        /// <param name="variantProductCodeExhaust"></param>
        /// <returns></returns>
        private string CreateCombinationDevice(AirDevicePackage devicePackage, ref AcadHandlesList handles, ref string variantProductCodeExhaust)
        {
            // The exhaust device is created first as the terminal part, and the outdoor device
            // then becomes a connection stub on it, so both share one terminal.
            AirDevice exhDevice = devicePackage.ExhaustDevice;
            AirDeviceVariant variant = exhDevice.GetSelectedVariant();
            // Without a selected exhaust variant nothing is created and an empty string is
            // returned.
            if (variant == null)
                return string.Empty;

            //create exhaust product
            string TermDevHandle = CreateAirDevice(devicePackage, exhDevice, ref variantProductCodeExhaust);
            if (string.IsNullOrEmpty(TermDevHandle))
                return string.Empty; // This one puts McCad in error state causing annoying error messages then. Hmm..

            handles.Add(TermDevHandle);

            //get connections
            var qMdlStrm = qpdManager.GetQmodelStreamForRecord(5784897u, exhDevice.ID);
            // The qmodel stream and the variant record are read through the shared manager, which
            // CreateAirDevice has just opened on the exhaust database.
            if (qpdManager.FetchEqualRec(5784897u, variant.ID))
            {
                // Geometry parameters missing on the variant are taken from the fetched record.
                if (string.IsNullOrEmpty(variant?.GeometryModelParams))
                    variant.GeometryModelParams = qpdManager.GetStringAttribute(1507);

                //changed to get extra connections for outdoor device
                var portList = GetPartConnections(ref qMdlStrm, variant.GeometryModelParams, exhDevice.Class,
                    devicePackage.IncludesOutdoorDevice ?
                    devicePackage.OutdoorDevice.Class :
                    devicePackage.ExhaustDevice.Class, 790, 799);

                //get outdoor device kanaltyp and size for connection stub in TerminalDevice
                if (qpdManager.GetConnectionInfoFromAirDeviceDimData(out var ductType, out var heightMM, out var widthMM))
                {
                    // transform connections to ucs position
                    foreach (var port in portList)
                    {
                        // Each port is raised by the package height, transformed to the UCS with
                        // its direction and normal, and given the outdoor connection's duct shape
                        // and size. A port at (0, 200, 500) with a height of 3000 becomes (0, 200,
                        // 3500) before transformation. A zero width marks a round duct, so the
                        // height value becomes the diameter.
                        port.Position = ACADUtils.TransformByUCSNoInverse(new Point3D(port.Position.X, port.Position.Y, port.Position.Z + devicePackage.HeightLevel));
                        port.ShapeID = ductType;
                        port.Height = heightMM;
                        port.Width = widthMM;
                        port.Direction = ACADUtils.TransformByUCS(port.Direction);
                        port.Normal = ACADUtils.TransformByUCS(port.Normal);

                        if (widthMM == 0)
                            port.Diameter = heightMM;
                    }

                    //create outdoor product

                    AirDevice outDevice = devicePackage.OutdoorDevice;
                    AirDeviceVariant outVariant = outDevice.GetSelectedVariant();
                    // Without a selected outdoor variant the method returns an empty string.
                    if (outVariant == null)
                        return string.Empty;

                    // Open the connection stubs database.
                    qpdManager.OpenDb(outDevice.QpdMemoryStream);

                    // Default cowl curves.
                    DpCurve dpCurve = new DpCurve();
                    // The attenuations stay null unless the outdoor variant record is found.
                    List<double> attenuations = null;

                    // Fetch the selected variant record and use its curves when creating connection station for the cowl device.
                    if (qpdManager.FetchEqualRec(4476737u, outVariant.ID))
                    {
                        dpCurve = qpdManager.GetDpCurveAttribute();
                        attenuations = qpdManager.GetAttenuationAttribute();
                    }

                    //create outdoor product connection stub
                    string stubHandle = magiCom.CreateConnectionStub("TerminalDevice", TermDevHandle, Convert.ToInt32(devicePackage.OutdoorSystemId), (int)MagiDefines.EWA_SystemType.EWAT_OUTDOORAIR,
                            "", devicePackage.OutdoorAirflow, outVariant.PressureDrop, dpCurve.FlowRef, dpCurve.DpRef, 0, null, attenuations, portList);

                    // The outdoor device is registered in the project and linked to the stub only
                    // when attenuation data exists and the loaded BelviLix supports sound
                    // attenuation calculation.
                    if (attenuations != null && magiCom.BelviLixSupportsSoundAttenuationCalc())
                    {
                        //Add outdoor device to mccad project, link the product to the stub and the stub to the projeect (copied from installservice)
                        magiCom.AddDeviceToBelviLixProject(outDevice.QpdMemoryStream, "dOutdoorType", "PLUGIN",
                                                            outDevice.ID, outVariant.ID, out var deviceAddErrorMsg);

                        magiCom.LinkStubToProduct(stubHandle, outDevice.ID, outVariant.ID, "AOD");
                    }

                    // The stub joins the package handles, so it moves and is erased together with
                    // the terminal.
                    handles.Add(stubHandle);

                    if (devicePackage.IncludesRoofInlet)
                    {
                        var roofInletService = new RoofInletService(qpdManager, this);
                        roofInletService.CreateRoofInletForCombinationCowl(devicePackage, TermDevHandle, ref handles, stubHandle);
                    }
                }
            }

            // When the variant record or the connection info is missing, only the exhaust terminal
            // is returned, without an outdoor stub.
            return TermDevHandle;
        }

        #region DATABASE_OPERATIONS

        private void CreateTempDatabase(ref AirDevice airDevice)
        {
            // Each call replaces the shared manager; DeleteTempDatabase has to run on this same
            // instance to remove the file.
            qpdManager = new QPDManager();

            qpdManager.OpenTempDb(ref airDevice);

            // Devices that need new database data get fresh records; otherwise the existing
            // records are copied, with the device passed by ref.
            if (airDevice.ShouldCreateDatabase())
                qpdManager.CreateAirDeviceRecords(airDevice);
            else
                qpdManager.CopyAirDeviceRecords(ref airDevice);

            // The database is closed here, and the file itself stays until DeleteTempDatabase
            // removes it.
            qpdManager.CloseDB();
        }

        private void DeleteTempDatabase(AirDevice airDevice)
        {
            // Deletes the file named by the device's temporary file name through the current
            // manager.
            qpdManager.DeleteDB(airDevice.QpdTempFileName);
        }

        private void InsertAdditionalProperties(AirDevice airDevice, string handle)
        {
            // Only visible items are written, to consecutive user variables from index 0, so
            // hidden items leave no gaps. The text is "Item : Value", or just the value when Item
            // is empty. Text over 61 characters has its key cut so that key, "... : " and value
            // total 61: a 10-character value leaves 45 key characters, and 45 + 6 + 10 = 61. The
            // key length is clamped to at least 1.
            int variableMaxStringLength = 61;
            if (airDevice.GetSelectedVariant().AdditionalProperties != null)
            {
                var visibleIndex = 0;
                foreach (KeyValueItem keyValueItem in airDevice.GetSelectedVariant().AdditionalProperties)
                {
                    if (keyValueItem.Visible)
                    {
                        var text = keyValueItem.Value;
                        if (keyValueItem.Item.Length > 0)
                        {
                            text = keyValueItem.Item + " : " + keyValueItem.Value;
                        }

                        if (text.Length > variableMaxStringLength)
                        {
                            int valLen = keyValueItem.Value.Length;
                            int maxLength = variableMaxStringLength - valLen - 6;
                            var key = keyValueItem.Item;
                            if (maxLength < 1)
                                maxLength = 1;
                            string shortKey = key.Substring(0, maxLength);
                            text = shortKey + "... : " + keyValueItem.Value;
                        }

                        magiCom.SetPartAttribute<string>(handle, $"/part/UserVar[{visibleIndex}]", text);
                        visibleIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the device in the project, then runs the install command and returns the
        /// selected variant's product code for all areas.
        /// </summary>
        private string McCommandLineInsert(AirDevice airDevice)
        {
            string variantID = null;

            //If DatabaseExistent is not set or is false, the selected variant is passed on
            var useSelectedVariant = airDevice.DatabaseExistent != true;
            if (useSelectedVariant)
                variantID = airDevice.GetSelectedVariantId();

            //<<Temporary fix for calling MagiCOM incorrectly
            int err = 0;
            if (string.IsNullOrEmpty(airDevice.GetSelectedVariantUserCode()))
            {
                // Assigns a temporary generic user code when the variant has none.
                var variant = airDevice.GetSelectedVariant();
                if (variant != null)
                {
                    variant.UserCode = airDevice.CreateRandomUserCode("AirD");
                }
            }

            // The in-memory database is preferred, and the temporary file is used only when no
            // memory stream exists.
            if (airDevice.QpdMemoryStream != null)
                err = magiCom.AddDeviceToBelviLixProject(airDevice.QpdMemoryStream, airDevice.Class, airDevice.GetSelectedVariantUserCode(),
                                                        airDevice.ID, variantID, out var addErrorMessage);
            else
                err = magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class, airDevice.GetSelectedVariantUserCode(),
                                                        airDevice.ID, variantID, out var addErrorMessage);

            // Any non-zero result throws with an empty message, which InsertAirDevice catches and
            // shows.
            if (err != 0)
                throw new Exception(string.Empty);
            //>>

            if (useSelectedVariant)
                airDevice.VariantSizeIndex = magiCom.FindVariantSizeIndexFromFamily(airDevice.Class, airDevice.ID, airDevice.GetSelectedVariantId());

            // The install receives the device, including the variant size index set just above
            // when a selected variant was passed.
            McCadClient.CLI.AcadCommand.BelviLixInstallAirDevice(airDevice);

            return airDevice.GetSelectedVariantProductCodeAll();
        }

        #endregion DATABASE_OPERATIONS

        private bool ShowInsertProductsView(AirDevice airDevice, PlatformSettings settings, List<BelviLixProjectSystem> preSelectedSystems, InsertProductsViewConfig viewConfig = null)
        {
            // The customer flag chooses between the new and the old dialog. Both get the single
            // device, the ventilation, piping and drainage systems, the preselected systems, the
            // settings and the view configuration. A dialog closed without a result counts as
            // false.
            if (CustomerData.CustomerSpecificData.UseNewInsertProductsView)
            {
                var viewModel = new InsertProductsViewModelNew(new List<AirDevice>() { airDevice }, CADSystemsService.GetVentilationSystems(), CADSystemsService.GetPipingHeatingAndCoolingSystems(), true, preSelectedSystems, settings, viewConfig,
                    drainageSystems: CADSystemsService.GetDrainageSystems());
                var view = new InsertProductsViewNew(viewModel);
                return view.ShowDialog() ?? false;
            }
            else
            {
                var viewModel = new InsertProductsViewModel(new List<AirDevice>() { airDevice }, CADSystemsService.GetVentilationSystems(),
                                                            CADSystemsService.GetPipingHeatingAndCoolingSystems(), true, preSelectedSystems, settings, viewConfig,
                                                            drainageSystems: CADSystemsService.GetDrainageSystems());

                var view = new InsertProductsView(viewModel);
                return view.ShowDialog() ?? false;
            }
        }
    }
}
