/*
 * Imports a hood project into the open drawing and into the BelviLix project. ImportHoodProject
 * first derives heights and the matching products for each hood, builds the supply and extract
 * system choices and checks that the project has systems. It then shows a modal dialog. If the
 * dialog is accepted, it fetches product data, writes product databases, registers extract and
 * supply devices with BelviLix, then creates the drawing objects for each hood to insert and lets
 * the user jig them into place. All steps share the MagiCom instance and QPD manager created in
 * the constructor.
 */
using Bricscad.ApplicationServices;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.CAD.Utils;
using static BelviLix.Plugins.CAD.Utils.JigglerUtils;
using BelviLix.Plugins.CAD.ViewModels;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.HoodProject;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using static BelviLix.Plugins.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.CAD.HoodProject
{
    public class HoodProjectCADService : HoodProjectService
    {
        /// <summary>
        /// Product Class values that mark a product as extract or supply; only products with these
        /// classes are registered in BelviLix and given a system.
        /// </summary>
        public const string ExtractType = "dExtractType";
        public const string SupplyType = "dSupplyType";
        private readonly MagiComUtils magiComUtils;
        private readonly QPDManager qpdManager;

        public HoodProjectCADService(): base()
        {
            this.magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            this.qpdManager = new QPDManager();
        }

        /// <summary>
        /// The per-hood fields must be filled first, because SetSystems and EnableSystems walk
        /// hood.HoodProducts. Returns only the hoods whose jig ended with OK, or an empty list when
        /// the dialog is cancelled.
        /// </summary>
        public override List<HoodData> ImportHoodProject(Models.HoodProject.HoodProject hoodProject)
        {
            foreach (HoodData hood in hoodProject.Hoods)
            {
                hood.DefaultHeight = GetHoodHeight(hood);
                hood.DefaultConnectionHeight = GetConnectionHeight(hood);
                hood.HoodProducts = GetHoodProducts(hoodProject, hood);
            }

            var systems = SetSystems(hoodProject);
            var statusVentilationExtractSystems = systems.ventilationExtractSystem;
            var statusVentilationSupplySystems = systems.ventilationSupplySystem;
            // Throws when the BelviLix project has neither a supply nor an extract system, which
            // aborts the import before the dialog opens.
            var systemsEnabled = EnableSystems(hoodProject);
            CadHoodProjectViewModel _viewModel = new CadHoodProjectViewModel(hoodProject, statusVentilationSupplySystems, statusVentilationExtractSystems);
            _viewModel.SystemsEnabled = systemsEnabled;

            bool dialog = ShowHoodProjectDialog(hoodProject, _viewModel); 

            // Disposed before the result is checked, so the view model is released on both cancel
            // and accept.
            _viewModel.Dispose();

            if (!dialog)
            {
                return new List<HoodData>();
            }

            // The using block restores the cursor even if one of these steps throws.
            using (new BelviLix.Plugins.Application.Cursor.CursorWait())
            {
                base.FetchProductData(hoodProject);
                CreateHoodProductDatabase(ref hoodProject);
                CustomerSpecificData.GetApplicationNameVersion();
                AddHoodProductsToBelviLix(hoodProject);
            }

            return CreateProductToDrawing(hoodProject);
        }

        /// <summary>
        /// Places the hood project the web tool returned as an imported one is placed; returns the
        /// names of the placed hoods, empty when none was placed.
        /// </summary>
        public override string InsertHoodProject(Models.HoodProject.HoodProject hoodProject, InsertMode insertMode, object viewConfig = null, List<BelviLixProjectSystem> preSelectedSystems = null)
        {
            // Hood names are joined with a comma and space; for example, placed hoods "A" and "B"
            // give "A, B".
            return string.Join(", ", ImportHoodProject(hoodProject).Select(hood => hood.Name));
        }

        /// <summary>
        /// Registers each extract or supply product only once across all hoods to insert;
        /// addedProducts skips a product that a previous hood already registered. A non-zero status
        /// throws, which stops the remaining registrations, and products registered before that
        /// point stay in the project.
        /// </summary>
        private void AddHoodProductsToBelviLix(Models.HoodProject.HoodProject hoodProject)
        {
            List<HoodProduct> addedProducts = new List<HoodProduct>();
            foreach (HoodData hood in hoodProject.Hoods.Where(h => h.InsertHood))
            {
                foreach (HoodProduct hoodProduct in hood.HoodProducts.Where(p => p.GetType() != typeof(HoodOtherDevice) && !addedProducts.Contains(p)))
                {
                    switch (hoodProduct.Class)
                    {
                        case ExtractType:
                        case SupplyType:
                            int status = magiComUtils.AddDeviceToBelviLixProject(hoodProduct.QpdMemoryStream, hoodProduct.Class, hoodProduct.UserCode, hoodProduct.ID, null, out string productCode);
                            if (status != 0)
                            {
                                throw new Exception();
                            }
                            addedProducts.Add(hoodProduct);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the objects for each hood to insert, starts a jig for them and then creates the
        /// product package whatever the jig returned. A hood is added to the result only when the
        /// jig returned OK.
        /// </summary>
        private List<HoodData> CreateProductToDrawing(Models.HoodProject.HoodProject hoodProject)
        {
            List<HoodData> hoodDatas = new List<HoodData>();
            foreach (HoodData hood in hoodProject.Hoods.Where(h => h.InsertHood))
            {
                AcadHandlesList acadHandlesList = GetHandlesFromProductInstances(hood, out string mainHandle);
                IOrderedEnumerable<HoodProductInstance> instances = hood.ProductInstances.OrderBy(i => i.Position.Y);
                // The jig starts at X 0, at the Y of the instance with the largest Y and at the
                // hood's default height; for example, instances at Y 100 and 400 with
                // DefaultHeight 2400 give (0, 400, 2400).
                Point3D jiggingStartpoint = new Point3D(0, instances.LastOrDefault().Position.Y, hood.DefaultHeight);

                JigglingResult jiggingResult = JigglerUtils.Jigg(acadHandlesList, jiggingStartpoint, hood.HoodHeight);

                magiComUtils.CreateProductPackage(mainHandle, acadHandlesList, "ALL", "Show", "All", string.Empty);

                if (jiggingResult == JigglingResult.OK)
                {
                    hoodDatas.Add(hood);
                }
            }

            return hoodDatas;
        }

        /// <summary>
        /// Creates one drawing object for each pairing of an instance with a product variant whose
        /// ProductCode equals the instance's VariantProductCode. mainHandle becomes the handle of
        /// the instance with the highest Z; OrderBy is stable, so of instances with equal Z the one
        /// listed last wins. If that instance created no object, the first handle is used, and it
        /// stays null when no object was created.
        /// </summary>
        private AcadHandlesList GetHandlesFromProductInstances(HoodData hood, out string mainHandle)
        {
            mainHandle = string.Empty;
            HoodProductInstance lastPosition = hood.ProductInstances.OrderBy(p => p.Position.Z).LastOrDefault();
            AcadHandlesList handles = new AcadHandlesList();
            foreach (HoodProductInstance instance in hood.ProductInstances)
            {
                foreach (HoodProduct hoodProduct in hood.HoodProducts)
                {
                    foreach (AirDeviceVariant variant in hoodProduct.Variants.Where(variant => variant.ProductCode == instance.VariantProductCode))
                    {

                        switch (instance)
                        {
                            case HoodAirDeviceInstance hoodAirDeviceInstance:
                                string accessoryHandle = CreateAirDeviceInstance(hoodProduct, hood, hoodAirDeviceInstance);
                                handles.Add(accessoryHandle);
                                if (hoodAirDeviceInstance == lastPosition)
                                {
                                    mainHandle = accessoryHandle;
                                }
                                break;
                            case HoodOtherDeviceInstance hoodOtherDeviceInstance:
                                string customObjectHandle = CreateOtherDeviceInstance(hood, hoodOtherDeviceInstance);
                                handles.Add(customObjectHandle);
                                // Other devices are created first and then get their geometry from
                                // the product's model stream using the matching variant's
                                // parameters.
                                magiComUtils.SetGeometryForCustomObject_QModel(customObjectHandle, hoodProduct.GetModelStream(), variant.GeometryModelParams);

                                if (hoodOtherDeviceInstance == lastPosition)
                                {
                                    mainHandle = customObjectHandle;
                                }
                                break;
                        }
                    }
                }
            }

            if(mainHandle == string.Empty)
            {
                mainHandle = handles.FirstOrDefault();
            }

            return handles;
        }

        /// <summary>
        /// Returns null when the product is not a HoodProduct. The class decides the system: the
        /// extract class uses the hood's selected extract system, and every other class uses the
        /// supply system. The position is transformed by the current UCS, and the second axis is
        /// fixed at (0, 0, 1).
        /// </summary>
        private string CreateAirDeviceInstance(DBCommon product, HoodData hood, HoodAirDeviceInstance instance)
        {
            HoodProduct hoodProduct = product as HoodProduct;

            if (hoodProduct == null)
            {
                return null;
            }

            Point3D placementPoint = instance.Position;
            Vector3D hoodDirection = new Vector3D(instance.Direction.X, instance.Direction.Y, instance.Direction.Z);
            Vector3D UCSYAxis = new Vector3D(0, 0, 1);

            string belviLixHandle = magiComUtils.CreateAirTerminalDevice(
                product.Class,
                hoodProduct.UserCode,
                product.ID,
                hoodProduct.Variants.Find(v => v.ProductCode == instance.VariantProductCode).ID,
                MagiDefines.GetTypeDefineByQPDClassName(product.Class),
                product.Class == ExtractType ? hood.SelectedExtractSystem.ID : hood.SelectedSupplySystem.ID,
                ACADUtils.TransformByUCSNoInverse(placementPoint),
                hoodDirection,
                UCSYAxis,
                instance.AirFlow,
                0,
                0);

            return belviLixHandle;
        }

        /// <summary>
        /// Other devices are always attached to the hood's selected extract system. The variant
        /// product code and the hood name are passed to the custom object.
        /// </summary>
        private string CreateOtherDeviceInstance(HoodData hood, HoodOtherDeviceInstance instance)
        {
            Point3D placementPoint = instance.Position;
            Vector3D hoodDirection = new Vector3D(instance.Direction.X, instance.Direction.Y, instance.Direction.Z);
            Vector3D UCSYAxis = new Vector3D(0, 0, 1);

            string belviLixHandle = magiComUtils.CreateCustomObject(
                hood.SelectedExtractSystem.ID,
                ACADUtils.TransformByUCSNoInverse(placementPoint),
                hoodDirection,
                UCSYAxis,
                instance.VariantProductCode,
                hood.Name,
                ""); 
            return belviLixHandle;
        }

        /// <summary>
        /// Builds the supply and extract system lists for the dialog and gives each hood a default
        /// selection. A "Select system" placeholder of type -1 goes first only when a list has more
        /// than one system. With one system that system is the default; with several, the
        /// placeholder is the default. A hood without a product of that kind, or one for an empty
        /// list, gets an empty-named dummy instead of null.
        /// </summary>
        private (List<BelviLixProjectSystem> ventilationSupplySystem, List<BelviLixProjectSystem> ventilationExtractSystem) SetSystems(Models.HoodProject.HoodProject hoodProject)
        {
            // supply system
            List<BelviLixProjectSystem> ventilationSupplySystem = new List<BelviLixProjectSystem>();
            ventilationSupplySystem.AddRange(CADSystemsService.GetVentilationSupplySystems());

            if (ventilationSupplySystem.Count > 1)
            {
                ventilationSupplySystem.Insert(0, BelviLixProjectSystem.DummySystem("Select system", (MagiDefines.EWA_SystemType)(-1)));
            }

            // extract system
            List<BelviLixProjectSystem> ventilationExtractSystem = new List<BelviLixProjectSystem>();
            ventilationExtractSystem.AddRange(CADSystemsService.GetVentilationExtractSystems());

            if (ventilationExtractSystem.Count > 1)
            {
                ventilationExtractSystem.Insert(0, BelviLixProjectSystem.DummySystem("Select system", (MagiDefines.EWA_SystemType)(-1)));
            }

            foreach (HoodData hood in hoodProject.Hoods)
            {
                // Set selected systems
                foreach (HoodProduct hoodProduct in hood.HoodProducts.Where(p => p.GetType() != typeof(HoodOtherDevice)))
                {
                    switch (hoodProduct.Class)
                    {
                        case SupplyType:
                            hood.SelectedSupplySystem = ventilationSupplySystem.FirstOrDefault();
                            break;
                        case ExtractType:
                            hood.SelectedExtractSystem = ventilationExtractSystem.FirstOrDefault();
                            break;
                    }
                }

                if (hood.SelectedSupplySystem == null)
                {
                    hood.SelectedSupplySystem = BelviLixProjectSystem.DummySystem("");
                }

                if (hood.SelectedExtractSystem == null)
                {
                    hood.SelectedExtractSystem = BelviLixProjectSystem.DummySystem("");
                }

            }

            return (ventilationSupplySystem, ventilationExtractSystem);

        }
        /// <summary>
        /// Sets SupplySystemsEnabled or ExtractSystemsEnabled on each hood that has a product of
        /// that kind, then checks that the project offers the needed kind. The result becomes the
        /// view model's SystemsEnabled.
        /// </summary>
        private bool EnableSystems(Models.HoodProject.HoodProject hoodProject)
        {
            bool ventilationSupplySystemStatus = CADSystemsService.GetVentilationSupplySystems().Count > 0;
            bool ventilationExtractSystemStatus = CADSystemsService.GetVentilationExtractSystems().Count > 0;

            if (!ventilationSupplySystemStatus && !ventilationExtractSystemStatus)
            {
                throw new Exception("BelviLix project needs to contain at least one supply or extract system");
            }

            List<string> hoodExtract = new List<string>();
            List<string> hoodSupply = new List<string>();

            foreach (HoodData hood in hoodProject.Hoods)
            {
                foreach (HoodProduct hoodProduct in hood.HoodProducts.Where(p => p.GetType() != typeof(HoodOtherDevice)))
                {
                    switch (hoodProduct.Class)
                    {
                        case SupplyType:
                            hoodSupply.Add(hoodProduct.Class);
                            hood.SupplySystemsEnabled = true;
                            break;
                        case ExtractType:
                            hoodExtract.Add(hoodProduct.Class);
                            hood.ExtractSystemsEnabled = true;
                            break;
                    }
                }
            }

            // Both kinds missing already threw above, so at most one kind is missing here. A
            // missing supply kind is checked first, and when it applies the extract check is
            // skipped. A missing kind clears that flag on every hood, not only on the hoods that
            // need it.
            if (!ventilationSupplySystemStatus && hoodSupply.Count > 0)
            {
                System.Windows.MessageBox.Show("Hood requires a Supply System. Please add a system to BelviLix.", "NOTE!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                hoodProject.Hoods.ForEach(e => e.SupplySystemsEnabled = false);
                return false;
            }
            else if (!ventilationExtractSystemStatus && hoodExtract.Count > 0)
            {
                System.Windows.MessageBox.Show("Hood requires an Extract System. Please add a system to BelviLix.", "NOTE!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                hoodProject.Hoods.ForEach(e => e.ExtractSystemsEnabled = false);
                return false;
            }

            return true;
        }

        private bool ShowHoodProjectDialog(Models.HoodProject.HoodProject hoodProject, CadHoodProjectViewModel viewModel)
        {
            bool? windowResult = false;
            HoodProjectView view = new HoodProjectView(viewModel);
            windowResult = view.ShowDialog();
            // A null dialog result counts as cancelled.
            return windowResult.HasValue && windowResult.Value;
        }

        /// <summary>
        /// Products with a blank class, HoodOtherDevice products and products with an empty QPD
        /// stream get no database.
        /// </summary>
        private void CreateHoodProductDatabase(ref Models.HoodProject.HoodProject hoodProject)
        {
            // Do not create dummy product's databases
            foreach (HoodProduct hoodProduct in hoodProject.HoodProducts.Where(p => !string.IsNullOrWhiteSpace(p.Class) && p.GetType() != typeof(HoodOtherDevice)))
            {
                if (hoodProduct.QpdMemoryStream.Length != 0)
                {
                    qpdManager.CreateHoodProductDatabaseStream(hoodProduct);
                }
            }
        }

        /// <summary>
        /// Uses the highest instance Z, cut to an int; for example, 2450.7 gives 2450. Point3D is a
        /// struct, so with no instances LastOrDefault yields (0,0,0) and the height is 0.
        /// </summary>
        private int GetHoodHeight(HoodData hood)
        {
            List<Point3D> points = hood.ProductInstances.Select(instance => instance.Position).ToList();
            points = points.OrderBy(p => p.Z).ToList();

            return (int)points.LastOrDefault().Z;
        }
        /// <summary>
        /// Takes the Z of the first air device instance in list order, not the highest one, and
        /// returns 0 when the hood has no air device instance.
        /// </summary>
        private int GetConnectionHeight(HoodData hood)
        {
            foreach (HoodProductInstance instance in hood.ProductInstances)
            {
                if (instance is HoodAirDeviceInstance airDeviceInstance)
                {
                    Point3D position = airDeviceInstance.Position;
                    return (int)position.Z;
                }
            }

            return 0;
        }

        /// <summary>
        /// Collects, without duplicates and in order of first match, every project product that has
        /// a ProductCode equal to some instance's FamilyProductCode.
        /// </summary>
        private List<HoodProduct> GetHoodProducts(Models.HoodProject.HoodProject hoodProject, HoodData hood)
        {
            List<HoodProduct> products = new List<HoodProduct>();

            foreach (HoodProductInstance instance in hood.ProductInstances)
            {
                foreach (HoodProduct product in hoodProject.HoodProducts)
                {
                    foreach (ProductCode code in product.ProductCodes)
                    {
                        if (instance.FamilyProductCode == code.Value && !products.Contains(product))
                        {
                            products.Add(product);
                        }
                    }
                }
            }
            return products;
        }
    }
}
