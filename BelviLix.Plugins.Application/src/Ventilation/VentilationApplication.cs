/*
 * Runs the ventilation plugin commands. Each command reads a selection through the static
 * services, hands it to VentilationConnModule for the product dialog, shows a confirmation view,
 * and then inserts, updates, replaces or deletes devices, recording AddStatistics for each placed
 * result. Room edits and product updates match the before and after sets by instance Id to give
 * every product an operation type. Those sets are stored in the public properties before a
 * ProgressbarView opens, because its callback reads only them. Derived classes supply room
 * settings, system selection and project linking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Models.Extensions;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.QPD;
using StatisticsAction = BelviLix.Plugins.Statistics.Action;
using AirDevice = BelviLix.Plugins.Models.Ventilation.AirDevice;
using AirDeviceInstance = BelviLix.Plugins.Models.Spaces.AirDeviceInstance;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Derived classes must implement GetRoomSettings and VentilationSystemsSelection, and can
    /// override the two project-link methods, which return false here.
    /// </summary>
    public abstract class VentilationApplication : BasePluginApplication
    {
        /// <summary>
        /// These services are static, so every application instance shares them, and this class
        /// never assigns them. CommandDesign and EditRoom return early when SpaceService is null.
        /// The other commands call the services directly.
        /// </summary>
        protected static SpaceService SpaceService;
        protected static VentilationService VentilationService;
        protected static PipingService PipingService;

        /// <summary>
        /// Every command sends its dialog work through this module. SpaceConnModule is the same
        /// object cast with "as", so it is null when the module is not a SpaceConnectionModule.
        /// </summary>
        protected VentilationConnectionModule VentilationConnModule;

        public VentilationApplication(string pluginName) : base(pluginName) { }

        /// <summary>
        /// Holds the post-dialog room project between a command and its progress callback.
        /// CommandDesign, EditRoom and ImportProductsToSpaces write it. PlaceDevices,
        /// ExecutePostRoomOperations and DuctComponentsToLast read it.
        /// </summary>
        public SpaceProject SpaceProjectReturned { get; set; }
        /// <summary>
        /// Written only by EditRoom. ExecutePostRoomOperations reads it by space index, both for
        /// Revit levels and for the original instances of Update entries.
        /// </summary>
        public SpaceProject SpaceProjectIn { get; set; }
        /// <summary>
        /// Together with ProductSetReturned, this is written by UpdateProductsCommand just before
        /// the progress view opens. ExecuteUpdateProductOperations reads both.
        /// </summary>
        public ProductSet ProductSetIn { get; set; }
        public ProductSet ProductSetReturned { get; set; }

        protected Space.SpaceConnectionModule SpaceConnModule => VentilationConnModule as Space.SpaceConnectionModule;
        public abstract RoomSettings GetRoomSettings(List<string> idList);
        /// <summary>
        /// EditRoom and ViewRoomAirDistribution call this with the array built by their allowance
        /// function. In EditRoom a null return cancels the edit.
        /// </summary>
        public abstract List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values);

        /// <summary>
        /// Shows the modal room-type dialog and reads the view model afterwards, whatever way the
        /// dialog closed. For example, a call with 2.7 where the user picks a single-room type at
        /// level 3.0 leaves roomHeight at 3.0 and returns that type.
        /// </summary>
        public static RoomSelectionType RoomTypeSelection(ref double roomHeight, bool polygonAreaSupported = true,
            bool singleRoomOnly = true, bool firstSelection = true)
        {
            var vm = new RoomSelectionTypeViewModel(roomHeight, polygonAreaSupported);
            var view = new RoomSelectionTypeView(vm, singleRoomOnly, firstSelection);
            view.ShowDialog();

            // Multi-selection modes have no single height, so roomHeight is written back only for
            // single-room types.
            if (vm.SelectedType.SelType != RoomSelectionType.MultiSelection &&
                vm.SelectedType.SelType != RoomSelectionType.MultiSelectionAllBounded)
                roomHeight = vm.RoomHeightLevel;

            return vm.SelectedType.SelType;
        }

        /// <summary>
        /// Maps the bool to an InsertMode and delegates to the overload below, passing the other
        /// arguments through unchanged.
        /// </summary>
        public virtual void CommandInsert(Version pluginVersion, bool showInsertView = false,
            InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            // Interactive shows the insert view; PromptAndBinding is used otherwise.
            CommandInsert(pluginVersion, showInsertView ? InsertMode.Interactive : InsertMode.PromptAndBinding,
                viewConfig, operation);
        }

        /// <summary>
        /// The module returns the chosen product, or null when nothing was chosen. InsertAirDevice
        /// returns a result, or null when nothing was placed. Statistics are recorded only for a
        /// non-null result, using that result with the product's codes and classes.
        /// </summary>
        public virtual void CommandInsert(Version pluginVersion, InsertMode insertMode,
            InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            var product = VentilationConnModule.StartInsertOperation(pluginVersion,
                CustomerData.ApplicationName, operation);

            if (product != null)
            {
                var result = VentilationService.InsertAirDevice(product, insertMode, viewConfig);
                if (result != null)
                {
                    AddStatistics(this, StatisticsAction.Insert, product.GetProductCodeAll(), result,
                        product.StatisticsProductClass(), product.StatisticsCustomClass());
                }
            }
        }

        /// <summary>
        /// Inserts all chosen devices in one service call. On success, one statistics entry is
        /// added per device, using each device's selected variant code instead of an insert result.
        /// </summary>
        public virtual void CommandInsertMultipleProducts(Version pluginVersion, InsertProductsViewConfig viewConfig = null)
        {
            var products = VentilationConnModule.StartMultipleInsertOperation(pluginVersion,
                CustomerData.ApplicationName);

            if (products != null)
            {
                var success = VentilationService.InsertMultipleProducts(products, viewConfig);
                if (success)
                {
                    foreach (var product in products.AirDevices)
                    {
                        AddStatistics(this, StatisticsAction.Insert, product.GetProductCodeAll(),
                            product.GetSelectedVariantProductCodeAll(),
                            product.StatisticsProductClass(), product.StatisticsCustomClass());
                    }
                }
            }
        }

        /// <summary>
        /// Uses the InsertAirDevice overload that takes a bool. The other insert commands pass an
        /// InsertMode instead.
        /// </summary>
        public virtual void CommandInsertClimateBeam(Version pluginVersion, bool showInsertView = false)
        {
            var product = VentilationConnModule.StartInsertClimateBeamOperation(pluginVersion,
                CustomerData.ApplicationName);

            if (product != null)
            {
                var result = VentilationService.InsertAirDevice(product, showInsertView);
                if (result != null)
                {
                    AddStatistics(this, StatisticsAction.Insert, product.GetProductCodeAll(), result,
                        product.StatisticsProductClass(), product.StatisticsCustomClass());
                }
            }
        }

        /// <summary>
        /// The same systems list object goes to the selection view model and later becomes
        /// preSelectedSystems. Any entries the view model adds to it therefore reach the insert.
        /// </summary>
        public virtual void CommandInsertFanCoil(InsertMode insertMode, bool userPipeSelection = true,
            PlatformSettings platformSettings = null, InsertProductsViewConfig viewConfig = null)
        {
            var systems = new List<BelviLixProjectSystem>();
            var selVm = new
                AirDevicePipingSystemsSelectionViewModel(false, PipingService.GetHeatingAndCoolingSystems(), systems);
            var selView = new AirDevicePipingSystemsSelectionView(ref selVm);

            // ShowDialog returns a nullable bool, and the method returns only on an explicit
            // false. A null result falls through to the fan coil operation.
            if (selView.ShowDialog() == false) return;

            var fanCoil = VentilationConnModule.StartInsertFanCoilOperation(selVm);
            if (fanCoil == null) return;

            var result = VentilationService.InsertAirDevice(fanCoil, insertMode, preSelectedSystems: systems);
            if (result != null)
            {
                AddStatistics(this, StatisticsAction.Insert, fanCoil.GetProductCodeAll(), result,
                    fanCoil.StatisticsProductClass(), fanCoil.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// Asks for a fan coil in the drawing and opens its view in the connection module. Objects
        /// of any other type lead to the message box shown below.
        /// </summary>
        public virtual void CommandViewFanCoil(string userPrompt)
        {
            FanCoil selectedFanCoil = null;
            var dialogRes = DialogResult.OK;
            // Repeats the pick until a fan coil is chosen or the user cancels the message box;
            // when the prompt keyword is allowed only OK is offered and the method returns at
            // once.
            while (selectedFanCoil == null && dialogRes != DialogResult.Cancel)
            {
                selectedFanCoil =
                    VentilationService.GetAirDevice(out var cancel, out var promptKeywordAllowed, userPrompt) as
                        FanCoil;
                // A cancel from the pick prompt exits at once, without a message.
                if (cancel) return;

                if (selectedFanCoil == null)
                {
                    dialogRes = MessageBox.Show($"Selected object is not {BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ManufacturerName}" +
                                                $@" fan coil product.{Environment.NewLine}Please select a correct product.",
                        BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName + " " +
                        BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.PluginAppVersion.ToStringType(".", 1),
                        promptKeywordAllowed ? MessageBoxButtons.OK : MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                    if (promptKeywordAllowed) return;
                }
            }

            // After the user presses Cancel in the message box, selectedFanCoil is still null, so
            // no view opens.
            if (selectedFanCoil != null) VentilationConnModule.StartViewFanCoilOperation(selectedFanCoil);
        }

        /// <summary>
        /// Flow: select the existing products, run the module's update dialog, assign operation
        /// types, confirm in InsertProductsView, then run ExecuteUpdateProductOperations under a
        /// progress bar.
        /// </summary>
        public virtual void UpdateProductsCommand(Version pluginVersion,
            InsertProductsViewConfig viewConfig, List<BelviLixProjectSystem> ventilationSystems,
            List<BelviLixProjectSystem> pipingSystems = null)
        {
            var preSet = VentilationService.SelectProductsToUpdate();
            // Nothing to update when nothing is selected, so no dialog is opened.
            if (preSet?.ProductInstances == null || preSet.ProductInstances.Count <= 0) return;

            var postSet = VentilationConnModule.StartUpdateProductsOperation(preSet, pluginVersion,
                CustomerData.ApplicationName);
            if (postSet == null) return;

            // Must run before the view so each product carries Update or Replace and its original
            // system and user code.
            DefineOperationTypeProducts(ref preSet, ref postSet);

            // The view receives both sets, so it can show each product beside the one it updates
            // or replaces. A result other than true stops before anything changes in the drawing.
            var vm = new InsertProductsViewModel(preSet, postSet, ventilationSystems, pipingSystems, viewConfig, null);
            var view = new InsertProductsView(vm);
            if (view.ShowDialog() != true) return;

            // Stored on the instance because the progress callback takes only the view and reads
            // these sets.
            ProductSetIn = preSet;
            ProductSetReturned = postSet;
            // The progress maximum is the total number of post-set instances. The callback
            // advances only for executable instances, so the bar reaches the end only when every
            // instance is executable.
            var pvm = new ProgressbarView(CustomerData.ApplicationName, Resources.ProgressbarInfoText,
                postSet.ProductInstances.Count, ExecuteUpdateProductOperations);
            pvm.ShowDialog();
        }

        /// <summary>
        /// Checks the required systems, builds the hood package in the module, validates the
        /// pressure data, confirms in the package view, inserts the package, and records statistics
        /// for the hoods and any inlet.
        /// </summary>
        public virtual void CommandInsertRoofHoodPackage(RoofHoodType hoodType = RoofHoodType.All,
            bool addInfoText = false,
            List<BelviLixProjectSystem> systems = null)
        {
            // No aborts; Yes means view only, since required systems are missing; None means
            // insertion can go ahead.
            var choice = CheckRequiredRoofHoodSystems(hoodType, systems);
            if (choice == DialogResult.No) return;

            // The second argument is true when CheckRequiredRoofHoodSystems returned Yes.
            var pkg = VentilationConnModule.StartAirDevicePackageInsertOperation(hoodType,
                choice == DialogResult.Yes);
            // A null package or one without devices ends the command silently.
            if (pkg == null || !pkg.Devices.Any()) return;

            // A single invalid device stops the whole command before the package view opens, so
            // nothing is inserted.
            foreach (var dev in pkg.Devices)
            {
                // Devices already in the database skip the pressure drop check.
                if (dev.DatabaseExistent.HasValue && dev.DatabaseExistent.Value) continue;

                // Because && binds tighter than ||, a non-zero PressureDrop always passes. For
                // example, PressureDrop 25 passes with any curve. PressureDrop 0 with FlowRef 100
                // and DpRef 0 is rejected, and PressureDrop 0 with FlowRef 100 and DpRef 40
                // passes.
                var variant = dev.GetSelectedVariant();
                // A variant is rejected when it has neither a fixed pressure drop nor a curve with
                // both reference flow and reference pressure non-zero.
                if (variant == null || variant.PressureDrop == 0 && (variant.DpCurve == null || (variant.DpCurve.FlowRef == 0 || variant.DpCurve.DpRef == 0)))
                {
                    var msg = "Incorrect roof hood pressure drop data." + Environment.NewLine;
                    msg += "Fixed pressure drop value or pressure drop curve data is not valid.";

                    var caption = BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationNameAndVersion;
                    MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Start roof hood view with created device package
            var vm = new AirDevicePackageViewModel(pkg, systems) {AddInfoText = addInfoText};
            var view = new InsertAirDevicePackageViewNew(vm);
            var res = view.ShowDialog();

            if (!res.GetValueOrDefault()) return;
            
            // The package is taken back from the view model, so any device or inlet changes made
            // in the view are what get inserted.
            pkg = vm.DevicePackage;
            var hoodsResult = VentilationService.InsertAirDevicePackage(pkg);
            // An empty result means nothing was inserted, so no statistics are recorded.
            if (hoodsResult == string.Empty) return;
            
            // A single statistics entry covers the whole package: it takes the product code of the
            // first device and the classes of the package.
            AddStatistics(this, StatisticsAction.Insert, pkg.Devices.First().GetProductCodeAll(), hoodsResult,
                            pkg.StatisticsProductClass(), pkg.StatisticsCustomClass());

            // The inlet is recorded separately with its own product code.
            if (!pkg.IncludesRoofInlet) return;

            var inlet = pkg.Inlet;
            // The inlet entry uses its own variant's product code as the result, not the string
            // returned by the insert.
            AddStatistics(this, StatisticsAction.Insert, inlet.GetProductCodeAll(), inlet.Variant.GetProductCodeAll(),
                inlet.StatisticsProductClass(), inlet.StatisticsCustomClass());
        }

        /// <summary>
        /// Reads the duct data at the selection, lets the module size a silencer from it, inserts
        /// it, and records statistics for any result other than the empty string.
        /// </summary>
        public virtual void CommandInsertSilencer(Version pluginVersion)
        {
            // read duct data (air flow, pressure drop etc.) from selected duct or accessory
            var ductData = VentilationService.ReadDuctData(CustomerData.ApplicationName);

            if (ductData == null)
            {
                return;
            }

            // The duct data is passed to the module so the silencer is chosen for the flow and
            // pressure values read from the drawing.
            var silencer = VentilationConnModule.StartInsertSilencerOperation(pluginVersion,
                CustomerData.ApplicationName, ductData);

            if (silencer != null)
            {
                var result = VentilationService.InsertSilencer(silencer);
                if (result != string.Empty)
                {
                    AddStatistics(this, StatisticsAction.Insert, silencer.GetProductCodeAll(), result,
                        silencer.StatisticsProductClass(), silencer.StatisticsCustomClass());
                }
            }
        }

        /// <summary>
        /// productClass defaults to the silencer class and is handed to the module.
        /// PostProcessSilencer runs only when the module returns a Silencer.
        /// </summary>
        public virtual void CommandInsertDuctAccessory(Version pluginVersion, InsertProductsViewConfig viewConfig = null,
            string productClass = ProductClasses.dSilencerType)
        {
            // read duct data (air flow, pressure drop etc.) from selected duct or accessory
            var ductData = VentilationService.ReadDuctData(CustomerData.ApplicationName);

            if (ductData == null) return;

            var da = VentilationConnModule.StartInsertDuctAccessoryOperation(pluginVersion,
                CustomerData.ApplicationName, ductData, productClass: productClass);
            if (da == null) return;

            // Silencers get elbow and bend data from the duct before insertion.
            if (da is Silencer silencer)
            {
                // silencer and da refer to the same object, so the elbow id and IsBend set here
                // are seen by the insert below.
                PostProcessSilencer(ref silencer, ductData);
            }

            // The third argument is false here. The fan and import commands pass true.
            var result = VentilationService.InsertDuctAccessory(da, viewConfig, false);
            if (result != string.Empty)
            {
                AddStatistics(this, StatisticsAction.Insert, da.GetProductCodeAll(), result,
                    da.StatisticsProductClass(), da.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// The prompt is the application name with a colon appended. bendIsAllowed goes to the duct
        /// read and is not used after it.
        /// </summary>
        public virtual void CommandInsertDuctFan(string pluginPlatform, Version pluginVersion,
            InsertProductsViewConfig viewConfig, bool bendIsAllowed = true)
        {
            var ductData = VentilationService.ReadFanDuctData(CustomerData.ApplicationName + ":", bendIsAllowed);

            if (ductData == null)
            {
                return;
            }

            // ConnectionMode.Insert with no variant starts a new fan selection.
            // CommandUpdateDuctFan passes Update and the existing variant instead.
            var product = VentilationConnModule.StartInsertFanOperation(pluginPlatform, pluginVersion,
                CustomerData.ApplicationName, ConnectionMode.Insert, ductData);
            if (product == null)
            {
                return;
            }

            var result = VentilationService.InsertDuctAccessory(product, viewConfig, true);
            // Unlike the silencer commands, a null or whitespace-only result also skips
            // statistics.
            if (!string.IsNullOrWhiteSpace(result))
            {
                AddStatistics(this, StatisticsAction.Insert, product.GetProductCodeAll(), result,
                    product.StatisticsProductClass(), product.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// Same as CommandInsertDuctFan from the module call onward, but the duct data comes from
        /// the caller instead of a drawing prompt.
        /// </summary>
        public void InsertDuctFan(string pluginPlatform, Version pluginVersion, InsertProductsViewConfig viewConfig,
            FanDuctData ductData, bool bendIsAllowed = true)
        {
            if (ductData == null)
            {
                return;
            }

            var product = VentilationConnModule.StartInsertFanOperation(pluginPlatform, pluginVersion,
                CustomerData.ApplicationName, ConnectionMode.Insert, ductData);
            if (product == null)
            {
                return;
            }

            var result = VentilationService.InsertDuctAccessory(product, viewConfig, true);
            if (!string.IsNullOrWhiteSpace(result))
            {
                AddStatistics(this, StatisticsAction.Insert, product.GetProductCodeAll(), result,
                    product.StatisticsProductClass(), product.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// SelectDuctFanForUpdate fills ductData through the ref argument and returns the variant
        /// of the chosen fan, or null. Both are passed to the module in Update mode, and the result
        /// is recorded as an Update statistic.
        /// </summary>
        public virtual void CommandUpdateDuctFan(string pluginPlatform, Version pluginVersion,
            InsertProductsViewConfig viewConfig)
        {
            var ductData = new FanDuctData();
            var selectedVariant = VentilationService.SelectDuctFanForUpdate(ref ductData);

            if (selectedVariant == null)
            {
                return;
            }

            var product = VentilationConnModule.StartInsertFanOperation(pluginPlatform, pluginVersion,
                CustomerData.ApplicationName, ConnectionMode.Update, ductData, selectedVariant);
            if (product == null)
            {
                return;
            }

            var result = VentilationService.InsertDuctAccessory(product, viewConfig, true);
            if (!string.IsNullOrWhiteSpace(result))
            {
                AddStatistics(this, StatisticsAction.Update, product.GetProductCodeAll(), result,
                    product.StatisticsProductClass(), product.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// Only picks a duct fan and returns its variant. The duct data filled by the selection is
        /// discarded, and no module view opens.
        /// </summary>
        public virtual AirDeviceVariant CommandViewDuctFan()
        {
            var ductData = new FanDuctData();
            var selectedVariant = VentilationService.SelectDuctFanForUpdate(ref ductData);

            if (selectedVariant == null)
            {
                return null;
            }

            return selectedVariant;
        }

        /// <summary>
        /// Extracts the chosen file into the application temp folder, lets the module import a
        /// product from it, and inserts that product as a duct accessory.
        /// </summary>
        public virtual void CommandImportDuctAccessory(InsertProductsViewConfig viewConfig)
        {
            // Extract selected file to application directory
            var extractDir = BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.GetApplicationTempFilePath("") + '\\';
            if (!Utils.ExtractFile(extractDir)) return;

            var ductAccessory = VentilationConnModule.StartImportAirDeviceOperation(extractDir);
            if (ductAccessory == null) return;

            var ductResult = VentilationService.InsertDuctAccessory(ductAccessory, viewConfig, true);
            if (!string.IsNullOrWhiteSpace(ductResult))
            {
                AddStatistics(this, StatisticsAction.Insert, ductAccessory.GetProductCodeAll(), ductResult,
                    ductAccessory.StatisticsProductClass(), ductAccessory.StatisticsCustomClass());
            }
        }

        /// <summary>
        /// Designs products for multiple selected spaces in the module, marks them all for
        /// insertion, confirms in the insert view, and places them with PlaceDevices under a
        /// progress bar.
        /// </summary>
        public virtual void CommandDesign(Version pluginVersion, InsertProductsViewConfig viewConfig)
        {
            if (SpaceService == null)
            {
                return;
            }

            var preSpaceProject = SpaceService.SpaceSelection("Select spaces", false,
                RoomSelectionType.MultiSelectionDwgAndRevitSpaces);

            if (preSpaceProject?.SpaceList == null || preSpaceProject.SpaceList.Count == 0)
            {
                return;
            }

            // Stored on the instance because PlaceDevices reads the spaces and devices from this
            // property.
            SpaceProjectReturned = SpaceConnModule.StartDesignRoomsOperation(pluginVersion, CustomerData.ApplicationName,
                preSpaceProject);

            if (SpaceProjectReturned == null)
            {
                return;
            }

            // Design output is always new placement, so every returned instance is forced to
            // Insert.
            foreach (var space in SpaceProjectReturned.SpaceList)
            {
                space.ProductInstances.ForEach(instance =>
                    instance.Operation = ProductInstance.OperationType.Insert);

                try
                {
                    // Levels come from the selection by space Id; a space not found there keeps
                    // its level, the exception being swallowed.
                    space.Level = preSpaceProject.SpaceList.Find(room => room.Id == space.Id).Level;
                }
                catch (Exception)
                {
                }
            }

            // A false return from the insert view cancels the design, so nothing is placed.
            if (!SpaceService.ShowInsertProductsView(SpaceProjectReturned, viewConfig))
            {
                return;
            }

            // Total for the progress bar, e.g. spaces with 3 and 2 instances give 5.
            var max = 0;
            SpaceProjectReturned.SpaceList.ForEach(space => max += space.ProductInstances.Count);
            // PlaceDevices runs as the progress callback and closes the view when it finishes.
            var pvm = new ProgressbarView(CustomerData.ApplicationName, Resources.ProgressbarInfoText, max,
                PlaceDevices);
            pvm.ShowDialog();
        }

        public virtual void CommandLinkToProjectView(Version pluginVersion, bool showInsertView = false,
           InsertProductsViewConfig viewConfig = null)
        {
            // The view receives this application and the connection module. Its dialog result is
            // not read, and pluginVersion, showInsertView and viewConfig are not passed to it.
            var vm = new LinkToProjectViewModel();

            var linkToProjectView = new LinkToProjectView(vm, this, VentilationConnModule);

            linkToProjectView.ShowDialog();
        }

        /// <summary>
        /// Only Insert operations are placed; other executable instances just advance the progress
        /// count so it ends at max.
        /// </summary>
        public bool PlaceDevices(ProgressbarView view)
        {
            var currentProgress = 0;

            foreach (var space in SpaceProjectReturned.SpaceList)
            {
                // Instances with CanExecuteOperation false are skipped entirely and do not advance
                // the progress count.
                foreach (var product in space.ProductInstances.FindAll(prod => prod.CanExecuteOperation))
                {
                    if (product.Operation != ProductInstance.OperationType.Insert)
                    {
                        currentProgress++;
                        view.UpdateStatus(currentProgress);
                        continue;
                    }

                    // A product whose FamilyId has no matching device gives null here and fails on
                    // the statistics call.
                    var airDevice = SpaceProjectReturned.AirDevices.Find(d => d.ID == product.FamilyId);

                    // The service places the device in the space. Statistics are recorded only for
                    // a non-empty result.
                    var result = SpaceService.PlaceAirDevice(space, airDevice, product, VentilationService);
                    if (result != null && !string.IsNullOrEmpty(result))
                    {
                        AddStatistics(this, StatisticsAction.Insert, airDevice.GetProductCodeAll(), result,
                            airDevice.StatisticsProductClass(), airDevice.StatisticsCustomClass());
                    }

                    currentProgress++;
                    view.UpdateStatus(currentProgress);
                }
            }

            // The callback closes the view itself and always returns true.
            view.Close();
            return true;
        }

        /// <summary>
        /// Flow: select the spaces, optionally pick systems, run the module's room dialog, review
        /// failed products, assign operation types against the original spaces, confirm, then
        /// execute with ExecutePostRoomOperations.
        /// </summary>
        public virtual void EditRoom(Version pluginVersion,
            RoomSelectionType selType = RoomSelectionType.MultiSelectionDwgAndRevitSpaces,
            double roomHeight = 0,
            InsertProductsViewConfig viewConfig = null,
            Func<List<BelviLix.Plugins.Models.Spaces.ProductInstance>, object[]> systemsSelectionAllowanceFunc = null,
            bool singleOnly = true, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.RectangleAndPolygon, bool showErrorMessageForDisallowedShapes = false)
        {
            if (SpaceService == null)
            {
                return;
            }

            // singleOnly, the selection type, roomHeight and the shape rules all go to the
            // selection. An empty or null result ends the edit.
            var preSpaceProject = SpaceService.SpaceSelection("Select spaces", singleOnly, selType, roomHeight, allowedRoomShapes, showErrorMessageForDisallowedShapes);

            if (preSpaceProject?.SpaceList == null || preSpaceProject.SpaceList.Count == 0)
            {
                return;
            }

            // Null when no allowance function is given; a cancelled system selection stops the
            // edit.
            List<BelviLixProjectSystem> selectedSystems = null;
            if (systemsSelectionAllowanceFunc != null)
            {
                // The allowance function sees only the instances of the first selected space.
                var allowedSystems = systemsSelectionAllowanceFunc(preSpaceProject.SpaceList.First().ProductInstances);
                selectedSystems = VentilationSystemsSelection(allowedSystems);
                if (selectedSystems == null) return;
            }

            var postSpaceProject = SpaceConnModule.StartEditRoomOperation(pluginVersion,
                CustomerData.ApplicationName, preSpaceProject, selectedSystems);

            if (postSpaceProject != null)
            {
                // If failed products exist, the user decides in the error view whether to
                // continue.
                if (postSpaceProject.FailedProducts.Count > 0)
                {
                    if (!SpaceConnModule.ShowErrorViewForFailedProducts(postSpaceProject.FailedProducts))
                    {
                        return;
                    }
                }

                // Appends Delete entries and sets Insert or Update before both projects are
                // stored, so the callback sees the final operation list.
                DefineOperationTypeProducts(ref preSpaceProject, ref postSpaceProject);
                SpaceProjectIn = preSpaceProject;
                SpaceProjectReturned = postSpaceProject;

                // Only the first space is sorted; dampers go last so other products are placed
                // before them.
                SpaceProjectReturned.SpaceList[0].ProductInstances.Sort(DuctComponentsToLast);
                if (!SpaceService.ShowInsertProductsView(SpaceProjectReturned, viewConfig, selectedSystems))
                {
                    return;
                }

                // The maximum counts every instance in every space, including the Delete entries
                // appended above. For example, 2 kept, 1 new and 1 removed gives 4.
                var max = 0;
                SpaceProjectReturned.SpaceList.ForEach(space => max += space.ProductInstances.Count);
                var pvm = new ProgressbarView(CustomerData.ApplicationName, Resources.ProgressbarInfoText,
                    max, ExecutePostRoomOperations);
                pvm.ShowDialog();
            }
        }

        /// <summary>
        /// Runs under the progress view. It applies levels, then carries out each executable
        /// instance's operation against SpaceProjectIn and SpaceProjectReturned.
        /// </summary>
        public bool ExecutePostRoomOperations(ProgressbarView view)
        {
            int currentProgress = 0;
            bool levelSupplied = false;
            // In the branch without floors, allSpaces becomes the same list object as SpaceList,
            // so the new Spaces instance is used only for floors.
            Spaces allSpaces = new Spaces();

            // When floors are supplied, each floor's level is looked up once and written to its
            // spaces, and the flattened floor lists replace SpaceList as the work set.
            if (SpaceProjectReturned.Floors != null && SpaceProjectReturned.Floors.Count > 0)
            {
                foreach (var floor in SpaceProjectReturned.Floors)
                {
                    // GetLevel is called once per floor, and every space on that floor gets the
                    // same level.
                    var level = VentilationService.GetLevel(floor.Id);
                    floor.SpaceList.ForEach(space => space.Level = level);
                    allSpaces.AddRange(floor.SpaceList);
                }
                levelSupplied = true;
            }
            else
            {
                allSpaces = SpaceProjectReturned.SpaceList;
            }
            // spaceCount indexes allSpaces and also SpaceProjectIn.SpaceList, so the returned
            // spaces must keep the order of the selected ones.
            for (int spaceCount = 0; spaceCount < allSpaces.Count; spaceCount++)
            {
                var space = allSpaces[spaceCount];

                // An index or null failure while copying the level shows a message. The space then
                // keeps its current level, and its products are still processed.
                try
                {
                    if (PlatformSettings.IsRevit)
                    {
                        if (!levelSupplied)
                        {
                            // Level information is not updated in the level picking the airdevice
                            space.Level = SpaceProjectIn.SpaceList[spaceCount].Level;
                        }   
                    }

                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("Could not find the space.");
                }


                foreach (var product in space.ProductInstances.FindAll(prod => prod.CanExecuteOperation))
                {
                    // The device is looked up by FamilyId in the returned project. Appended Delete
                    // entries find theirs because DefineOperationTypeProducts copied their device
                    // into AirDevices.
                    var airDevice = SpaceProjectReturned.AirDevices.Find(d => d.ID == product.FamilyId);

                    switch (product.Operation)
                    {
                        case ProductInstance.OperationType.Insert:
                            // On AutoCAD damper placement needs the drawing, so the progress
                            // window is hidden first and stays hidden for the rest of the run.
                            if (PlatformSettings.IsAutoCad && (airDevice.Class == ProductClasses.dFlowDamperType || airDevice.Class == ProductClasses.dFireDamperType)) view.Hide();

                            var result = SpaceService.PlaceAirDevice(space, airDevice, product, VentilationService);
                            if (result != null && !string.IsNullOrEmpty(result))
                            {
                                AddStatistics(this, StatisticsAction.Insert, airDevice.GetProductCodeAll(),
                                    result, airDevice.StatisticsProductClass(), airDevice.StatisticsCustomClass());
                            }
                            break;
                        case ProductInstance.OperationType.Update:
                            // The original instance is found in the space at the same index in
                            // SpaceProjectIn; a missing match makes origInstance null and throws
                            // below.
                            var origInstance = SpaceProjectIn.SpaceList[spaceCount].ProductInstances
                                .Find(instance => instance.Id == product.Id);
                            var origDevice = SpaceProjectIn.AirDevices.Find(d => d.ID == origInstance.FamilyId);

                            // The operation is re-derived here, so an entry marked Update may end
                            // as Replace and go through ReplaceDevice instead.
                            DefineOperationType(origDevice, airDevice, origInstance, product);

                            // Replace results are counted as Insert statistics because a new
                            // instance is placed.
                            if (product.Operation == ProductInstance.OperationType.Update)
                            {
                                SpaceService.UpdateDevice((AirDeviceInstance)origInstance, (AirDeviceInstance)product,
                                    airDevice, VentilationService, space);
                            }
                            else
                            {
                                // ReplaceDevice receives both instances, so the original can be
                                // taken out as the new one is placed.
                                var resultString = SpaceService.ReplaceDevice(space, origInstance, product,
                                    airDevice,
                                    VentilationService);
                                if (resultString != null && !string.IsNullOrEmpty(resultString))
                                {
                                    AddStatistics(this, StatisticsAction.Insert, airDevice.GetProductCodeAll(),
                                        resultString, airDevice.StatisticsProductClass(), airDevice.StatisticsCustomClass());
                                }
                            }
                            break;
                        case ProductInstance.OperationType.Delete:
                            // A failed delete is reported with the instance id, and the loop goes
                            // on with the next product.
                            if (!SpaceService.DeleteDevice(space, product))
                                System.Windows.MessageBox.Show("Failed to delete device with id: " + product.Id);
                            break;
                        case ProductInstance.OperationType.Undefined:
                            // Undefined entries only show a message and still advance the progress
                            // count.
                            System.Windows.MessageBox.Show("Operation type could not be detected.");
                            break;
                    }

                    // Progress advances once per executable instance, matching the max count
                    // passed to the progress view only when all instances are executable.
                    currentProgress++;
                    view.UpdateStatus(currentProgress);
                }
            }

            // Closes the view and always returns true, even after failures reported by message
            // boxes.
            view.Close();
            return true;
        }

        /// <summary>
        /// Runs under the progress view; relies on ProductSetIn and ProductSetReturned set just
        /// before the view opens. Insert, Delete and Undefined entries are counted but do nothing.
        /// </summary>
        public bool ExecuteUpdateProductOperations(ProgressbarView view)
        {
            var currentProgress = 0;
            // Originals are matched by Id in ProductSetIn. The cast requires that entry to be an
            // AirDeviceInstance.
            foreach (var productInstance in ProductSetReturned.ProductInstances.FindAll(prod => prod.CanExecuteOperation))
            {
                var airDevice = ProductSetReturned.AirDevices.Find(d => d.ID == productInstance.FamilyId);
                var origInstance =
                    (AirDeviceInstance)ProductSetIn.ProductInstances.Find(instance => instance.Id == productInstance.Id);

                switch (productInstance.Operation)
                {
                    case ProductInstance.OperationType.Update:
                        // Update changes the existing instance in place. No statistics are
                        // recorded for it.
                        VentilationService.UpdateDevice(origInstance, (AirDeviceInstance)productInstance, airDevice);
                        break;
                    case ProductInstance.OperationType.Replace:
                        // Replace places a new instance, so a non-empty result is recorded as an
                        // Insert statistic.
                        var result = VentilationService.ReplaceDevice(origInstance, (AirDeviceInstance)productInstance,
                            airDevice);
                        if (result != null && !string.IsNullOrEmpty(result))
                        {
                            AddStatistics(this, StatisticsAction.Insert, airDevice.GetProductCodeAll(),
                                result, airDevice.StatisticsProductClass(), airDevice.StatisticsCustomClass());
                        }
                        break;
                }

                currentProgress++;
                view.UpdateStatus(currentProgress);
            }

            view.Close();
            return true;
        }

        /// <summary>
        /// Unlike EditRoom, a null system selection does not stop this command: null is passed on
        /// to the module's air distribution view.
        /// </summary>
        public virtual void ViewRoomAirDistribution(Version pluginVersion, RoomSelectionType selType, double roomHeight,
            Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null)
        {
            // Only one space can be selected here (true), and SpaceService is not checked for
            // null.
            var preSpaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);

            if (preSpaceProject?.SpaceList == null || preSpaceProject.SpaceList.Count == 0)
            {
                return;
            }

            List<BelviLixProjectSystem> selectedSystems = null;
            if (systemsSelectionAllowanceFunc != null)
            {
                var allowedSystems = systemsSelectionAllowanceFunc(preSpaceProject.SpaceList.First().ProductInstances);
                selectedSystems = VentilationSystemsSelection(allowedSystems);
            }

            SpaceConnModule.ViewRoomAirDistribution(pluginVersion, CustomerData.ApplicationName,
                preSpaceProject, selectedSystems);
        }

        /// <summary>
        /// Opens the module's room view for a single selected space, passing no system list.
        /// </summary>
        public virtual void ViewRoom(Version pluginVersion, RoomSelectionType selType, double roomHeight)
        {
            var preSpaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);

            if (preSpaceProject?.SpaceList == null || preSpaceProject.SpaceList.Count == 0)
            {
                return;
            }

            var selectedIds = preSpaceProject.SpaceList.First().ProductInstances.Select(instance => instance.Id)
                .ToList();
            SpaceConnModule.ViewRoom(pluginVersion, CustomerData.ApplicationName,
                preSpaceProject, null);
        }

        /// <summary>
        /// Same selection as ViewRoom, but opens the room sound view.
        /// </summary>
        public virtual void ViewRoomSound(Version pluginVersion, RoomSelectionType selType, double roomHeight)
        {
            var preSpaceProject = SpaceService.SpaceSelection("Select spaces", true, selType, roomHeight);

            if (preSpaceProject?.SpaceList == null || preSpaceProject.SpaceList.Count == 0)
            {
                return;
            }

            var selectedIds = preSpaceProject.SpaceList.First().ProductInstances.Select(instance => instance.Id)
                .ToList();
            SpaceConnModule.ViewRoomSound(pluginVersion, CustomerData.ApplicationName,
                preSpaceProject, null);
        }

        /// <summary>
        /// Any null device, whatever the cancel and prompt flags hold, shows the invalid-product
        /// message. This includes a pick the user cancelled.
        /// </summary>
        public virtual void ViewProduct(Version pluginVersion)
        {
            var airDevice =
                VentilationService.GetAirDevice(out var cancel, out var promptKeywordAllowed, "Select product");
            if (airDevice != null)
            {
                SpaceConnModule.ViewProduct(pluginVersion,
                    CustomerData.ApplicationName, airDevice);
            }
            else
            {
                System.Windows.MessageBox.Show(Resources.InvalidProductText, BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Same selection and message as ViewProduct, but opens the product sound view.
        /// </summary>
        public virtual void ViewProductSoundData(Version pluginVersion)
        {
            var airDevice =
                VentilationService.GetAirDevice(out var cancel, out var promptKeywordAllowed, "Select product");
            if (airDevice != null)
            {
                SpaceConnModule.ViewProductSound(pluginVersion,
                    CustomerData.ApplicationName, airDevice);
            }
            else
            {
                System.Windows.MessageBox.Show(Resources.InvalidProductText, BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Uploads the spaces of the active project to the linked selection tool project. It
        /// proceeds only when the link check returns true.
        /// </summary>
        public virtual void UploadSpaces(Version pluginVersion)
        {
            var selToolProject = GetSelectionToolCADProjectLink(CustomerData.ProjectLinkInfo);
            // Upload uses the linked project id as the space project id.
            if (selToolProject == true)
            {
                // All spaces come from the active project, not from a selection.
                var spaceProject = SpaceService.ReadSpacesFromActiveProject();
                spaceProject.Id = CustomerData.ProjectLinkInfo.ProjectId;
                // The view receives this application and the linked project id. Its dialog result
                // is not read.
                var vm = new UploadImportSpacesViewModel(spaceProject, SpacesViewMode.SpacesViewModeUpload, this);
                var view = new UploadImportSpacesView(vm, SpaceConnModule, this, SpacesViewMode.SpacesViewModeUpload, pluginVersion, CustomerData.ProjectLinkInfo.ProjectId);
                view.ShowDialog();

            }
            else
            {
                System.Windows.MessageBox.Show("Active Revit project not linked to any "+CustomerData.WindowTitle+" project", CustomerData.ApplicationName);
            }
        }

        /// <summary>
        /// Imports products from the linked selection tool project. It needs both the link check
        /// and SelectionToolProjectExists to return true, and otherwise shows the not-linked
        /// message.
        /// </summary>
        public virtual void ImportProductsToSpaces(Version pluginVersion, List<BelviLixProjectSystem> ventilationSystems,
            List<BelviLixProjectSystem> pipingSystems, InsertProductsViewConfig config)
        {
            var selToolProject = GetSelectionToolCADProjectLink(CustomerData.ProjectLinkInfo);
            if (selToolProject == true)
            {
                var selToolProjectExists = SpaceConnModule.SelectionToolProjectExists(CustomerData.ProjectLinkInfo.ProjectId);
                if (selToolProjectExists == true)
                {
                    // When copying is enabled, the user picks the project, and the link info is
                    // replaced only when linking succeeds.
                    if (CustomerData.SelToolProjectCopyingEnabled)
                    {
                        // With copying enabled, a null project choice cancels the whole import.
                        var projectLinkInfo = SpaceConnModule.SelectActiveProject();

                        if (projectLinkInfo == null)
                        {
                            return;
                        }

                        // The shared link info is replaced only when linking succeeds. In the base
                        // class that never happens, because LinkSelectionToolProjectToCADProject
                        // returns false.
                        if (LinkSelectionToolProjectToCADProject(projectLinkInfo))
                        {
                            BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.ProjectLinkInfo = projectLinkInfo;
                        }
                    }





                    // The import-mode view model loads the project. The view opens only when a
                    // project was loaded and ContinueImport is true.
                    UploadImportSpacesViewModel vm = new UploadImportSpacesViewModel(
                        SpacesViewMode.SpacesViewModeImport, SpaceConnModule, this);

                    if (vm.Project != null && vm.ContinueImport)
                    {
                        var view = new UploadImportSpacesView(vm, SpaceConnModule, this,
                            SpacesViewMode.SpacesViewModeImport, pluginVersion, CustomerData.ProjectLinkInfo.ProjectId);
                        if (view.ShowDialog() == true)
                        {

                            // Stored so that ExecutePostRoomOperations can read the imported
                            // floors. SpaceProjectIn is not set here.
                            SpaceProjectReturned = vm.Project;
                            int instanceCount = 0;

                            // Only included instances are marked for insert and counted; the count
                            // sizes the progress bar.
                            foreach (Floor floor in SpaceProjectReturned.Floors)
                            {
                                foreach (var space in floor.SpaceList)
                                {
                                    foreach (ProductInstance instance in space.ProductInstances)
                                    {
                                        if (instance.Included == true)
                                        {
                                            instance.Operation = ProductInstance.OperationType.Insert;
                                            instance.CanExecuteOperation = true;
                                            instanceCount++;
                                        }
                                    }
                                }
                            }


                            bool? viewResult = false;
                            // The setting chooses between the new and the old insert products
                            // view. Both get the same arguments.
                            if (CustomerData.UseNewInsertProductsView)
                            {
                                var viewModel = new InsertProductsViewModelNew(SpaceProjectReturned, ventilationSystems, pipingSystems, config, null, null, false);
                                var newView = new InsertProductsViewNew(viewModel);
                                viewResult = newView.ShowDialog();
                            }
                            else
                            {
                                var viewModel = new InsertProductsViewModel(SpaceProjectReturned, ventilationSystems, pipingSystems, config, null, null, false);
                                var insertView = new InsertProductsView(viewModel);
                                viewResult = insertView.ShowDialog();
                            }

                            // A null dialog result counts as cancel.
                            if (viewResult.GetValueOrDefault())
                            {
                                var progressView = new ProgressbarView(CustomerData.ApplicationName,
                                    Resources.ProgressbarInfoText,
                                    instanceCount, ExecutePostRoomOperations);
                                progressView.ShowDialog();
                            }

                        }
                    }


                }
                else
                {
                    System.Windows.MessageBox.Show("Active Revit project not linked to any " + CustomerData.WindowTitle + " project", CustomerData.ApplicationName);
                }

            }
            else
            {
                System.Windows.MessageBox.Show("Active Revit project not linked to any " + CustomerData.WindowTitle + " project", CustomerData.ApplicationName);
            }
        }

        /// <summary>
        /// Base returns false; derived applications provide the linking.
        /// </summary>
        public virtual bool LinkSelectionToolProjectToCADProject(CADSelToolProjectLink projectLinkInfo)
        {
            return false;
        }

        /// <summary>
        /// Base returns false, so without an override upload and import always report the project
        /// as unlinked.
        /// </summary>
        public virtual bool GetSelectionToolCADProjectLink(CADSelToolProjectLink projectLinkInfo)
        {
            return false;
        }

        /// <summary>
        /// Marks the silencer as a bend when its two ventilation ports point 90 degrees apart,
        /// after rounding the angle to whole degrees, e.g. 89.6 becomes 90.
        /// </summary>
        protected void PostProcessSilencer(ref Silencer silencer, DuctData duct)
        {
            // A null silencer or duct leaves everything unchanged.
            if (silencer == null || duct == null) return;

            // The elbow id is copied before the port check, so it is set even when the port count
            // is not two.
            silencer.ElbowDuctUniqueId = duct.ElbowDuctUniqueId;

            // Should be a bend if has connectors rotated 90 degrees from each other
            var service = new QmodelService(silencer.GetModelStream(), silencer.GetSelectedVariant().GeometryModelParams);
            var ports = service.GetVentilationConnectionPorts();

            // Only two-port models are checked; other port counts leave IsBend as it was.
            if (ports.Count != 2) return;
            // Vector3D.AngleBetween returns degrees, and Math.Round uses round-half-to-even. So
            // 90.5 becomes 90 and makes a bend, 91.5 becomes 92 and does not, and 180 for a
            // straight silencer is not a bend.
            var angle = Convert.ToInt64(Math.Round(System.Windows.Media.Media3D.Vector3D.AngleBetween(ports[0].Direction, ports[1].Direction), 0));

            silencer.IsBend = angle == 90;
        }

        /// <summary>
        /// Comparer that moves flow and fire dampers after every other product while keeping the
        /// relative order of the rest unspecified (List.Sort is not stable). Both devices must
        /// exist in AirDevices.
        /// </summary>
        private int DuctComponentsToLast(ProductInstance first, ProductInstance second)
        {
            // A null on either side compares as equal, so nulls stay wherever the sort leaves
            // them.
            if (first == null || second == null) return 0;

            var firstDevice = SpaceProjectReturned.AirDevices.Find(dev => dev.ID == first.FamilyId);
            var secondDevice = SpaceProjectReturned.AirDevices.Find(dev => dev.ID == second.FamilyId);

            var firstIsDamper = firstDevice.Class == ProductClasses.dFlowDamperType ||
                                firstDevice.Class == ProductClasses.dFireDamperType;
            var secondIsDamper = secondDevice.Class == ProductClasses.dFlowDamperType ||
                                 secondDevice.Class == ProductClasses.dFireDamperType;

            if (firstIsDamper == secondIsDamper) return 0;

            // For example, a fire damper compared with a grille returns 1, which sorts the damper
            // after the grille. Two dampers, or two non-dampers, return 0.
            return firstIsDamper ? 1 : -1;
        }

        /// <summary>
        /// Pairs spaces by list index, so the pre and post projects must hold the same spaces in
        /// the same order; a shorter pre list throws.
        /// </summary>
        private void DefineOperationTypeProducts(ref SpaceProject preSpaceProject, ref SpaceProject postSpaceProject)
        {
            for (int spaceCount = 0; spaceCount < postSpaceProject.SpaceList.Count; spaceCount++)
            {
                var preSpace = preSpaceProject.SpaceList[spaceCount];
                var postSpace = postSpaceProject.SpaceList[spaceCount];

                foreach (var product in postSpace.ProductInstances)
                {
                    // An empty or null pre list leaves preInstance null, so every post instance in
                    // that space becomes Insert.
                    ProductInstance preInstance = null;
                    if (preSpace.ProductInstances != null && preSpace.ProductInstances.Count > 0)
                    {
                        preInstance =
                            preSpace.ProductInstances.Find(prod => prod.Id == product.Id);
                    }

                    if (preInstance == null)
                    {
                        product.Operation = ProductInstance.OperationType.Insert;
                        continue;
                    }

                    // A matched instance starts as Update and inherits the system and user code
                    // from the original, which the round trip does not preserve.
                    product.Operation = ProductInstance.OperationType.Update;
                    product.SystemId = preInstance.SystemId;
                    product.UserCode = preInstance.UserCode;

                    // The casts require the pre instance with the same Id to be a
                    // ClimateBeamInstance too.
                    if (product is ClimateBeamInstance beam)
                    {
                        // Piping systems are carried over only for the circuits that have power;
                        // the return systems are copied only on Revit.
                        if (beam.CoolingPower > 0)
                        {
                            beam.CoolingSystem = ((ClimateBeamInstance)preInstance).CoolingSystem;
                            if (PlatformSettings.IsRevit) beam.CoolinRetSystem = ((ClimateBeamInstance)preInstance).CoolinRetSystem;
                        }

                        if (beam.HeatingPower > 0)
                        {
                            beam.HeatingSystem = ((ClimateBeamInstance)preInstance).HeatingSystem;
                            if (PlatformSettings.IsRevit) beam.HeatingRetSystem = ((ClimateBeamInstance)preInstance).HeatingRetSystem;
                        }
                    }
                }

                // Instances present before but absent after are appended to the post space marked
                // Delete, with their device copied over so the executor can look it up by
                // FamilyId.
                if (preSpace.ProductInstances == null) continue;
                foreach (var existingProduct in preSpace.ProductInstances)
                {
                    if (postSpace.ProductInstances.Find(prod => prod.Id == existingProduct.Id) != null) continue;

                    existingProduct.Operation = ProductInstance.OperationType.Delete;
                    if (postSpace.ProductInstances == null)
                    {
                        postSpace.ProductInstances = new List<ProductInstance>();
                    }
                    // The device is looked up in the pre project by the removed instance's
                    // FamilyId.
                    postSpaceProject.AirDevices.Add(
                        preSpaceProject.AirDevices.Find(prod => prod.ID == existingProduct.FamilyId));
                    postSpace.ProductInstances.Add(existingProduct);
                }
            }
        }

        /// <summary>
        /// Unlike the space overload, this one never adds Delete entries and leaves unmatched
        /// products with their existing operation after showing an error.
        /// </summary>
        private void DefineOperationTypeProducts(ref ProductSet preSet, ref ProductSet postSet)
        {
            // Matched products receive the original system and user code. DefineOperationType then
            // sets Update or Replace from the device, variant and instance comparison.
            foreach (var product in postSet.ProductInstances)
            {
                ProductInstance instance = null;
                if (preSet.ProductInstances != null && preSet.ProductInstances.Count > 0)
                {
                    instance =
                        preSet.ProductInstances.Find(prod => prod.Id == product.Id);
                }

                if (instance != null)
                {
                    product.SystemId = instance.SystemId;
                    product.UserCode = instance.UserCode;

                    // The devices are looked up in each set by FamilyId, so a changed product
                    // family gives a different post device.
                    var origDevice = preSet.AirDevices.Find(device => device.ID == instance.FamilyId);
                    var postDevice = postSet.AirDevices.Find(device => device.ID == product.FamilyId);
                    DefineOperationType(origDevice, postDevice, instance, product);
                }
                else
                {
                    System.Windows.MessageBox.Show("Error. Could not find the product to be updated.");
                }
            }
        }

        /// <summary>
        /// Sets Update only when the device product code, the variant product code and the instance
        /// Compare all agree, and Replace otherwise. For example, same device, same variant and
        /// Compare true gives Update. Same device with another variant gives Replace.
        /// </summary>
        private void DefineOperationType(AirDevice origDevice, AirDevice postDevice,
            ProductInstance origInstance, ProductInstance newInstance)
        {
            // First verify is the variant has even changed
            if (origDevice?.GetProductCodeAll() == postDevice?.GetProductCodeAll())
            {
                // Check for update
                var origVariant = origDevice.Variants.Find(vari => vari.ID == origInstance.VariantId);
                var postVariant = postDevice.Variants.Find(vari => vari.ID == newInstance.VariantId);

                if (origVariant?.GetProductCodeAll() == postVariant?.GetProductCodeAll())
                {
                    // Finally, check if the instance has actually changed
                    newInstance.Operation = newInstance.Compare(origInstance)
                        ? ProductInstance.OperationType.Update
                        : ProductInstance.OperationType.Replace;
                }
                else
                {
                    newInstance.Operation = ProductInstance.OperationType.Replace;
                }
            }
            else
            {
                newInstance.Operation = ProductInstance.OperationType.Replace;
            }
        }

        /// <summary>
        /// Returns None when the systems needed by the hood type exist, otherwise the user's Yes/No
        /// answer.
        /// </summary>
        private DialogResult CheckRequiredRoofHoodSystems(RoofHoodType hoodType,
            List<BelviLixProjectSystem> systems)
        {
            // A null or empty system list skips the type checks and goes straight to the Yes/No
            // prompt.
            var systemsExist = systems != null && systems.Any();
            if (systemsExist)
            {
                switch (hoodType)
                {
                    case RoofHoodType.Exhaust:
                        // Exhaust checks for a supply air system and outdoor supply for an extract
                        // air system; combination needs both. RoofHoodType.All has no extra
                        // requirement.
                        if (!systems.Any(sys => sys.SystemTypeID.Equals(MagiDefines.EWA_SystemType.kEWASUPPLY_AIR)))
                            systemsExist = false;
                        break;
                    case RoofHoodType.OutdoorSupply:
                        if (!systems.Any(sys => sys.SystemTypeID.Equals(MagiDefines.EWA_SystemType.kEWAEXTRACT_AIR)))
                            systemsExist = false;
                        break;
                    case RoofHoodType.Combination:
                        if (!systems.Any(sys => sys.SystemTypeID.Equals(MagiDefines.EWA_SystemType.kEWAEXTRACT_AIR)) ||
                            !systems.Any(sys => sys.SystemTypeID.Equals(MagiDefines.EWA_SystemType.kEWASUPPLY_AIR)))
                            systemsExist = false;
                        break;
                }
            }

            if (systemsExist) return DialogResult.None;

            string message = "Required BelviLix systems for selected operation does not exist and final product insert is not possible. Do you want to view the products via plugin?";
            // The only possible returns are Yes or No from this prompt, or None above.
            return MessageBox.Show(message, CustomerData.ApplicationNameAndVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
        }
    }
}
