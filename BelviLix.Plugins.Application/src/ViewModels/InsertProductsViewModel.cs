/*
 * Builds one ProductModel row per product, per included placed instance of a space project, or per
 * instance of a changed product set, and decides which power and system columns to show. Each
 * constructor sets the platform flag, the lists and the view config before it calls NewModel,
 * because NewModel copies IsAutoCad into the static ProductModel.IsAutoCad. The static
 * ProductModel.AllProductsModels is shared by every row. The product-list and product-set
 * constructors set it to null, and only the space project constructor sets it to the new rows.
 * SetSelectedDefaultValuesToProducts later applies default system choices to the rows.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Rows of the insert products view (one ProductModel per product or placed instance) and the
    /// columns the view shows for them. The constructors match InsertProductsViewModelNew's.
    /// </summary>
    public class InsertProductsViewModel : VMBase
    {
        /// <summary>
        /// Fixed width, given to the view through VariantColumnWidth.
        /// </summary>
        public const int VARIANT_COLUMN_WIDTH = 280;

        public InsertProductsViewModel(List<AirDevice> products, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems,
            bool isAutoCad = true, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null, InsertProductsViewConfig config = null, List<BelviLixProjectSystem> drainageSystems = null)
        {
            IsAutoCad = isAutoCad;
            Products = products;
            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
            // With no config, the user code column is shown only on AutoCAD.
            ViewConfig = config ?? new InsertProductsViewConfig { ShowUserCodeColumn = isAutoCad };
            // Drops rows left from an earlier view out of the shared static list; this constructor
            // leaves it null.
            ProductModel.AllProductsModels = null;
            foreach (var product in products)
            {
                var model = NewModel(product, null, ventilationSystems, pipingSystems, selectedSystems, settings);
                // Drainage systems are set only when they are given, so a null argument leaves the
                // model's own value.
                if (drainageSystems != null) model.DrainageSystems = drainageSystems;
                ProductModels.Add(model);
            }
        }

        public InsertProductsViewModel(SpaceProject spaceProject, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems = null,
            InsertProductsViewConfig config = null, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null, bool isAcad = false)
        {
            IsAutoCad = isAcad;
            Products = spaceProject.AirDevices;
            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
            // With no config, the operation column is shown and products to delete are listed.
            ViewConfig = config ?? new InsertProductsViewConfig { ShowOperationColumn = true, ShowProductsToDelete = true };
            VisibilitySpaceColumn = ViewConfig.ShowSpaceColumn;

            // When there are floors, spaces come from all of them; if Floors is null or empty,
            // they come from the project's own space list.
            var spaces = spaceProject.Floors?.Count > 0 ? spaceProject.Floors.SelectMany(floor => floor.SpaceList) : spaceProject.SpaceList;
            foreach (var space in spaces)
            {
                foreach (var instance in space.ProductInstances)
                {
                    // A delete that is not shown still has to be carried out.
                    if (!ViewConfig.ShowProductsToDelete && instance.Operation == ProductInstance.OperationType.Delete)
                    {
                        instance.CanExecuteOperation = true;
                        continue;
                    }
                    // The product must have the instance's family ID and a variant with the
                    // instance's variant ID. An instance with no such product, or with Included
                    // explicitly false, gets no row; a null Included still counts as included.
                    var product = Products.Find(p => p.ID == instance.FamilyId && p.Variants.Any(v => v.ID == instance.VariantId));
                    if (product == null || instance.Included == false)
                        continue;
                    var model = NewModel(product, instance, ventilationSystems, pipingSystems, selectedSystems, settings);
                    model.SpaceName = space.Name;
                    model.OperationType = OperationText(instance.Operation);
                    model.OperationWanted = true;
                    ProductModels.Add(model);
                }
            }
            // Only this constructor publishes its rows to the shared static list.
            ProductModel.AllProductsModels = ProductModels;
        }

        public InsertProductsViewModel(ProductSet preProductSet, ProductSet postProductSet, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems = null,
            InsertProductsViewConfig config = null, PlatformSettings settings = null)
        {
            // IsAutoCad is not set here, so it stays false and NewModel passes false to
            // ProductModel.IsAutoCad.
            Products = postProductSet.AirDevices;
            VentilationSystems = ventilationSystems;
            PipingSystems = pipingSystems;
            ViewConfig = config ?? new InsertProductsViewConfig { ShowOperationColumn = true, ShowProductsToDelete = true };
            VisibilitySpaceColumn = ViewConfig.ShowSpaceColumn;
            ProductModel.AllProductsModels = null;
            foreach (var instance in postProductSet.ProductInstances)
            {
                // The product is matched as in the space project constructor, but every instance
                // gets a row, with no Included or delete filtering.
                var product = Products.Find(p => p.ID == instance.FamilyId && p.Variants.Any(v => v.ID == instance.VariantId));
                // No preselected systems are passed for a changed product set.
                var model = NewModel(product, instance, ventilationSystems, pipingSystems, null, settings);
                // The original instance is matched by instance ID in the earlier set. When the
                // instance is not in that set, OrigInstance, origProduct and OrigVariantCode are
                // all null.
                model.OrigInstance = preProductSet.ProductInstances?.Find(prod => prod.Id == instance.Id);
                var origProduct = preProductSet.AirDevices?.Find(p => p.ID == model.OrigInstance?.FamilyId);
                model.OrigVariantCode = origProduct?.GetVariantById(model.OrigInstance?.VariantId)?.GetProductCodeAll();
                model.SpaceName = instance.SpaceName;
                model.OperationType = OperationText(instance.Operation);
                model.OperationWanted = true;
                ProductModels.Add(model);
            }
        }

        public List<ProductModel> ProductModels { get; } = new List<ProductModel>();
        public List<AirDevice> Products { get; set; }
        public List<BelviLixProjectSystem> VentilationSystems { get; set; }
        public List<BelviLixProjectSystem> PipingSystems { get; set; }
        public bool IsAutoCad { get; set; }
        public InsertProductsViewConfig ViewConfig { get; set; }
        public int VariantColumnWidth => VARIANT_COLUMN_WIDTH;
        public bool VisibilitySpaceColumn { get; set; }

        /// <summary>
        /// These column flags are worked out from the rows on every read, so they follow rows added
        /// after construction.
        /// </summary>
        public bool VisibilityCoolingPowerColumn => ProductModels.Exists(model => model.IsCoolingDevice);
        public bool VisibilityHeatingPowerColumn => ProductModels.Exists(model => model.IsHeatingDevice);
        public bool VisibilityCoolingSupplySystemColumn => VisibilityCoolingPowerColumn;
        public bool VisibilityHeatingSupplySystemColumn => VisibilityHeatingPowerColumn;
        // On AutoCAD one pipe system serves as supply and return.
        public bool VisibilityCoolingReturnSystemColumn => VisibilityCoolingPowerColumn && !IsAutoCad;
        public bool VisibilityHeatingReturnSystemColumn => VisibilityHeatingPowerColumn && !IsAutoCad;

        /// <summary>
        /// Gives every cooling and heating product the systems chosen in the default system view;
        /// a system left unchosen there keeps the product's own.
        /// </summary>
        public void SetSelectedDefaultValuesToProducts(DefaultSystemSelectionViewModel defaults)
        {
            foreach (var model in ProductModels)
            {
                if (model.IsCoolingDevice)
                {
                    // For example, if only the heating supply default is chosen, a heating row
                    // changes its supply system, keeps its return system, and a cooling row keeps
                    // both of its systems.
                    model.SelectedCoolingSystem = defaults.SavedCoolingSupplyComboSelection ?? model.SelectedCoolingSystem;
                    model.SelectedCoolingRetSystem = defaults.SavedCoolingReturnComboSelection ?? model.SelectedCoolingRetSystem;
                }
                if (model.IsHeatingDevice)
                {
                    model.SelectedHeatingSystem = defaults.SavedHeatingSupplyComboSelection ?? model.SelectedHeatingSystem;
                    model.SelectedHeatingRetSystem = defaults.SavedHeatingReturnComboSelection ?? model.SelectedHeatingRetSystem;
                }
                // Sends one notification per row, with an empty property name, instead of one for
                // each changed system.
                model.NotifyPropertyChanged(string.Empty);
            }
        }

        private ProductModel NewModel(AirDevice product, ProductInstance instance, List<BelviLixProjectSystem> systems,
            List<BelviLixProjectSystem> pipingSystems, List<BelviLixProjectSystem> selectedSystems, PlatformSettings settings)
        {
            // This static flag is shared by all ProductModel instances and is set again before
            // each row is built.
            ProductModel.IsAutoCad = IsAutoCad;
            // With no instance, the variant code comes from the product's selected variant. With
            // an instance, it comes from the instance's variant, or is null when the product has
            // no such variant. Settings fall back to PlatformSettings.Get() when none are passed.
            var model = new ProductModel
            {
                Product = product,
                Instance = instance,
                ProductCode = product.GetProductCodeAll(),
                VariantCode = instance == null ? product.GetSelectedVariantProductCodeAll() : product.GetVariantById(instance.VariantId)?.GetProductCodeAll(),
                Systems = systems,
                PreSelectedSystems = selectedSystems,
                Settings = settings ?? PlatformSettings.Get(),
                // As InsertProductsViewModelNew.SystemsComboEnabled works it out for one row.
                SystemsComboEnabled = new ProductModelNew { Product = product }.EnableVentilationSystems() && product.AirDeviceDimData != null
            };
            // Piping systems are set only when given, as with drainage systems.
            if (pipingSystems != null) model.PipingSystems = pipingSystems;
            return model;
        }

        /// <summary>
        /// Turns an operation into its display text; any other operation value gives an empty
        /// string.
        /// </summary>
        private static string OperationText(ProductInstance.OperationType operation)
        {
            switch (operation)
            {
                case ProductInstance.OperationType.Insert: return Resources.InsertText;
                case ProductInstance.OperationType.Update: return Resources.UpdateText;
                case ProductInstance.OperationType.Replace: return Resources.ReplaceText;
                case ProductInstance.OperationType.Delete: return Resources.DeleteText;
                default: return string.Empty;
            }
        }
    }
}
