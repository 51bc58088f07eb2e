/*
 * Imports a product package of a hood, air devices, lights, distribution boxes and obstacles into
 * a BelviLix drawing in AutoCAD, turning each product into a part and collecting its handle. Both
 * entry points first move products to the installation height, then dispatch each product by type:
 * air devices go through ImportDevice into the duct systems, and the other products go through
 * Import as custom objects with geometry from the QPD server. While m_mainPartHandle is empty, the
 * next hood becomes the main part, and CreateBelviLixProductPackage attaches all collected handles
 * to it. The synchronous path also builds a temporary exhaust spigot database, can add info text
 * and sends insert statistics.
 */
using Brarania.Application.Entities;
using Brarania.Application.Model;
using Brarania.BusinessLayerEntities;
using BelviLix.Plugins.Statistics;
using Welvidor.GlobalEntities;
using Welvidor.IRTParams;
using Welvidor.PluginService;
using Welvidor.PluginService.QpdServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media.Media3D;
using System.Threading.Tasks;
using Light = Brarania.BusinessLayerEntities.Light;

namespace Brarania.BelviLix.Importer
{
    public class BelviLixImporter
    {
        /// <summary>
        /// Static, so it is shared by every importer instance. Only the async path sets and clears
        /// it, under lockker; ImportPackageToBelviLix does not read it.
        /// </summary>
        private static volatile bool isImporting;
        private static object lockker = new object();
        /// <summary>
        /// Reloaded on each ImportDevice or Import call; Import places every custom object in the
        /// first system of this list.
        /// </summary>
        private List<BelviLixSystem> systems_list;
        private const string MANUFACTURER_NAME = "Brarania";
        private const string MANUFACTURER_ID = "00000000-0000-0000-0000-000000000000";
        private const string MODULE_NAME = "Brarania";
        private const string PLUGIN_PLATFORM = "AutoCAD";
        private const string PLUGIN_NAME = "Brarania BelviLix plugin";
        private const string HOOD_PART_NAME = "Brarania Hood";
        private const string LUMINARIES_PART_NAME = "Brarania Luminary";
        private const string DISTRIBUTIONBOX_PART_NAME = "Brarania Distribution box";
        private const string OBSTACLE_PART_NAME = "Brarania Other Part";
        /// <summary>
        /// Its file name without extension is the database name that
        /// UpdateDatabaseVersionForQPDServerID writes into QPD server IDs.
        /// </summary>
        readonly string product_database = InstallationInfo.GetInstance().GetDatabaseFilePath() + "\\Brarania_22a.qpd";
        readonly string product_database_ddq = InstallationInfo.GetInstance().GetDatabaseFilePath() + "\\Magiqpd.ddq";
        /// <summary>
        /// Stays empty until AddMainPart runs, and nothing in this class resets it. A non-empty
        /// value lets CreateBelviLixProductPackage run, and it means later hoods on the same
        /// instance are imported as ordinary hood parts.
        /// </summary>
        string m_mainPartHandle = "";
        readonly BelviLixPluginStatistics pluginStats;  
        /// <summary>
        /// Being a sorted set, identical handles collapse into one, and the order is string order
        /// rather than import order.
        /// </summary>
        private SortedSet<string> m_Package_partlist;


