/*
 * Backs a WPF grid of air-device rows (ProductModelNew). The grid serves one of three uses:
 * inserting new devices, adding devices to spaces, or comparing a pre and post product set, chosen
 * by which constructor is called. Each constructor fills ProductModels from its inputs, then sets
 * column visibility through ViewConfig and the airflow title from PlatformSettings. The edit-panel
 * properties act on the selected rows: getters show a value only when one row is selected (or all
 * selected rows agree), while setters write to every selected row and raise notifications for the
 * fields that depend on them. LoadSelectedProductModelValues is meant to run after the selection
 * changes, so the preview image and all panel bindings re-read their values. Static
 * ProductModelNew members (AllProductsModels, ViewModel, IsAutoCad) are shared across instances
 * and are cleared or overwritten while rows are built.
 */
using BrivoLin.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Models.Ventilation;
using System.Windows.Media;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertProductsViewModelNew : VMBase
    {
        /// <summary>
        /// One row per air device or placed instance. The IsSelected flag on each row is what every
        /// aggregated edit property below filters on, and the constructors only append to this
        /// list.
        /// </summary>
        public List<ProductModelNew> ProductModels { get; set; } = new List<ProductModelNew>();

        /// <summary>
        /// Column widths used by the width properties further down. Those return either the
        /// constant or 0, and a width of 0 is how an optional column is hidden.
        /// </summary>
        public const int STANDARD_COLUMN_WIDTH = 110;
        public const int OPERATION_COLUMN_WIDTH = 100;
        public const int SPACE_COLUMN_WIDTH = 130;
        public const int MC_DATASET_COLUMN_WIDTH = 130;
        public const int ORIG_VARIANT_COLUMN_WIDTH = 180;
        public const int MARK_COLUMN_WIDTH = 60;
        public const int VARIANT_COLUMN_WIDTH = 300;
        public const int PRODUCT_COLUMN_WIDTH = 260;

        /// <summary>
        /// Unit text inside the initial AirflowTitle. SetViewColumnTitlesAndUnits replaces this
        /// substring with the configured unit, so it must match the text in the title's
        /// parentheses.
        /// </summary>
        private const string DefaultAirflowUnit = "l/s";
        public string AirflowTitle { get; set; } = $"{Resources.AirflowText} (l/s)";   
        /// <summary>
        /// Backing field for ModelImageStream, holding the preview image of the current selection.
        /// </summary>
        private MemoryStream imageStream;

        /// <summary>
        /// View model for inserting and showing added air devices in model
        /// </summary>
        /// <param name="products">Newly created air devices</param>
        /// <param name="ventilationSystems">Ventilation systems</param>
        /// <param name="pipingSystems">Piping systems</param>
        /// <param name="isAutoCad">Whether the host platform is AutoCAD</param>
        /// <param name="selectedSystems">Previously selected systems</param>
        /// <param name="settings">BelviLix settings</param>
        /// <param name="config">Configuration depicts which columns to show</param>
        /// <param name="drainageSystems">Drainage systems</param>
        public InsertProductsViewModelNew(List<AirDevice> products, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems, 
            bool isAutoCad = true, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null, InsertProductsViewConfig config = null, List<BelviLixProjectSystem> drainageSystems = null)
        {
            // Empties the static list shared by all row models, so rows left from an earlier view
            // model do not remain in it.
            ProductModelNew.AllProductsModels?.Clear();
            Products = products;
            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
            DrainageSystems = drainageSystems;
            IsAutoCad = isAutoCad;

            // This constructor never sets Spaces, so FillProductModels takes its per-product
            // branch. That branch builds one row per device and does not read ViewConfig before it
            // possibly assigns one for fan coils.
            FillProductModels(ventilationSystems, pipingSystems, selectedSystems, drainageSystems);
            VisibilityRoomColumns = false;
            // Runs after the rows exist because a non-default airflow unit is pushed into each
            // existing row.
            SetViewColumnTitlesAndUnits(settings);
            // Depends on Products, which is assigned above.
            SetDrainageSystemEnabled();

            // FillProductModels may already have set ViewConfig for a fan coil, and that value is
            // kept when no config is passed. A config passed by the caller always replaces it.
            if (config == null && ViewConfig == null) ViewConfig = GetDefaultConfig();
            else if (config != null) ViewConfig = config;

            // Overrides any caller value: the MC dataset column shows only when the customer flag
            // and the Revit-with-MC setting are both on. Showing it also forces the user code
            // column on.
            ViewConfig.ShowMcDataSetColumn = CustomerSpecificData.AddProductToDataset && PlatformSettings.Get().IsRevitWithMc;
            if (ViewConfig.ShowMcDataSetColumn) ViewConfig.ShowUserCodeColumn = true;
        }

        /// <summary>
        /// View model for add products to a space command
        /// </summary>
        /// <param name="spaceProject">Products already placed in the model</param>
        /// <param name="ventilationSystems">Ventilation systems</param>
        /// <param name="pipingSystems">Piping systems</param>
        /// <param name="config">Configuration depicts which columns to show</param>
        /// <param name="selectedSystems">Previously selected systems</param>
        /// <param name="settings">BelviLix settings</param>
        /// <param name="isAcad">Whether the host platform is AutoCAD</param>
        public InsertProductsViewModelNew(SpaceProject spaceProject, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems = null, 
            InsertProductsViewConfig config = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null, bool isAcad = false)
        {
            // Set first because FillProductModels copies it into the static
            // ProductModelNew.IsAutoCad.
            IsAutoCad = isAcad;
            // With floors, the spaces of every floor are merged into one list; otherwise the
            // project's own space list is used. Only the second path empties the shared static row
            // list here.
            if (spaceProject.Floors != null && spaceProject.Floors?.Count > 0)
            {
                var spaces = new Spaces();
                foreach (var floor in spaceProject.Floors)
                {
                    spaces.AddRange(floor.SpaceList);
                }
                Spaces = spaces;
            }
            else
            {
                ProductModelNew.AllProductsModels?.Clear();
                Spaces = spaceProject.SpaceList;
            }

            Products = spaceProject.AirDevices;
            // Must come before FillProductModels, whose space branch reads
            // ViewConfig.ShowProductsToDelete.
            SetViewConfiguration(config);
            ViewConfig.ShowMcDataSetColumn = CustomerSpecificData.AddProductToDataset && PlatformSettings.Get().IsRevitWithMc;
            if (ViewConfig.ShowMcDataSetColumn) ViewConfig.ShowUserCodeColumn = true;

            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
            // No drainage list is passed here and DrainageSystems stays null, which collapses the
            // drainage combo.
            FillProductModels(ventilationSystems, pipingSystems, selectedSystems);
            SetViewColumnTitlesAndUnits(settings);
            VisibilityRoomColumns = true;
            // Column visibility for spaces follows the config, while the room columns are always
            // shown for this command.
            VisibilitySpaceColumn = ViewConfig.ShowSpaceColumn;
        }

        /// <summary>
        /// View model for comparing two Product Sets 
        /// </summary>
        /// <param name="preProductSet">Pre product set</param>
        /// <param name="postProductSet">Post product set</param>
        /// <param name="ventilationSystems">Ventilation systems</param>
        /// <param name="pipingSystems">Piping systems</param>
        /// <param name="config">Configuration depicts which columns to show</param>
        /// <param name="settings">BelviLix settings</param>
        public InsertProductsViewModelNew(ProductSet preProductSet, ProductSet postProductSet, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems = null, 
            InsertProductsViewConfig config = null, PlatformSettings settings = null)
        {
            // FillProductModels is not used by this constructor, so the static ViewModel and
            // IsAutoCad on ProductModelNew are left as they were.
            ProductModelNew.AllProductsModels?.Clear();
            SetViewConfiguration(config);

            ViewConfig.ShowMcDataSetColumn = CustomerSpecificData.AddProductToDataset && PlatformSettings.Get().IsRevitWithMc;
            if (ViewConfig.ShowMcDataSetColumn) ViewConfig.ShowUserCodeColumn = true;

            VisibilitySpaceColumn = ViewConfig.ShowSpaceColumn;

            // Must be set before FillProductModelsForUpdateCommand, which resolves each post-set
            // instance against Products.
            Products = postProductSet.AirDevices;
            FillProductModelsForUpdateCommand(preProductSet, postProductSet, ventilationSystems);

            // Assigned after the rows are built; the rows receive the ventilation list directly as
            // a parameter instead.
            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
        }

        #region View specific properties

        public List<BelviLixProjectSystem> VentilationSystems { get; set; }
        public List<BelviLixProjectSystem> PipingSystems { get; set; }
        /// <summary>
        /// Supply-line piping systems that serve cooling. Systems typed Spare qualify for both the
        /// cooling and the heating lists. PipingSystems is expected to be non-null when this is
        /// read.
        /// </summary>
        public List<BelviLixProjectSystem> CoolingSystems
        {
            get
            {
                // First narrows to supply lines, then to cooling or Spare pipe types.
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.WallWater_SupplyLine);
                var supplySystems = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Cooling || sys.PipeSystemType == Utils.PipeSystemType.Spare);
                return supplySystems;
            }
        }
        /// <summary>
        /// Heating counterpart of CoolingSystems over supply lines; Spare systems appear in both.
        /// </summary>
        public List<BelviLixProjectSystem> HeatingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.WallWater_SupplyLine);
                var supplySystems = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Heating || sys.PipeSystemType == Utils.PipeSystemType.Spare);
                return supplySystems;
            }
        }
        /// <summary>
        /// Return-line systems of cooling or Spare type, listed in the cooling return combo.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnCoolingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.WallWater_ReturnLine);
                var returnSystems = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Cooling || sys.PipeSystemType == Utils.PipeSystemType.Spare);
                return returnSystems;
            }
        }
        /// <summary>
        /// Return-line systems of heating or Spare type, listed in the heating return combo.
        /// </summary>
        public List<BelviLixProjectSystem> ReturnHeatingSystems
        {
            get
            {
                var systems = PipingSystems.FindAll(sys => sys.SystemTypeID == MagiDefines.EWA_SystemType.WallWater_ReturnLine);
                var returnSystems = systems.FindAll(sys => sys.PipeSystemType == Utils.PipeSystemType.Heating || sys.PipeSystemType == Utils.PipeSystemType.Spare);
                return returnSystems;
            }
        }
        /// <summary>
        /// A null list collapses the drainage combo through VisibilityDrainageCombo.
        /// </summary>
        public List<BelviLixProjectSystem> DrainageSystems { get; set; }

        /// <summary>
        /// Systems offered in the ventilation combo. One selected row gives that row's
        /// SystemsByType, and three selected rows of one class give the first row's list. Rows of
        /// mixed classes, or no selection, give the full VentilationSystems. Reading it also
        /// announces SelectedSystem, so the combo re-reads its chosen item after its item list
        /// changes.
        /// </summary>
        public List<BelviLixProjectSystem> VentilationSystemsByType
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                NotifyPropertyChanged(nameof(SelectedSystem));
                if (selectedProdModels.Count == 1)
                {
                    return selectedProdModels[0].SystemsByType;
                }
                else if (selectedProdModels.Count > 0)
                {
                    var className = selectedProdModels[0].ClassName;
                    var sameClassProducts = selectedProdModels.FindAll(model => model.ClassName == className);
                    if (sameClassProducts.Count == selectedProdModels.Count) return selectedProdModels[0].SystemsByType;
                }
                return VentilationSystems;
            }
        }
        /// <summary>
        /// Shows a system only for a single selection and null otherwise, so a multi-selection
        /// displays an empty combo. Setting it writes the value to every selected row at once.
        /// </summary>
        public BelviLixProjectSystem SelectedSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected)
                    {
                        prodModel.SelectedSystem = value;
                    }
                }
                NotifyPropertyChanged(nameof(SelectedSystem));
            }
        }
        /// <summary>
        /// Same single-read, multi-write pattern. Changing the supply system also refreshes the
        /// specific heat capacity, its enabled state and the cooling flow, which all read this
        /// system.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedCoolingSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.SelectedCoolingSystem = value;
                }
                NotifyPropertyChanged(nameof(SelectedCoolingSystem));
                NotifyPropertyChanged(nameof(CoolingSysSpecificHeatCapacity));
                NotifyPropertyChanged(nameof(CoolingSpecificHeatCapacityEnabled));
                NotifyPropertyChanged(nameof(CoolingFlow));
            }
        }
        /// <summary>
        /// Return side of the cooling pair. CoolingFlow uses this system's Temp1, so it is
        /// refreshed along with the return heat capacity fields.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingReturnSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedCoolingRetSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.SelectedCoolingRetSystem = value;
                }
                NotifyPropertyChanged(nameof(SelectedCoolingReturnSystem));
                NotifyPropertyChanged(nameof(CoolingRetSysSpecificHeatCapacity));
                NotifyPropertyChanged(nameof(CoolingReturnSpecificHeatCapacityEnabled));
                NotifyPropertyChanged(nameof(CoolingFlow));
            }
        }
        /// <summary>
        /// Heating supply system with the same single-read, multi-write behaviour; the dependent
        /// heat capacity, enabled state and heating flow are refreshed.
        /// </summary>
        public BelviLixProjectSystem SelectedHeatingSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedHeatingSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.SelectedHeatingSystem = value;
                }
                NotifyPropertyChanged(nameof(SelectedHeatingSystem));
                NotifyPropertyChanged(nameof(HeatingSysSpecificHeatCapacity));
                NotifyPropertyChanged(nameof(HeatingSpecificHeatCapacityEnabled));
                NotifyPropertyChanged(nameof(HeatingFlow));
            }
        }
        /// <summary>
        /// Return side of the heating pair; HeatingFlow reads its Temp1 and is refreshed with it.
        /// </summary>
        public BelviLixProjectSystem SelectedHeatingReturnSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedHeatingRetSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.SelectedHeatingRetSystem = value;
                }
                NotifyPropertyChanged(nameof(SelectedHeatingReturnSystem));
                NotifyPropertyChanged(nameof(HeatingRetSysSpecificHeatCapacity));
                NotifyPropertyChanged(nameof(HeatingReturnSpecificHeatCapacityEnabled));
                NotifyPropertyChanged(nameof(HeatingFlow));
            }
        }

        /// <summary>
        /// Shows 0 unless exactly one row is selected and it has a cooling supply system. The
        /// setter writes to every selected row, whether or not that row has a system.
        /// </summary>
        public double CoolingSysSpecificHeatCapacity
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1 && selectedProdModels[0].SelectedCoolingSystem != null)
                {
                    return selectedProdModels[0].CoolingSysSpecificHeatCapacity;
                } else return 0;
            }
            set {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.CoolingSysSpecificHeatCapacity = value;
                }
                NotifyPropertyChanged(nameof(CoolingSysSpecificHeatCapacity));
            }
        }
        public bool CoolingSpecificHeatCapacityEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                // Only the first selected product is checked for being a ClimateBeam. The field is
                // locked when no system is chosen, when several products are selected (the system
                // then reads as null), or when the system's value is set by BelviLix.
                if (selectedProdModels.Count > 0 && selectedProdModels[0].Product is ClimateBeam)
                {
                    if (SelectedCoolingSystem == null || SelectedCoolingSystem.ShcValueDefineByBelviLix)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Return-side counterpart of the cooling heat capacity, with the same 0 fallback.
        /// </summary>
        public double CoolingRetSysSpecificHeatCapacity
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1 && selectedProdModels[0].SelectedCoolingRetSystem != null)
                {
                    return selectedProdModels[0].CoolingRetSysSpecificHeatCapacity;
                }
                else return 0;
            }
            set {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.CoolingRetSysSpecificHeatCapacity = value;
                }
                NotifyPropertyChanged(nameof(CoolingRetSysSpecificHeatCapacity));
            }
        }
        /// <summary>
        /// Same locking rule as the cooling supply field, applied to the cooling return system.
        /// </summary>
        public bool CoolingReturnSpecificHeatCapacityEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count > 0 && selectedProdModels[0].Product is ClimateBeam)
                {
                    if (SelectedCoolingReturnSystem == null || SelectedCoolingReturnSystem.ShcValueDefineByBelviLix)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Heating supply heat capacity, 0 unless a single selected row has a heating system.
        /// </summary>
        public double HeatingSysSpecificHeatCapacity
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1 && selectedProdModels[0].SelectedHeatingSystem != null)
                {
                    return selectedProdModels[0].HeatingSysSpecificHeatCapacity;
                }
                else return 0;
            }
            set {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.HeatingSysSpecificHeatCapacity = value;
                }
                NotifyPropertyChanged(nameof(HeatingSysSpecificHeatCapacity));
            }
        }
        /// <summary>
        /// Locked unless the first selected row is a climate beam with a heating system whose value
        /// BelviLix does not define.
        /// </summary>
        public bool HeatingSpecificHeatCapacityEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count > 0 && selectedProdModels[0].Product is ClimateBeam)
                {
                    if (SelectedHeatingSystem == null || SelectedHeatingSystem.ShcValueDefineByBelviLix)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Heating return heat capacity with the same single-selection rule.
        /// </summary>
        public double HeatingRetSysSpecificHeatCapacity
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1 && selectedProdModels[0].SelectedHeatingRetSystem != null)
                {
                    return selectedProdModels[0].HeatingRetSysSpecificHeatCapacity;
                }
                else return 0;
            }
            set {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.HeatingRetSysSpecificHeatCapacity = value;
                }
                NotifyPropertyChanged(nameof(HeatingRetSysSpecificHeatCapacity));
            }
        }
        /// <summary>
        /// Same locking rule, applied to the heating return system.
        /// </summary>
        public bool HeatingReturnSpecificHeatCapacityEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count > 0 && selectedProdModels[0].Product is ClimateBeam)
                {
                    if (SelectedHeatingReturnSystem == null || SelectedHeatingReturnSystem.ShcValueDefineByBelviLix)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the global PlatformSettings, not the IsAutoCad property. Outside AutoCAD it
        /// follows the pipe combo, which shows only when some row is a cooling beam or fan coil.
        /// </summary>
        public Visibility VisibilityHeatCapacityFields
        {
            get
            {
                if (PlatformSettings.Get().IsAutoCad) return Visibility.Collapsed;
                return VisibilityPipeSystemsCombo;
            }
        }

        /// <summary>
        /// Single-read, multi-write like SelectedSystem.
        /// </summary>
        public BelviLixProjectSystem SelectedDrainageSystem
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].SelectedDrainageSystem : null;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected) prodModel.SelectedDrainageSystem = value;
                }
                NotifyPropertyChanged(nameof(SelectedDrainageSystem));
            }
        }
        /// <summary>
        /// The setter skips selected rows that are not cooling devices, so a mixed selection
        /// updates only the cooling ones. The getter shows 0 for anything but a single selection.
        /// </summary>
        public double CoolingPower
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].CoolingPower : 0;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected && prodModel.IsCoolingDevice) prodModel.CoolingPower = value;
                }
                NotifyPropertyChanged(nameof(CoolingPower));
            }
        }
        /// <summary>
        /// The setter updates only selected rows that are heating devices; the getter shows 0
        /// unless one row is selected.
        /// </summary>
        public double HeatingPower
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count == 1 ? selectedProdModels[0].HeatingPower : 0;
            }
            set
            {
                foreach (var prodModel in ProductModels)
                {
                    if (prodModel.IsSelected && prodModel.IsHeatingDevice) prodModel.HeatingPower = value;
                }
                NotifyPropertyChanged(nameof(HeatingPower));
            }
        }
        /// <summary>
        /// Fluid flow from power: |P / (density × specific heat × (supply Temp1 − return Temp1))|,
        /// using the supply system's density. Example: power 1200, density 1000, heat capacity 4,
        /// supply 14 and return 17 give 1200 / (1000 × 4 × −3) = −0.1, shown as 0.1. With several
        /// rows selected both systems read null, so it shows 0. Writes are ignored.
        /// </summary>
        public double CoolingFlow
        {
            get {
                if(SelectedCoolingSystem != null && SelectedCoolingReturnSystem != null)
                {
                    var flow = Math.Abs(CoolingPower/(SelectedCoolingSystem.FluidDensity * CoolingSysSpecificHeatCapacity * (SelectedCoolingSystem.Temp1-SelectedCoolingReturnSystem.Temp1)));
                    return flow;
                }
                return 0;
            }
            set { }
        }
        /// <summary>
        /// Heating version of CoolingFlow. Math.Abs removes the sign of the temperature difference,
        /// so it does not matter which of supply or return is warmer.
        /// </summary>
        public double HeatingFlow
        {
            get
            {
                if (SelectedHeatingSystem != null && SelectedHeatingReturnSystem != null)
                {
                    var flow = Math.Abs(HeatingPower / (SelectedHeatingSystem.FluidDensity * HeatingSysSpecificHeatCapacity * (SelectedHeatingSystem.Temp1 - SelectedHeatingReturnSystem.Temp1)));
                    return flow;
                }
                return 0;
            }
            set { }
        }
        /// <summary>
        /// Enabled only when all selected rows share a class and each of them allows ventilation
        /// systems and has dimension data. An empty selection disables it.
        /// </summary>
        public bool SystemsComboEnabled
        {
            get
            {
                if (AreAllSelectedProductsSameClass())
                {
                    foreach (var prodModel in ProductModels)
                    {
                        if (prodModel.IsSelected && (!prodModel.EnableVentilationSystems() || prodModel.Product.AirDeviceDimData == null )) return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Disabled if any selected row has no positive cooling power or has its cooling system
        /// locked; for example, one row with power 0 locks the combo for the whole selection.
        /// </summary>
        public bool CoolingComboEnabled
        {
            get
            {
                if (AreAllSelectedProductsSameClass())
                {
                    foreach (var prodModel in ProductModels)
                    {
                        if (prodModel.IsSelected && (prodModel.CoolingPower <= 0 || prodModel.CoolingSystemSelectionLocked)) return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always disabled in AutoCAD. Otherwise it applies the same checks as the cooling combo,
        /// using the return-side lock.
        /// </summary>
        public bool CoolingReturnComboEnabled
        {
            get
            {
                if (IsAutoCad) return false;
                if (AreAllSelectedProductsSameClass())
                {
                    foreach (var prodModel in ProductModels)
                    {
                        if (prodModel.IsSelected && (prodModel.CoolingPower <= 0 || prodModel.CoolingReturnSystemSelectionLocked)) return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Disabled if any selected row has no positive heating power or a locked heating system.
        /// </summary>
        public bool HeatingComboEnabled
        {
            get
            {
                if (AreAllSelectedProductsSameClass())
                {
                    foreach (var prodModel in ProductModels)
                    {
                        if (prodModel.IsSelected && (prodModel.HeatingPower <= 0 || prodModel.HeatingSystemSelectionLocked)) return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always disabled in AutoCAD; otherwise the heating checks with the return-side lock.
        /// </summary>
        public bool HeatingReturnComboEnabled
        {
            get
            {
                if (IsAutoCad) return false;
                if (AreAllSelectedProductsSameClass())
                {
                    foreach (var prodModel in ProductModels)
                    {
                        if (prodModel.IsSelected && (prodModel.HeatingPower <= 0 || prodModel.HeatingReturnSystemSelectionLocked)) return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Decides from the first selected row that is neither a cooling beam nor a fan coil.
        /// Without a placed instance it follows AllowSymbolSelection, and with an instance that
        /// allows symbols only the Insert operation enables it. With an instance that does not
        /// allow symbols, the next row is checked. A selection of only beams and fan coils gives
        /// false.
        /// </summary>
        public bool SymbolButtonEnabled
        {
            get
            {
                if (AreAllSelectedProductsSameClass())
                {
                    var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                    foreach (var prodModel in selectedProdModels)
                    {
                        if (prodModel.Product.Class != "CoolingBeamType" && prodModel.Product.Class != "FancoilUnitType")
                        {
                            if (prodModel.Instance == null) return prodModel.Product.AllowSymbolSelection;
                            if (prodModel.Product.AllowSymbolSelection) return prodModel.Instance.Operation == ProductInstance.OperationType.Insert;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Enabled when at least one selected row supports an additional symbol; a mix of classes
        /// does not matter here.
        /// </summary>
        public bool ArrowSymbolButtonEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Exists(prod => prod.AdditionalSymbolSupported);
            }
        }
        /// <summary>
        /// Checks all rows, not only the selected ones, so the return combo stays visible for the
        /// whole list once any cooling beam or fan coil is present. It is always hidden in AutoCAD.
        /// </summary>
        public Visibility VisibilityPipeSystemsReturnCombo
        {
            get
            {
                if (IsAutoCad) return Visibility.Collapsed;
                if (ProductModels.Exists(prod => prod.Product.Class == "CoolingBeamType" || prod.Product.Class == "FancoilUnitType")) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same all-rows test as the return combo, without the AutoCAD exclusion.
        /// </summary>
        public Visibility VisibilityPipeSystemsCombo
        {
            get
            {
                if (ProductModels.Exists(prod => prod.Product.Class == "CoolingBeamType" || prod.Product.Class == "FancoilUnitType")) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityDrainageCombo
        {
            get
            {
                return DrainageSystems == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Set only by SetDrainageSystemEnabled in the first constructor, so it does not follow the
        /// selection.
        /// </summary>
        public bool DrainageSystemComboEnabled { get; set; }
        /// <summary>
        /// The power fields share the enabled state of their system combos, including the class and
        /// lock checks.
        /// </summary>
        public bool HeatingPowerFieldEnabled => HeatingComboEnabled;
        public bool CoolingPowerFieldEnabled => CoolingComboEnabled;
        /// <summary>
        /// In AutoCAD the fields are Hidden rather than Collapsed, so they still take up their
        /// layout space.
        /// </summary>
        public Visibility AirflowArrowFieldsVisible
        {
            get
            {
                return IsAutoCad ? Visibility.Hidden : Visibility.Visible;
            }
        }
        /// <summary>
        /// Shows the common height of the selected rows, or 0 when they differ or nothing is
        /// selected. Example: 2.7 and 2.7 show 2.7, while 2.7 and 3.0 show 0. Setting it writes the
        /// height to every selected row and refreshes the three derived levels.
        /// </summary>
        public float HeightLevel
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count > 0)
                {
                    var value = selectedProdModels[0].HeightLevel;
                    foreach(var prodModel in selectedProdModels)
                    {
                        if (!value.Equals(prodModel.HeightLevel))
                        {
                            return 0;
                        }
                    }
                    return value;
                }
                else return 0;
            }
            set
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                foreach (var prodModel in selectedProdModels)
                {
                    prodModel.HeightLevel = value;
                }
                NotifyPropertyChanged(nameof(HeightLevel));
                NotifyPropertyChanged(nameof(BottomHeightLevel));
                NotifyPropertyChanged(nameof(TopHeightLevel));
                NotifyPropertyChanged(nameof(ConnectionHeightLevel));
            }
        }
        /// <summary>
        /// Shown only for a single selection. The setter passes the field name to each selected
        /// row's SetHeightLevel, then announces the other three levels.
        /// </summary>
        public float BottomHeightLevel
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1)
                {
                    return selectedProdModels[0].BottomHeightLevel;
                }
                else return 0;
            }
            set
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                selectedProdModels.ForEach(model => model.SetHeightLevel(value, "BottomHeightLevel"));
                NotifyPropertyChanged(nameof(HeightLevel));
                NotifyPropertyChanged(nameof(TopHeightLevel));
                NotifyPropertyChanged(nameof(ConnectionHeightLevel));
            }
        }
        /// <summary>
        /// Top level, shown for a single selection and set per row through SetHeightLevel with its
        /// field name.
        /// </summary>
        public float TopHeightLevel
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1)
                {
                    return selectedProdModels[0].TopHeightLevel;
                }
                else return 0;
            }
            set
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                selectedProdModels.ForEach(model => model.SetHeightLevel(value, "TopHeightLevel"));
                NotifyPropertyChanged(nameof(HeightLevel));
                NotifyPropertyChanged(nameof(BottomHeightLevel));
                NotifyPropertyChanged(nameof(ConnectionHeightLevel));
            }
        }
        /// <summary>
        /// Connection level, handled like the bottom and top levels.
        /// </summary>
        public float ConnectionHeightLevel
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                if (selectedProdModels.Count == 1)
                {
                    return selectedProdModels[0].ConnectionHeightLevel;
                }
                else return 0;
            }
            set
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                selectedProdModels.ForEach(model => model.SetHeightLevel(value, "ConnectionHeightLevel"));
                NotifyPropertyChanged(nameof(HeightLevel));
                NotifyPropertyChanged(nameof(BottomHeightLevel));
                NotifyPropertyChanged(nameof(TopHeightLevel));
            }
        }
        /// <summary>
        /// Bottom, top and connection levels can be edited only with zero or one selected row,
        /// matching their single-selection getters.
        /// </summary>
        public bool BottomTopLevelsEnabled
        {
            get
            {
                var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
                return selectedProdModels.Count <= 1;
            }
        }
        /// <summary>
        /// Setting a stream also refreshes ModelImageSource, which is rebuilt from it.
        /// </summary>
        public MemoryStream ModelImageStream
        {
            get
            {
                return imageStream;
            }
            set
            {
                imageStream = value;
                NotifyPropertyChanged(nameof(ModelImageStream));
                NotifyPropertyChanged(nameof(ModelImageSource));
            }
        }
        /// <summary>
        /// Builds a new BitmapImage on every read. With CacheOption.OnLoad the whole stream is read
        /// during EndInit, so the image does not hold the stream afterwards.
        /// </summary>
        public ImageSource ModelImageSource
        {
            get
            {
                if (ModelImageStream == null) return null;
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = ModelImageStream;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                return bi;
            }
        }

        #endregion

        #region Product list and own config variables

        public List<AirDevice> Products { get; set; }
        public Spaces Spaces { get; set; }
        /// <summary>
        /// The constructors set this to false for plain insertion and to true for the space
        /// command.
        /// </summary>
        public bool VisibilityRoomColumns { get; set; }
        public bool VisibilitySpaceColumn { get; set; }
        public bool IsAutoCad { get; set; }
        /// <summary>
        /// Decides which optional grid columns appear; each constructor assigns it before the view
        /// reads the width properties.
        /// </summary>
        public InsertProductsViewConfig ViewConfig { get; set; }

        /// <summary>
        /// Each optional column's width is its constant when the config shows it, and 0 otherwise.
        /// For example, ShowUpdateProductColumns false gives 0 for both the original variant and
        /// the mark columns.
        /// </summary>
        public int OperationColumnWidth => ViewConfig.ShowOperationColumn ? OPERATION_COLUMN_WIDTH : 0;
        public int SpaceColumnWidth => VisibilitySpaceColumn ? SPACE_COLUMN_WIDTH : 0;
        public int McDataSetColumnWidth => ViewConfig.ShowMcDataSetColumn ? MC_DATASET_COLUMN_WIDTH : 0;
        public int OrigVariantColumnWidth => ViewConfig.ShowUpdateProductColumns ? ORIG_VARIANT_COLUMN_WIDTH : 0;
        public int MarkColumnWidth => ViewConfig.ShowUpdateProductColumns ? MARK_COLUMN_WIDTH : 0;
        public int ProductColumnWidth => PRODUCT_COLUMN_WIDTH;
        public int VariantColumnWidth => VARIANT_COLUMN_WIDTH;
        #endregion

        #region Functions
        /// <summary>
        /// Meant to run after the row selection changes. VentilationSystemsByType is announced
        /// first, so the combo's items change before its selected value. For a single selection,
        /// the product's model stream and the variant's geometry parameters are drawn to a 200 by
        /// 200 PNG; if drawing fails, the previous image stays. Any other selection gets an empty
        /// stream.
        /// </summary>
        public void LoadSelectedProductModelValues()
        {
            NotifyPropertyChanged(nameof(VentilationSystemsByType));
            var selectedProdModels = ProductModels.FindAll(model => model.IsSelected);
            if (selectedProdModels.Count == 1)
            {
                var QModel = new QmodelService(selectedProdModels[0].Product.GetModelStream(), selectedProdModels[0].SelectedVariant.GeometryModelParams);
                var stream = new MemoryStream();
                if (QModel.DrawPng(ref stream, 200, 200, 70, -10, 1.1f))
                {
                    ModelImageStream = stream;
                }
            }
            else
            {
                ModelImageStream = new MemoryStream();
            }
            // The getters above compute from the current selection, so each is announced here to
            // make its binding re-read it.
            NotifyPropertyChanged(nameof(SelectedSystem));
            NotifyPropertyChanged(nameof(SelectedCoolingSystem));
            NotifyPropertyChanged(nameof(SelectedCoolingReturnSystem));
            NotifyPropertyChanged(nameof(SelectedHeatingSystem));
            NotifyPropertyChanged(nameof(SelectedHeatingReturnSystem));
            NotifyPropertyChanged(nameof(SelectedDrainageSystem));
            NotifyPropertyChanged(nameof(CoolingPower));
            NotifyPropertyChanged(nameof(HeatingPower));
            NotifyPropertyChanged(nameof(CoolingFlow));
            NotifyPropertyChanged(nameof(HeatingFlow));
            NotifyPropertyChanged(nameof(HeightLevel));
            NotifyPropertyChanged(nameof(BottomHeightLevel));
            NotifyPropertyChanged(nameof(TopHeightLevel));
            NotifyPropertyChanged(nameof(ConnectionHeightLevel));
            NotifyPropertyChanged(nameof(CoolingSysSpecificHeatCapacity));
            NotifyPropertyChanged(nameof(CoolingRetSysSpecificHeatCapacity));
            NotifyPropertyChanged(nameof(HeatingSysSpecificHeatCapacity));
            NotifyPropertyChanged(nameof(HeatingRetSysSpecificHeatCapacity));
            NotifyPropertyChanged(nameof(SystemsComboEnabled));
            NotifyPropertyChanged(nameof(CoolingComboEnabled));
            NotifyPropertyChanged(nameof(CoolingReturnComboEnabled));
            NotifyPropertyChanged(nameof(HeatingComboEnabled));
            NotifyPropertyChanged(nameof(HeatingReturnComboEnabled));
            NotifyPropertyChanged(nameof(DrainageSystemComboEnabled));
            NotifyPropertyChanged(nameof(HeatingPowerFieldEnabled));
            NotifyPropertyChanged(nameof(CoolingPowerFieldEnabled));
            NotifyPropertyChanged(nameof(SymbolButtonEnabled));
            NotifyPropertyChanged(nameof(ArrowSymbolButtonEnabled));
            NotifyPropertyChanged(nameof(BottomTopLevelsEnabled));
        }

        /// <summary>
        /// Config for plain insertion: the user code column only in AutoCAD; the operation column,
        /// deleted products and symbol selection hidden; the system and airflow columns shown.
        /// </summary>
        private InsertProductsViewConfig GetDefaultConfig()
        {
            return new InsertProductsViewConfig
            {
                ShowUserCodeColumn = IsAutoCad,
                ShowOperationColumn = false,
                ShowProductsToDelete = false,
                ShowSymbolSelection = false,
                ShowSystemSelectionColumn = true,
                ShowAirflowColumn = true,
            };
        }
        /// <summary>
        /// False for an empty selection, so every control that depends on it is disabled when
        /// nothing is selected.
        /// </summary>
        private bool AreAllSelectedProductsSameClass()
        {
            var selectedProducts = ProductModels.FindAll(prod => prod.IsSelected);
            if (selectedProducts.Count > 0)
            {
                return !selectedProducts.Exists(prod => prod.ClassName != selectedProducts[0].ClassName);
            }
            return false;
        }
        /// <summary>
        /// If any product is a fan coil, the selected variant of the first product in the list is
        /// checked. When that variant is a fan coil variant with a cooling feature, the drainage
        /// combo is enabled. When it is not a FanCoilVariant, the cast yields null and the combo
        /// stays disabled.
        /// </summary>
        private void SetDrainageSystemEnabled()
        {
            FanCoilVariant firstFancoilVariant = null;
            if (Products.Exists(prod => prod is FanCoil))
            {
                firstFancoilVariant = Products.First().GetSelectedVariant() as FanCoilVariant;
            }
            if (firstFancoilVariant != null)
            {
                DrainageSystemComboEnabled = firstFancoilVariant.HasCoolingFeature();
            }
            else DrainageSystemComboEnabled = false;
        }
        /// <summary>
        /// Used by the space and comparison constructors. Without a caller config, it shows the
        /// operation column and products marked for deletion, and hides the user code column.
        /// </summary>
        private void SetViewConfiguration(InsertProductsViewConfig config)
        {
            ViewConfig = config ?? new InsertProductsViewConfig
            {
                ShowUserCodeColumn = false,
                ShowOperationColumn = true,
                ShowProductsToDelete = true
            };
        }

        /// <summary>
        /// Only a non-empty unit other than l/s changes anything. For example, unit m3/h turns the
        /// title's "(l/s)" into "(m3/h)" and hands these settings to every existing row. With l/s,
        /// the rows keep the settings they received while being filled.
        /// </summary>
        private void SetViewColumnTitlesAndUnits(PlatformSettings settings)
        {
            if (settings != null && !string.IsNullOrEmpty(settings.AirFlowUnit.Value))
            {
                if (settings.AirFlowUnit.Value != DefaultAirflowUnit)
                {
                    AirflowTitle = AirflowTitle.Replace(DefaultAirflowUnit, settings.AirFlowUnit.Value);
                    ProductModels.ForEach(model => model.Settings = settings);
                }
            }
        }

        /// <summary>
        /// Publishes this view model and the AutoCAD flag through static ProductModelNew members,
        /// so those members always refer to the view model that filled rows most recently.
        /// </summary>
        private void FillProductModels(List<BelviLixProjectSystem> systems, List<BelviLixProjectSystem> pipingSystems, List<BelviLixProjectSystem> selectedSystems, List<BelviLixProjectSystem> drainageSystems = null)
        {
            ProductModelNew.IsAutoCad = IsAutoCad;
            ProductModelNew.ViewModel = this;
            // Set products for space
            if (Spaces?.Count > 0 && Products?.Count > 0)
            {
                // Walks every placed instance across all spaces. When deleted products are hidden,
                // a Delete instance gets no row but is marked as executable.
                foreach (var instance in Spaces.SelectMany(space => space.ProductInstances))
                {
                    if (!ViewConfig.ShowProductsToDelete && instance.Operation == ProductInstance.OperationType.Delete)
                    {
                        instance.CanExecuteOperation = true;
                    }
                    else
                    {
                        var prodModel = new ProductModelNew();
                        // A match needs the family ID and one of that family's variants to equal
                        // the instance's. Without a match, a placeholder row carrying only a
                        // message as its product code is added.
                        var product = Products.Find(p => p.ID.Equals(instance.FamilyId)
                            && p.Variants.Any(v => v.ID == instance.VariantId));
                        if (product == null)
                        {
                            prodModel.ProductCode = "Product does not exist.";
                            ProductModels.Add(prodModel);
                        }
                        else
                        {
                            prodModel.Instance = instance;
                            prodModel.Product = product;
                            prodModel.ProductCode = product.GetProductCodeAll();
                            // The variant code comes from the instance's own variant, not the
                            // product's selected variant; it is null if that lookup finds nothing.
                            prodModel.VariantCode = product.GetVariantById(instance.VariantId)?.GetProductCodeAll();
                            prodModel.SpaceName = GetSpaceName(instance);
                            prodModel.Systems = systems;
                            prodModel.Settings = PlatformSettings.Get();
                            // A row is offered for the MC dataset only when the customer option
                            // and Revit-with-MC are both on and the product has no RFA family.
                            // Update and Delete rows below turn it off again.
                            prodModel.AddToMcDataset = CustomerSpecificData.AddProductToDataset && prodModel.Settings.IsRevitWithMc && !product.RfaFamilyExists;
                            if (pipingSystems != null) prodModel.PipingSystems = pipingSystems;
                            prodModel.PreSelectedSystems = selectedSystems;
                            prodModel.SetPreSelectedSystems();
                            switch (instance.Operation)
                            {
                                case ProductInstance.OperationType.Insert:
                                    prodModel.OperationType = Resources.InsertText;
                                    break;
                                case ProductInstance.OperationType.Update:
                                    prodModel.OperationType = Resources.UpdateText;
                                    prodModel.AddToMcDataset = false;
                                    break;
                                case ProductInstance.OperationType.Delete:
                                    prodModel.OperationType = Resources.DeleteText;
                                    prodModel.AddToMcDataset = false;
                                    break;
                            }
                            // Only instances flagged Included get a row. A null flag counts as
                            // false, so such instances are resolved but not listed.
                            if (prodModel.Instance.Included.GetValueOrDefault()) 
                            {
                                prodModel.OperationWanted = true;
                                ProductModels.Add(prodModel);
                            }
                            ProductModelNew.AllProductsModels = ProductModels;
                        }
                    }
                }
            }
            else if (Products?.Count > 0)
            {
                foreach (var product in Products)
                {
                    // Negative variant airflow is shown as 0; for example, −5 becomes 0 while 40
                    // stays 40.
                    var variantAirflow = product.GetSelectedVariant().AirFlow < 0 ? 0 : product.GetSelectedVariant().AirFlow;
                    var prodModel = new ProductModelNew
                    {
                        Product = product,
                        ProductCode = product.GetProductCodeAll(),
                        VariantCode = product.GetSelectedVariantProductCodeAll(),
                        Airflow = variantAirflow,
                        Systems = systems,
                        PreSelectedSystems = selectedSystems,
                        Settings = PlatformSettings.Get(),
                        AddToMcDataset = CustomerSpecificData.AddProductToDataset && PlatformSettings.Get().IsRevitWithMc && !product.RfaFamilyExists
                    };
                    if (pipingSystems != null)
                    {
                        prodModel.PipingSystems = pipingSystems;
                    }
                    if (drainageSystems != null)
                    {
                        prodModel.DrainageSystems = drainageSystems;
                    }
                    prodModel.SetPreSelectedSystems();
                    // For each fan coil, a dummy entry is inserted at the front of its drainage
                    // list, and the first system whose ID is not "-1" becomes the default. First
                    // throws if no such system exists.
                    if (product is FanCoil fanCoil)
                    {
                        if (drainageSystems != null && drainageSystems.Any())
                        {
                            prodModel.DrainageSystems.Insert(0, BelviLixProjectSystem.DummySystem());
                            prodModel.SelectedDrainageSystem = drainageSystems.First(sys => sys.ID != "-1");
                        }
                        // The config is replaced for every fan coil, so the last fan coil decides
                        // the airflow column: airflows 0 then 50 leave it shown, while 50 then 0
                        // hide it. The first constructor keeps this config unless the caller
                        // passes one.
                        ViewConfig = GetDefaultConfig();
                        if (fanCoil.GetSelectedVariant().AirFlow <= 0) ViewConfig.ShowAirflowColumn = false;
                    }
                    // Every product gets a row in this branch, whatever its type.
                    ProductModels.Add(prodModel);
                }
            }
        }

        /// <summary>
        /// Builds one row per instance of the post set. Each instance's family and variant are
        /// expected among Products, which the constructor sets to the post set's devices. The
        /// original instance is matched by Id in the pre set, and the original variant code stays
        /// null when nothing matches.
        /// </summary>
        private void FillProductModelsForUpdateCommand(ProductSet preProductSet, ProductSet postProductSet, List<BelviLixProjectSystem> systems)
        {
            foreach (var instance in postProductSet.ProductInstances)
            {
                var prodModel = new ProductModelNew();
                var product = Products.Find(p => p.ID.Equals(instance.FamilyId) 
                    && p.Variants.Any(v => v.ID == instance.VariantId));
                prodModel.Instance = instance;
                prodModel.OrigInstance = preProductSet.ProductInstances?.Find(prod => prod.Id == instance.Id);
                // An instance with no match in the pre set finds no original product.
                var OrigProduct = preProductSet.AirDevices?.Find(p => p.ID.Equals(prodModel.OrigInstance?.FamilyId)
                    && p.Variants.Any(v => v.ID == prodModel.OrigInstance?.VariantId));
                prodModel.OrigVariantCode = OrigProduct?.GetVariantById(prodModel.OrigInstance?.VariantId)?.GetProductCodeAll();
                prodModel.Product = product;
                prodModel.ProductCode = product.GetProductCodeAll();
                prodModel.VariantCode = product.GetVariantById(instance.VariantId)?.GetProductCodeAll();
                prodModel.Systems = systems;
                prodModel.SpaceName = instance.SpaceName;
                // Only Replace, Update and Delete get a label; any other operation leaves
                // OperationType unset.
                switch (instance.Operation)
                {
                    case ProductInstance.OperationType.Replace:
                        prodModel.OperationType = Resources.ReplaceText;
                        break;
                    case ProductInstance.OperationType.Update:
                        prodModel.OperationType = Resources.UpdateText;
                        break;
                    case ProductInstance.OperationType.Delete:
                        prodModel.OperationType = Resources.DeleteText;
                        break;
                }
                // Every comparison row starts as wanted. Here, MC dataset membership depends only
                // on the Revit-with-MC setting, unlike in the insertion paths.
                prodModel.OperationWanted = true;
                prodModel.AddToMcDataset = PlatformSettings.Get().IsRevitWithMc;
                ProductModels.Add(prodModel);
            }
        }

        /// <summary>
        /// Finds the one space holding this exact instance. It returns null when no space holds it
        /// or Spaces is null; SingleOrDefault throws if the instance is listed in more than one
        /// space.
        /// </summary>
        private string GetSpaceName(ProductInstance instance)
        {
            return Spaces?.Where(s => s.ProductInstances.Any(inst => inst == instance)).SingleOrDefault()?.Name;
        }
        #endregion
    }
}
