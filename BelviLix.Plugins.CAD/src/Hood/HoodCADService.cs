/*
 * Adds a hood's modules to the BelviLix project, then creates and places copies of the hood in the
 * drawing until the user stops. Registration goes through a temporary QPD database that
 * CreateTempDatabase opens and fills and DeleteTempDatabase removes; both use the qpdManager
 * field, so creation must come first. Each placement pass creates an extract terminal per module,
 * an optional supply terminal and any drainage and water connectors, groups them into one product
 * package and runs the jig. Cancelling a pass erases that pass's parts and returns the product
 * code if at least one copy was placed, otherwise null. Any exception is shown in a message box
 * and also returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.CAD.Drainage;
using BelviLix.Plugins.CAD.Water;
using static BelviLix.Plugins.Utils;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.Services;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Application.Cursor;

namespace BelviLix.Plugins.CAD.Hood
{
    /// <summary>
    /// Inserts hood modules into the BelviLix project and drawing, then repeats placement while the
    /// user keeps dragging successfully.
    /// </summary>
    public class HoodCADService : HoodService
    {
        private readonly MagiComUtils magiCom;
        /// <summary>
        /// Set by each CreateTempDatabase call and reused by DeleteTempDatabase to remove the same
        /// file.
        /// </summary>
        private QPDManager qpdManager;

        public HoodCADService()
        {
            magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        public override string InsertHood(Models.Hood.Hood hood)
        {
            AcadHandlesList insertedAcadHandles = new AcadHandlesList();

            try
            {
                using (new CursorWait())
                {
                    // The temp database must exist before devices are added, because
                    // AddDevicesToBelviLixProject reads hood.QpdMemoryStream; it is passed by ref
                    // so the open step can update the hood.
                    CreateTempDatabase(ref hood);

                    var devicesToAdd = new List<MagiDevice>();

                    // Each module yields an extract device, plus a supply device only if
                    // HasSupplyDevice; for example, three modules with two supplies give five
                    // devices.
                    foreach (var hoodModule in hood.HoodModules)
                    {
                        devicesToAdd.Add(new MagiDevice
                        {
                            ClassName = "dExtractType",
                            UserCode = hoodModule.UserCodeExtract,
                            FamilyId = hoodModule.ExtractDeviceId,
                            VariantId = hoodModule.ExtractDeviceId
                        });
  
                        if (hoodModule.HasSupplyDevice)
                        {
                            devicesToAdd.Add(new MagiDevice
                            {
                                ClassName = "dSupplyType",
                                UserCode = hoodModule.UserCodeSupply,
                                FamilyId = hoodModule.SupplyDeviceId,
                                VariantId = hoodModule.SupplyDeviceId
                            });
                        }
                    }

                    var result = magiCom.AddDevicesToBelviLixProject(hood.QpdMemoryStream, devicesToAdd, out string message);
                    // Any nonzero result aborts the insert, and the catch then deletes the
                    // temporary database; on success it is deleted just below.
                    if (result != 0)
                        throw new Exception("Adding hood modules to project failed." + Environment.NewLine + "Product code: " + hood.ProductCode);
                    
                    DeleteTempDatabase(hood);
                }

                // Counts the passes the user confirmed with the jig and decides between null and
                // the product code when placement ends.
                int indexChange = 0;

                Point3D parentPosition = new Point3D();
                JigglerUtils.JigglingResult jigglerResult = JigglerUtils.JigglingResult.AllGood;

                while (jigglerResult == JigglerUtils.JigglingResult.AllGood)
                {
                    // Clearing at the start of each pass keeps only the current pass's parts in
                    // the list, so a cancel or error erases those and leaves confirmed copies in
                    // place.
                    insertedAcadHandles.Clear();

                    using (new CursorWait())
                    {
                        foreach (HoodModule hoodModule in hood.HoodModules)
                        {
                            // The module's Position is an offset along X at the hood's top height;
                            // for example, Position 1200 and TopOffset 2700 give (1200, 0, 2700)
                            // before the UCS conversion.
                            parentPosition = ACADUtils.TransformByUCSNoInverse(new Point3D(hoodModule.Position, 0, hood.TopOffset));

                            // The direction is converted by the UCS, but the normal is passed as
                            // world Z.
                            var extractHandle = magiCom.CreateAirTerminalDevice("dExtractType", hoodModule.UserCodeExtract,
                                hoodModule.ExtractDeviceId, hoodModule.ExtractDeviceId,
                                MagiDefines.GetTypeDefineByQPDClassName("dExtractType"),
                                hood.ExtractSystem.ID, parentPosition,
                                ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)), new Vector3D(0, 0, 1),
                                hoodModule.ExtractAirFlow, 0, 0);
                            
                            // A failed creation throws, and the catch erases the parts this pass
                            // has already added.
                            if (!AcadHandlesList.IsRealAcadHandle(extractHandle))
                                throw new Exception("Hood extract part creation failed." + Environment.NewLine + "Product code: " + hoodModule.ProductCode);

                            insertedAcadHandles.Add(extractHandle);
                            // Package parts are listed too, so they move with the jig and are
                            // erased with the terminal.
                            insertedAcadHandles.Add(magiCom.GetPackagePartList(extractHandle));
                            
                          
                            if (hoodModule.HasSupplyDevice)
                            {
                                var supplyHandle = magiCom.CreateAirTerminalDevice("dSupplyType", hoodModule.UserCodeSupply,
                                hoodModule.SupplyDeviceId, hoodModule.SupplyDeviceId,
                                MagiDefines.GetTypeDefineByQPDClassName("dSupplyType"),
                                hood.SupplySystem.ID, parentPosition,
                                ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)), new Vector3D(0, 0, 1),
                                hoodModule.SupplyAirFlow, 0, 0);
                            
                                if (!AcadHandlesList.IsRealAcadHandle(supplyHandle))
                                    throw new Exception("Hood supply part creation failed." + Environment.NewLine + "Product code: " + hoodModule.ProductCode);

                                insertedAcadHandles.Add(supplyHandle);
                                insertedAcadHandles.Add(magiCom.GetPackagePartList(supplyHandle));
                                
                            }

                            {
                                if (hoodModule.HasDrainageConnections)
                                {
                                    var drainageService = new DrainageCADService();
                                    // Drainage and water connectors attach to the extract part and
                                    // use the hood's extract model; null or empty results add
                                    // nothing.
                                    var drainageConnectorsHandles = drainageService.CreateDrainageConnectors(extractHandle, hood.DrainageSystem.ID, hood.ExtractModelStream, hoodModule.QModelParameters, parentPosition);
                                    if (drainageConnectorsHandles != null && drainageConnectorsHandles.Any()) insertedAcadHandles.Add(new AcadHandlesList(drainageConnectorsHandles));
                                }

                                if (hoodModule.HasWaterConnections)
                                {
                                    var waterService = new WaterCADService();
                                    var waterConnectorsHandles = waterService.CreateColdWaterConnectors(extractHandle, hood.WaterSystem.ID, hood.ExtractModelStream, hoodModule.QModelParameters, parentPosition);
                                    if (waterConnectorsHandles != null && waterConnectorsHandles.Any()) insertedAcadHandles.Add(new AcadHandlesList(waterConnectorsHandles));

                                }
                            }

                        }

                    }

                    // The package is built from this pass's handles, with the first module's
                    // extract part passed first.
                    magiCom.CreateProductPackage(insertedAcadHandles.First(), insertedAcadHandles, "All", "Show", "All");

                    // The jig's base point height and the installation height are both the hood's
                    // TopOffset.
                    jigglerResult = JigglerUtils.Jigg(insertedAcadHandles, new Point3D(0, 0, hood.TopOffset), hood.TopOffset);
                    if (jigglerResult == JigglerUtils.JigglingResult.AllGood)
                    {
                        indexChange++;
                    }
                    else
                    {
                        magiCom.ErasePart(insertedAcadHandles);

                        // For example, two confirmed copies and a cancel on the third give
                        // indexChange 2 and return ProductCode; a cancel on the first pass returns
                        // null.
                        if (indexChange == 0)
                            return null;

                        return hood.ProductCode;
                    }
                }
            }
            catch (Exception ex)
            {
                DeleteTempDatabase(hood);

                if (insertedAcadHandles.Any())
                    magiCom.ErasePart(insertedAcadHandles);

                var error = "Hood insert failed." + Environment.NewLine + ex.Message;
                var caption = CustomerSpecificData.ApplicationNameAndVersion;
                MessageBox.Show(error, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        private void CreateTempDatabase(ref Models.Hood.Hood hood)
        {
            // Records are copied only when the opened hood reports DatabaseExistent, and the
            // database is closed before the stream is read for registration.
            qpdManager = new QPDManager();
            qpdManager.OpenTempDb(ref hood);
            if (hood.DatabaseExistent)
                qpdManager.CopyHoodRecords(ref hood);

            qpdManager.CloseDB(); 
        }

        private void DeleteTempDatabase(Models.Hood.Hood hood)
        {
            // Deletes the file named by hood.QpdTempFileName through the manager created in
            // CreateTempDatabase.
            qpdManager.DeleteDB(hood.QpdTempFileName);
        }
    }
}