        /// <summary>
        /// Statistics are initialised once per instance here and are flushed in AddInsertStats.
        /// </summary>
        public BelviLixImporter()
        {
            pluginStats = new BelviLixPluginStatistics();
            pluginStats.InitializeStatistics(TelemetryServer.BelviLixTelemetryServer);
        }
        /// <summary>
        /// Runs the same type dispatch as ImportPackageToBelviLix on a background task, but without
        /// the database name rewrite, the exhaust spigot database, info text or statistics. The
        /// returned task is the continuation, so awaiting it surfaces the import's own exception.
        /// FromCurrentSynchronizationContext requires the caller to have a synchronization context,
        /// such as the UI thread.
        /// </summary>
        public Task ImportPackageToBelviLixAsync(ImportInfo Iinfo, ProductPackage package)
        {
            m_Package_partlist = new SortedSet<string>();
            // Evaluated on the calling thread before the task starts, not inside it.
            bool is_loaded = MagiComCommonUtils.IsBelviLixLoaded();
            bool importStarted = false;
            var t1 = Task.Factory.StartNew(() =>
            {
                // Each device gets the import's user code plus a running number, so with user code
                // K the devices become K1, K2 and so on, in product order across supply and
                // extract.
                int UserCodeCallIndex = 1;

                // If BelviLix is not loaded or an import is running, the task completes without
                // doing anything.
                if (is_loaded && !isImporting)
                {
                    // importStarted marks this call as the owner of the flag, so its continuation
                    // is the one that clears it.
                    lock (lockker) { isImporting = true; importStarted = true; };
                    AdjustInstallationHeigth(package, Iinfo);
                    foreach (QPDProduct product in package.products)
                    {
                        /*Devices instert*/
                        if (product is DeviceInfo)
                        {
                            // Only Supply and Extract devices are imported; a device with any
                            // other airside adds no handle.
                            if ((product as DeviceInfo).Airside == eAirSide.Supply)
                            {
                                m_Package_partlist.Add(ImportDevice((product as DeviceInfo), "dSupplyType",
                                  Iinfo.UserCode + (UserCodeCallIndex++), Iinfo.supplySystem.ID));
                            }
                            if ((product as DeviceInfo).Airside == eAirSide.Extract)
                            {
                                m_Package_partlist.Add(ImportDevice((product as DeviceInfo), "dExtractType",
                                  Iinfo.UserCode + (UserCodeCallIndex++), Iinfo.extractSystem.ID));
                            }

                        }
                        /*Light*/
                        if (product is Light || product is DistributionBox || product is Hood)
                        {
                            // The hood that becomes the main part carries the user-given product
                            // code and user code; any hood after it is imported under
                            // HOOD_PART_NAME.
                            if (product is Hood && m_mainPartHandle == string.Empty)
                            {
                                AddMainPart(product as Hood, Iinfo.ProductCode, Iinfo.UserCode);
                                m_Package_partlist.Add(m_mainPartHandle);
                            }
                            else
                            m_Package_partlist.Add(Import(product, product is Hood ? HOOD_PART_NAME : (product is DistributionBox? DISTRIBUTIONBOX_PART_NAME : LUMINARIES_PART_NAME)));
                           
                        }
                        /*Obstacle*/
                        if (product is Obstacle)
                        {
                            m_Package_partlist.Add(Import(product, OBSTACLE_PART_NAME));
                        }

                    }
                    // Without a main hood there is nothing to hold the package list, so the
                    // handles collected from a package without a hood are left unattached.
                    if (m_mainPartHandle != string.Empty && m_Package_partlist.Count > 0)
                        CreateBelviLixProductPackage();
                }
            });
            // Runs after t1 whether it completed or faulted, so the flag is cleared in both cases.
            Task t2 = t1.ContinueWith((earlierTask) =>
            {
                // Only the import that set the flag clears it, also when it failed.
                if (importStarted)
                {
                    lock (lockker) { isImporting = false; }
                }

                if (earlierTask.Exception != null)
                {
                    // Makes t2 fault with the first inner exception instead of completing
                    // normally.
                    throw earlierTask.Exception.InnerException;
                }
            },
            TaskScheduler.FromCurrentSynchronizationContext());
            return t2;
        }

        /// <summary>
        /// Runs on the calling thread. Apart from what the async path does, it rewrites database
        /// names in server IDs, reads exhaust spigots from a temporary database, can add info text
        /// and records statistics.
        /// </summary>
        public void ImportPackageToBelviLix(ImportInfo Iinfo, ProductPackage package)
        {
            m_Package_partlist = new SortedSet<string>();


            bool is_loaded = MagiComCommonUtils.IsBelviLixLoaded();

            int UserCodeCallIndex = 1;
            // Distinct device classes used in this import; AddInsertStats joins them with ';' into
            // ProductClass.
            List<string> productClasses = new List<string>();
            if (is_loaded)
            {
                AdjustInstallationHeigth(package, Iinfo);
                // Built before the loop because exhaust spigots below are created from this file,
                // and it is deleted once the loop is done.
                string m_eDatabase = GenerateTempDBForExhaustSpigots(package);

                foreach (QPDProduct product in package.products)
                {
                    // Must run before any import of this product, because ImportDevice and Import
                    // both read QpdServerID.
                    UpdateDatabaseVersionForQPDServerID(product);

                    /*Devices instert*/
                    if (product is DeviceInfo)
                    {

                        if ((product as DeviceInfo).Airside == eAirSide.Supply)
                        {
                            m_Package_partlist.Add(ImportDevice((product as DeviceInfo), "dSupplyType", Iinfo.UserCode + (UserCodeCallIndex++), Iinfo.supplySystem.ID));
                            if (!productClasses.Contains("dSupplyType"))
                            {
                                productClasses.Add("dSupplyType");
                            }
                        }
                        if ((product as DeviceInfo).Airside == eAirSide.Extract)
                        {
                            // Same "Exhaust spigot" test as in GenerateTempDBForExhaustSpigots, so
                            // each spigot handled here has an entry in the temporary database.
                            if (product.ProductCode.Contains("Exhaust spigot"))
                            {
                                m_Package_partlist.Add(ImportDevice((product as DeviceInfo), "dExtractType", Iinfo.UserCode + (UserCodeCallIndex++), Iinfo.extractSystem.ID, m_eDatabase));
                                if (!productClasses.Contains("dExtractType"))
                                {
                                    productClasses.Add("dExtractType");
                                }
                            }
                            else
                            {
                                m_Package_partlist.Add(ImportDevice((product as DeviceInfo), "dExtractType", Iinfo.UserCode + (UserCodeCallIndex++), Iinfo.extractSystem.ID));
                                if (!productClasses.Contains("dExtractType"))
                                {
                                    productClasses.Add("dExtractType");
                                }
                            }
                        }
                    }
                    /*Light*/
                    if (product is Light || product is DistributionBox || product is Hood)
                    {
                        if ((product is Hood) && m_mainPartHandle == string.Empty)
                        {
                            AddMainPart(product as Hood, Iinfo.ProductCode, Iinfo.UserCode);
                            m_Package_partlist.Add(m_mainPartHandle);
                        }
                        else m_Package_partlist.Add(Import(product, product is Hood ? HOOD_PART_NAME : (product is DistributionBox ? DISTRIBUTIONBOX_PART_NAME : LUMINARIES_PART_NAME)));   
                    }


                    /*Obstacle*/
                    if (product is Obstacle)
                    {
                        m_Package_partlist.Add(Import(product, OBSTACLE_PART_NAME));
                    }

                }
                QbaseHandler.DeleteDatabase(m_eDatabase);
                // Text is placed next to the main hood, so it is created after the loop has set
                // m_mainPartHandle.
                if (Iinfo.InsertTexting)
                    CreateInfoText(package, Iinfo);
                if (m_mainPartHandle != string.Empty && m_Package_partlist.Count > 0)
                    CreateBelviLixProductPackage();
                AddInsertStats(package, Iinfo.ProductCode, productClasses);

            }
        }

        /// <summary>
        /// Adds one insert record per hood in the package, each with the same class list, then
        /// flushes. A package without hoods records nothing, but the flush still runs.
        /// </summary>
        private void AddInsertStats(ProductPackage productPackage, string productCode, List<string> productClasses)
        {
            PluginStats stats = new PluginStats();

            foreach (QPDProduct product in productPackage.products)
            {
                if (product is Hood)
                {
                    // The user-given product code wins, and the hood's own code is used only when
                    // that is null or empty.
                    stats.ProductCode = string.IsNullOrEmpty(productCode) ? product.ProductCode : productCode;
                    stats.PluginName = PLUGIN_NAME;
                    stats.PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    stats.Platform = PLUGIN_PLATFORM;
                    stats.PlatformVersion = AutoCADUtils.GetAutoCADVersion();
                    stats.ManufacturerName = MANUFACTURER_NAME;
                    stats.ManufacturerId = MANUFACTURER_ID;
                    stats.ModuleName = MODULE_NAME;
                    stats.Discipline = Discipline.Ventilation.ToString();
                    stats.ProductClass = string.Join(";", productClasses);
                    stats.CustomClass = "kitchenHood";
                    stats.Action = global::BelviLix.Plugins.Statistics.Action.Insert;
                    pluginStats.AddInsertStatistics(stats);
                }
            }
            pluginStats.FlushStatistics();          
        }
        /// <summary>
        /// Collects every exhaust spigot device into a temporary .qpd file and returns its path;
        /// the caller passes that path to ImportDevice and deletes it afterwards.
        /// </summary>
        private string GenerateTempDBForExhaustSpigots(ProductPackage package)
        {

            string tempFile = Path.GetTempFileName();
            tempFile = Path.ChangeExtension(tempFile, "qpd");

            List<DeviceInfo> exhaustSpigots = new List<DeviceInfo>();
            foreach (QPDProduct product in package.products)
            {
                if (product is DeviceInfo && product.ProductCode.Contains("Exhaust spigot"))
                    exhaustSpigots.Add(product as DeviceInfo);
            }

            QbaseHandler dbHandler = new QbaseHandler(product_database_ddq, product_database);
            foreach (DeviceInfo exhaust in exhaustSpigots)
            {
                // The ID is rewritten before it is parsed, so the keys below are built from the
                // installed database name.
                UpdateDatabaseVersionForQPDServerID(exhaust);
                QPDUtils.GetProductKeyAndFamilyIDFromQpdServerID(exhaust.QpdServerID, out
                    string productKey, out string familyId);
                string key = GenerateExhaustSpigotDataID(exhaust);
                // The stored product name is the product key plus "-" and the connection count,
                // which is the same name ImportDevice builds for spigots before it looks them up.
                dbHandler.AddExhaustSpigotToTempDB(tempFile, key, "Exhaust spigot-*", productKey, productKey + "-" + exhaust.NumberOfConnections);
            }
            return tempFile;
        }

        private void UpdateDatabaseVersionForQPDServerID(QPDProduct product)
        {
            try
            {
                // Replaces the database segment from "Brarania" up to the next ';' with the
                // installed database name, in every place it occurs. Running it again changes
                // nothing because that name also starts with "Brarania". With no ';' after it,
                // Substring throws and the ID is left unchanged.
                int index = product.QpdServerID.IndexOf("Brarania");
                if (index > -1)
                {
                    int end = product.QpdServerID.IndexOf(";", index);
                    string utilityDbName = product.QpdServerID.Substring(index, end - index);
                    string installationDbName = Path.GetFileNameWithoutExtension(product_database);
                    product.QpdServerID = product.QpdServerID.Replace(utilityDbName, installationDbName);

                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes four characters starting at the first '-' and appends "-" plus the connection
        /// count. For "AAA-BBBB" with 2 connections, position is 3 and 3 + 4 &lt; 8, so the result
        /// is "AAAB-2". With no '-' at index 1 or later, or too few characters after it, the key is
        /// returned unchanged and without a suffix.
        /// </summary>
        private string GenerateExhaustSpigotDataID(DeviceInfo product)
        {       
            QbaseHandler dbHandler = new QbaseHandler(product_database_ddq, product_database);
            QPDUtils.GetProductKeyAndFamilyIDFromQpdServerID(product.QpdServerID, out string productKey, out string familyId);
            int position = productKey.IndexOf('-');
            if (position > 0 && position + 4 < productKey.Length)
            {
                productKey = productKey.Remove(position, 4);
                productKey = productKey + "-" + product.NumberOfConnections;
            }

            return productKey;
        }
        /// <summary>
        /// Writes a multiline text beside the main hood. It has the user code, one line per
        /// connection size for supply (TD) and extract (FD) devices, and then the supply and
        /// extract airflow totals joined by '/'. Any failure, such as an empty hood list or a
        /// missing main part, is caught and passed to an ErrorHandler instead of being thrown.
        /// </summary>
        private void CreateInfoText(ProductPackage productPackage, ImportInfo importInfo)
        {

            try
            {
                var origin = MagiComAttributeUtils.GetPartAttribute<Point3D>(m_mainPartHandle, PluginAttributes.PartPosition);
                Point3D text_origin = new Point3D(origin.X, origin.Y, origin.Z);
                var hoods = productPackage.GetAllHoods();
                // The text is offset along X by the largest of the first hood's width, height and
                // length in millimetres, plus 100. For a width of 1200, a height of 500 and a
                // length of 2000, the offset is 2100.
                var maxSize = Math.Max((double)hoods[0].hoodBuildInfo.Width.GetValue(LengthUnits.Millimeters), (double)hoods[0].hoodBuildInfo.Height.GetValue(LengthUnits.Millimeters));
                var textDistanceFromHood = Math.Max((double)hoods[0].hoodBuildInfo.Length.GetValue(LengthUnits.Millimeters), maxSize);
                text_origin.X += textDistanceFromHood + 100; // + 100 for one hood = 3.4m wide text.

                var supplyDevices = productPackage.GetAllDevicesOfAirside(eAirSide.Supply);
                var extractDevices = productPackage.GetAllDevicesOfAirside(eAirSide.Extract);

                StringBuilder textBuilder = new StringBuilder();
                textBuilder.Append(importInfo.UserCode + "\r\n");

                var supplyDevicesConSize = GetDevicesSortedByConnectionSize(supplyDevices);
                var extractDevicesConSize = GetDevicesSortedByConnectionSize(extractDevices);

                AppendDeviceSizesToTexting(ref textBuilder, supplyDevicesConSize, importInfo, "TD");
                AppendDeviceSizesToTexting(ref textBuilder, extractDevicesConSize, importInfo, "FD");
                AppendAirFlow(ref textBuilder, supplyDevicesConSize, importInfo);
                textBuilder.Append("/");
                AppendAirFlow(ref textBuilder, extractDevicesConSize, importInfo);

                string info = textBuilder.ToString();
                var text = AutoCADUtils.CreateMultilineText(info, text_origin, new Autodesk.AutoCAD.Geometry.Vector3d(1, 0, 0),
                    3400, "BraraniaTextStyle", 50);
            }
            catch (Exception ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.AddError(ex);
                errorHandler.AddError(new CustomException("Failed to create info text for Brarania Hood, please try importing the hood again."));
            }
        }

        /// <summary>
        /// Writes one line per size group as count x side - size. For example, two devices of size
        /// 125 on the supply side give "2xTD-125", with the size printed as the decimal key.
        /// </summary>
        private void AppendDeviceSizesToTexting(ref StringBuilder builder,Dictionary<decimal, List<DeviceInfo>> conSizeDevices, ImportInfo importInfo, string sideType)
        {
            foreach (var devicesSize in conSizeDevices)
            {
                var textLine = devicesSize.Value.Count.ToString() + "x" + sideType + "-" + devicesSize.Key.ToString();
                builder.Append(textLine);
                builder.Append("\r\n");
            }
        }

        /// <summary>
        /// Sums the user-given required airflow in litres per second over all groups and appends
        /// the total with no line break. An empty dictionary appends 0.
        /// </summary>
        private void AppendAirFlow(ref StringBuilder builder,Dictionary<decimal, List<DeviceInfo>> supplyDevicesConSize, ImportInfo importInfo)
        {
            decimal AFAmount = 0;
            foreach (var devicesSize in supplyDevicesConSize)
            {
                foreach (var device in devicesSize.Value)
                {
                    AFAmount += device.UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond);
                }
            }
            builder.Append(AFAmount);
        }
        /// <summary>
        /// Groups devices by connection size in millimetres; every device lands in exactly one
        /// list, and an empty input gives an empty dictionary.
        /// </summary>
        private Dictionary<decimal, List<DeviceInfo>> GetDevicesSortedByConnectionSize(List<DeviceInfo> devices)
        {
            Dictionary<decimal, List<DeviceInfo>> devicesBySize = new Dictionary<decimal, List<DeviceInfo>>();
            foreach (var device in devices)
            {
                var size = device.ConnectionSize.GetValue(LengthUnits.Millimeters);
                if (devicesBySize.Keys.Contains(size))
                {
                    devicesBySize[size].Add(device);
                }
                else
                {
                    List<DeviceInfo> value = new List<DeviceInfo>();
                    value.Add(device);
                    devicesBySize.Add(size, value);
                }
            }
            return devicesBySize;
        }

        /// <summary>
        /// Sets m_mainPartHandle, which CreateInfoText and CreateBelviLixProductPackage depend on,
        /// and stores the user code on that part.
        /// </summary>
        void AddMainPart(Hood hood, string UserGivenProductCode, string userCode)
        {
            m_mainPartHandle = Import(hood, HOOD_PART_NAME, UserGivenProductCode);
            MagiComAttributeUtils.SetPartAtt<string>(m_mainPartHandle, PluginAttributes.PartUserCode, userCode);
        }
        /// <summary>
        /// Attaches the collected handles to the main part and marks it as the package's main part
        /// for moving and hiding. Callers run it only when m_mainPartHandle is non-empty.
        /// </summary>
        void CreateBelviLixProductPackage()
        {
          
            MagiComAttributeUtils.SetPackageList(m_mainPartHandle, m_Package_partlist);
            MagiComAttributeUtils.SetPartAtt<string>(m_mainPartHandle, PluginAttributes.PMove, "All");
            MagiComAttributeUtils.SetPartAtt<string>(m_mainPartHandle, PluginAttributes.PHiding, "Hide");
            MagiComAttributeUtils.SetPartAtt<string>(m_mainPartHandle, PluginAttributes.PBehavior, "Main");
        }

        /// <summary>
        /// Registers the device's family and product key in the BelviLix project from the given
        /// database, creates an air terminal in SystemId with the required airflow, and returns its
        /// handle. If either value parsed from the server ID equals ErrorMessages.errorString, it
        /// throws instead.
        /// </summary>
        string ImportDevice(DeviceInfo device, string deviceType, string belvilixDuctSystemUserCode, string SystemId, string tempDatabase = "")
        {
            systems_list = MagiComCommonUtils.GetSystems(Discipline.Ductwork);

            QPDUtils.GetProductKeyAndFamilyIDFromQpdServerID(device.QpdServerID, out string productKey, out string familyId);
            if (familyId != ErrorMessages.errorString && productKey != ErrorMessages.errorString)
            {
                // An empty tempDatabase means the installed product database; only exhaust spigots
                // pass the temporary file.
                if (tempDatabase == string.Empty)
                    tempDatabase = product_database;
                if (productKey.Contains("Exhaust spigot"))
                {
                    // Matches the product name stored by GenerateTempDBForExhaustSpigots, which
                    // includes the connection count.
                    productKey = productKey + "-" + device.NumberOfConnections;
                }

                MagiComProjectUtils.AddDeviceToBelviLixProject(tempDatabase, deviceType, belvilixDuctSystemUserCode, familyId, productKey);

                double airflow = (double)device.UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond);

                string partHandle = MagiComPartsUtils.CreateAirTerminalDevice(deviceType, belvilixDuctSystemUserCode, familyId, productKey,
                    MagiComCommonUtils.GetTypeDefineByQPDClassName(deviceType), SystemId, device.Position, device.Direction, device.Normal, airflow, 0, 0);

                // A failure while setting these attributes is shown to the user, but the created
                // part handle is still returned.
                try
                {
                    if (device.SpecificAirFlow != null && device.SpecificAirFlow.GetValue(AirFlowUnits.LitersPerSecond) > 0)
                    {
                        MagiComAttributeUtils.SetPartAtt<double>(partHandle, "/Part/Qv_Hood_ForCalc/ls", (double)device.SpecificAirFlow.GetValue(AirFlowUnits.LitersPerSecond));
                    }
                    // The locked pressure drop is 20 Pa plus the dynamic pressure 0.5·ρ·v² at the
                    // connection. For a diameter of 125 mm and 50 L/s, the area is about 0.01227
                    // m², v is about 4.07 m/s, the dynamic pressure is about 9.96 Pa and the total
                    // is about 29.96 Pa.
                    if (device.IsLockedDp && MagiComCommonUtils.IsBelviLixLoaded(20183605))
                    {
                        double kitchenHoodDp = 20;
                        double densityAir = 1.2;

                        // The three characters after the first '-' in the product key are read as
                        // the diameter in millimetres. Substring throws if fewer than three
                        // characters follow, and the catch below reports that.
                        double diameterMM = (double)productKey.Substring(productKey.IndexOf('-') + 1, 3).ToDecimal();
                        double DiameterArea = Math.PI * Math.Pow( diameterMM / 2000, 2);
                        double flow_m3s = airflow / 1000;
                        double velocity = flow_m3s / DiameterArea;
                        double totalPressure = 0.5 * densityAir * Math.Pow(velocity, 2);

                        double pressureDrop = kitchenHoodDp + totalPressure;
                        MagiComAttributeUtils.SetPartAtt<double>(partHandle, "/part/dp_set/pa", pressureDrop);
                        MagiComAttributeUtils.SetPartAtt<int>(partHandle, "/internal/part/locked/dp", 1);
                    }        
                }
                catch (Exception ex)
                {
                    ErrorHandler errorHandler = new ErrorHandler();
                    errorHandler.ShowErrorToUser(new CustomException("Specific flow or pressure drop information missing from device: " + productKey +"\n\n" + ex.Message));
                }
               

                return partHandle;
            }

            throw new Exception("Importing failed");
        }
        /// <summary>
        /// Fetches the product's geometry stream from the QPD server using its ID and generated
        /// parameter string, then creates a custom object at the product's position and orientation
        /// with the given BOM name. The product code shown is UserGivenProductCode when it is
        /// non-empty, and the product's own code otherwise.
        /// </summary>
        string Import(QPDProduct product, string partNameInBOM, string UserGivenProductCode = "")
        {
            systems_list = MagiComCommonUtils.GetSystems(Discipline.Ductwork);

            QpdProductManager m_oQpd = new QpdProductManager("BelviLix plugin for Brarania");

            string sSpec = product.GenerateQPDParams();
            MemoryStream mStreamData = m_oQpd.GetQmodelAsStream(product.QpdServerID, sSpec);
            // Indexing systems_list[0] throws when the drawing has no ductwork system.
            string custom_object_handle = MagiComPartsUtils.CreateCustomObject(systems_list[0].ID, product.Position, product.Direction, product.Normal, partNameInBOM, string.IsNullOrEmpty(UserGivenProductCode) ? product.ProductCode : UserGivenProductCode, "");
            MagiComPartsUtils.SetGeometryForCustomObject(custom_object_handle, mStreamData, sSpec);
            return custom_object_handle;
        }

        string GetLispCommandZoomToHandle(string handle)
        {
            // Builds an AutoLISP expression that zooms to the entity with this handle; the
            // trailing (princ) keeps the command line from echoing a return value.
            return "(command \"_.ZOOM\" \"_O\" (handent \"" + handle + "\") \"\")(princ)\n";
        }
        string GetLispCommandPrompt(string message, string value)
        {
            return "(prompt \"" + message + ": " + value + "\")(princ)\n";
        }
        /// <param name="package">package to be imported, it will be updated so that Hood is on correct height </param>
        private void AdjustInstallationHeigth(ProductPackage package, ImportInfo Iinfo)
        {

            // Moves the first hood to floor Z plus the installation height and keeps every other
            // product's vertical offset from that hood, leaving X and Y unchanged. With floor Z 0,
            // a height of 2100, the hood at Z 500 and a light at Z 450, the hood ends at 2100 and
            // the light at 2050. Without hoods nothing moves.
            Point3D floorPosition = MagiComAttributeUtils.GetFloorPosition<Point3D>();
            List<Hood> hoods = package.GetAllHoods();
            if (hoods.Count > 0)
            {
                var hood = hoods.ElementAt(0);
                Vector3D hoodTranslate = new Vector3D(0, 0, floorPosition.Z + Iinfo.InstallationHeight_mm);
                Point3D hoodPosition = hood.Position;
                foreach (QPDProduct product in package.products)
                {
                    // The offset is taken before the position is overwritten on the next line.
                    Vector3D productTranslate = new Vector3D(0, 0, product.Position.Z - hoodPosition.Z);
                    product.Position = new Point3D(product.Position.X, product.Position.Y, hoodTranslate.Z);
                    if (!(product is Hood))
                    {
                        TranslateTransform3D translateMatrix = new TranslateTransform3D(productTranslate);
                        product.Position = translateMatrix.Transform(product.Position);
                    }
                }
            }

        }
    }
}
