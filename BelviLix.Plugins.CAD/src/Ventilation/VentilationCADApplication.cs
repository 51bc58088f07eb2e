namespace BelviLix.Plugins.CAD.Ventilation
{
    using Bricscad.ApplicationServices;
    using BelviLix.Plugins.Application.ViewModels;
    using BelviLix.Plugins.Application.Views;
    using BelviLix.Plugins.Application.Ventilation;
    using BelviLix.Plugins.CAD.ACAD;
    using BelviLix.Plugins.CAD.Piping;
    using BelviLix.Plugins.CAD.Spaces;
    using BelviLix.Plugins.CAD.Utils;
    using BelviLix.Plugins.Common;
    using BelviLix.Plugins.Services;
    using BelviLix.Plugins.MagiCOM;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Autocad specific BelviLix application base functionalities. Every command should start with InitializeApp(), if user 
    /// need to check is BelviLix loaded.
    /// </summary>
    public class VentilationCADApplication : VentilationApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationCADApplication"/> class.
        /// </summary>
        /// <param name="pluginName"> The pluginName.</param>
        public VentilationCADApplication(string pluginName)
            : base(pluginName)
        {
            // The services are static on VentilationApplication. Creating another instance
            // replaces them for all users of the base class.
            VentilationApplication.VentilationService = new VentilationCADService();
            // The space service is built on the ventilation service created just above. That
            // service must be assigned first, because the cast would fail on any other type.
            VentilationApplication.SpaceService = new SpaceCADService((VentilationCADService)VentilationApplication.VentilationService);
            VentilationApplication.PipingService = new PipingCADService();
            // Platform settings are read once at construction. DocumentActivated reloads them when
            // another document becomes active.
            this.PlatformSettings = Common.PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        /// <summary>
        /// Insert ducts.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="showInsertView">Show insert view.</param>
        /// <param name="viewConfig">The config for the view.</param>
        /// <param name="operation">Operation number.</param>
        public override void CommandInsert(Version pluginVersion, bool showInsertView = false, InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            // Reached only after InitializeApp succeeded. The same guard-then-delegate order is
            // kept in every command override.
            base.CommandInsert(pluginVersion, showInsertView, viewConfig, operation);
        }

        /// <summary>
        /// Insert ducts.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="insertMode">Insert mode.</param>
        /// <param name="viewConfig">The config for the view.</param>
        /// <param name="operation">operation number.</param>
        public override void CommandInsert(Version pluginVersion, InsertMode insertMode, InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandInsert(pluginVersion, insertMode, viewConfig, operation);
        }

        /// <summary>
        /// Command user can Insert ductAccessories to duct.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="viewConfig">The config for the view.</param>
        /// <param name="productClass">Filters products by productClass.</param>
        public override void CommandInsertDuctAccessory(Version pluginVersion, InsertProductsViewConfig viewConfig = null, string productClass = "dSilencerType")
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandInsertDuctAccessory(pluginVersion, viewConfig, productClass);
        }

        /// <summary>
        /// Command user can edit room products.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="selType">Select type settings of room.</param>
        /// <param name="roomHeight">The rooms height.</param>
        /// <param name="viewConfig">For setting the configurations for the views.</param>
        /// <param name="systemsSelectionAllowanceFunc">For filtering what kind of room products are shown when view.</param>
        /// <param name="singleOnly">Only single room can be selected.</param>
        /// <param name="allowedRoomShapes">Allowed room shapes.</param>
        /// <param name="showErrorMessageForDisallowedShapes">Show error message for disallowed shapes.</param>
        public override void EditRoom(Version pluginVersion, RoomSelectionType selType = RoomSelectionType.Default, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<Models.Spaces.ProductInstance>, object[]> systemsSelectionAllowanceFunc = null, bool singleOnly = true, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.closedpoly, bool showErrorMessageForDisallowedShapes = false)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            // The incoming showErrorMessageForDisallowedShapes value is not forwarded; false is
            // always passed to the base.
            base.EditRoom(pluginVersion, selType, roomHeight, viewConfig, systemsSelectionAllowanceFunc, singleOnly, allowedRoomShapes, false);
        }

        /// <summary>
        /// Command user can Airventilate systems for room products.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="selType">Select type settings of room.</param>
        /// <param name="roomHeight">The rooms height.</param>
        /// <param name="systemsSelectionAllowanceFunc">For filtering what kind of room products are shown when view.</param>
        public override void ViewRoomAirDistribution(Version pluginVersion, RoomSelectionType selType, double roomHeight, Func<List<Models.Spaces.ProductInstance>, object[]> systemsSelectionAllowanceFunc = null)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.ViewRoomAirDistribution(pluginVersion, selType, roomHeight, systemsSelectionAllowanceFunc);
        }

        /// <summary>
        /// Command user can View room products.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="selType">Select type settings of room.</param>
        /// <param name="roomHeight">The rooms height.</param>
        public override void ViewRoom(Version pluginVersion, RoomSelectionType selType, double roomHeight)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.ViewRoom(pluginVersion, selType, roomHeight);
        }

        /// <summary>
        /// Command user can View room sounds.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="selType">Select type settings of room.</param>
        /// <param name="roomHeight">The rooms height.</param>
        public override void ViewRoomSound(Version pluginVersion, RoomSelectionType selType, double roomHeight)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.ViewRoomSound(pluginVersion, selType, roomHeight);
        }

        /// <summary>
        /// Method for when only viewing products.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        public override void ViewProduct(Version pluginVersion)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.ViewProduct(pluginVersion);
        }

        /// <summary>
        /// Method for viewing the sound data of a product.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        public override void ViewProductSoundData(Version pluginVersion)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.ViewProductSoundData(pluginVersion);
        }

        /// <summary>
        /// Command user can design products for rooms.
        /// </summary>
        /// <param name="pluginVersion">version of the plugin.</param>
        /// <param name="viewConfig">The config for the view.</param>
        public override void CommandDesign(Version pluginVersion, InsertProductsViewConfig viewConfig)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandDesign(pluginVersion, viewConfig);
        }

        /// <summary>
        /// For reading room settings data from xrecord.
        /// XRecord text will be converted to RoomSettings -object.
        /// </summary>
        /// <param name="idList">List of Id:s of space.</param>
        /// <returns>RoomSettings</returns>
        public override Models.Spaces.RoomSettings GetRoomSettings(List<string> idList)
        {
            try
            {
                // One settings object is read per id, in idList order. An empty idList passes an
                // empty list to Validate.
                List<Models.Spaces.RoomSettings> roomSettingsList = new List<Models.Spaces.RoomSettings>();
                foreach (string id in idList)
                {
                    // The record name is the customer variable name with "_roomSettings" appended.
                    // The text is then deserialized with the XML serializer, even though the
                    // variable is called jsonText.
                    string jsonText = XDataUtils.GetXrecord(id, this.CustomerData.XRecordApplicationName, this.CustomerData.XRecordVariableName + "_roomSettings");
                    roomSettingsList.Add(XmlSerializeUtils.DeserializeObject<Models.Spaces.RoomSettings>(jsonText, null));
                }

                Models.Spaces.RoomSettings roomSetting = new Models.Spaces.RoomSettings();

                // Validate on a fresh instance combines the per-room settings into the one
                // returned value.
                return roomSetting.Validate(roomSettingsList);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// System selection in CAD.
        /// </summary>
        /// <param name="values">Values for systems. List of Systems, Selected items, title...</param>
        /// <returns>List of BelviLix systems.</returns>
        public override List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values)
        {
            // Assumes values[0] is always a bool; a missing, null or non-bool first element throws
            // here, because this method has no try/catch.
            bool showInsertView = (bool)values[0];
            Dictionary<PluginSystemTypes, string> defaultSystems = values[1] as Dictionary<PluginSystemTypes, string>;
            List<BelviLixProjectSystem> selectedSystems = new List<BelviLixProjectSystem>();

            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            // Ventilation systems are listed first, then heating and cooling piping systems. Both
            // the dialog and the default-ID matching search this combined list.
            List<BelviLixProjectSystem> systems = new List<BelviLixProjectSystem>();
            systems.AddRange(CADSystemsService.GetVentilationSystems());
            systems.AddRange(CADSystemsService.GetPipingHeatingAndCoolingSystems());

            if (showInsertView)
            {
                VentilationSystemsSelectionViewModel systemViewModel = new VentilationSystemsSelectionViewModel(defaultSystems, systems);

                VentilationSystemsSelectionView systemView = new VentilationSystemsSelectionView(systemViewModel);
                bool? result = systemView.ShowDialog();

                // Only an explicit false counts as cancel. A null result falls through and is
                // treated like OK.
                if (result == false)
                {
                    return null;
                }

                // Choosing to open without systems leaves selectedSystems empty, so the caller
                // gets an empty list, not null.
                if (!systemView.OpenWithoutSystems)
                {
                    // Each selected system is tagged with the role it was picked for before the
                    // list is built. A null selection for any of the four slots would throw here.
                    // The list order is always supply, extract, heating, cooling.
                    systemViewModel.SelectedCoolingSupplySystem.PluginSystemType = PluginSystemTypes.SupplyAirWaterCoolingSystem;
                    systemViewModel.SelectedHeatingSupplySystem.PluginSystemType = PluginSystemTypes.SupplyAirWaterHeatingSystem;
                    systemViewModel.SelectedVentilationSupplySystem.PluginSystemType = PluginSystemTypes.SupplyAirSystem;
                    systemViewModel.SelectedVentilationExtractSystem.PluginSystemType = PluginSystemTypes.ExhaustAirSystem;
                    selectedSystems = new List<BelviLixProjectSystem>()
                      {
                          systemViewModel.SelectedVentilationSupplySystem,
                          systemViewModel.SelectedVentilationExtractSystem,
                          systemViewModel.SelectedHeatingSupplySystem,
                          systemViewModel.SelectedCoolingSupplySystem,
                      };
                }
            }
            else
            {
                // Without a dialog and without defaults, this returns an empty list rather than
                // null. Callers can tell "cancelled" (null) apart from "nothing chosen" (empty).
                if (defaultSystems == null)
                {
                    return selectedSystems;
                }

                // foreach system we need to find there system  from allowed systems.
                foreach (BelviLixProjectSystem system in systems)
                {
                    // One system is added once for each defaultSystems entry whose value equals
                    // its ID. If two system types share one ID, that system appears twice. Entries
                    // that match no system add nothing. The result follows the order of systems,
                    // not the order of the dictionary.
                    selectedSystems.AddRange(defaultSystems.Where(defaultId => system.ID.Equals(defaultId.Value)).Select(defaultId => system));
                }
            }

            return selectedSystems;
        }

        /// <summary>
        /// User can Insert FanCoills
        /// </summary>
        /// <param name="insertMode">Insert mode.</param>
        /// <param name="userPipeSelection">For how pipe settings are read.</param>
        /// <param name="platformSettings">Definition for platform settings.</param>
        /// <param name="viewConfig">The config for the view.</param>
        public override void CommandInsertFanCoil(InsertMode insertMode, bool userPipeSelection = true, PlatformSettings platformSettings = null, InsertProductsViewConfig viewConfig = null)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandInsertFanCoil(insertMode, userPipeSelection, platformSettings, viewConfig);
        }

        /// <summary>
        /// View fancoils in project.
        /// </summary>
        /// <param name="userPrompt">User prompt.</param>
        public override void CommandViewFanCoil(string userPrompt)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandViewFanCoil(userPrompt);
        }

        /// <summary>
        /// Insert FanDuct.
        /// </summary>
        /// <param name="pluginPlatform">The plugin platform.</param>
        /// <param name="pluginVersion">The plugin version.</param>
        /// <param name="viewConfig">The config for the view.</param>
        /// <param name="bendIsAllowed">For determining if fanduct is duct or pipe.</param>
        public override void CommandInsertDuctFan(string pluginPlatform, System.Version pluginVersion, InsertProductsViewConfig viewConfig, bool bendIsAllowed = true)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            var fanDuctData = new Models.Ventilation.FanDuctData();
            // The fan duct data is read only when this version check passes. Otherwise the base
            // method gets a default FanDuctData.
            if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20220000))
            {
                // A null result means invalid data; Esc gives empty data and the command goes on. On
                // null the command ends before anything is inserted.
                fanDuctData = VentilationApplication.VentilationService.ReadFanDuctData($"{this.CustomerData.ApplicationName}:", bendIsAllowed);

                // if fanduct data is not valid, we should just terminate the command.
                if (fanDuctData == null)
                {
                    return;
                }
            }

            base.InsertDuctFan(pluginPlatform, pluginVersion, viewConfig, fanDuctData, bendIsAllowed);
        }

        /// <summary>
        /// User can Insert RoofHoodPackage
        /// </summary>
        public override void CommandInsertRoofHoodPackage(RoofHoodType hoodType = RoofHoodType.kNone, bool addInfoText = false, List<BelviLixProjectSystem> systems = null)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            // The systems argument is ignored. The current ventilation systems are always read
            // again and passed on.
            base.CommandInsertRoofHoodPackage(hoodType, addInfoText, CADSystemsService.GetVentilationSystems());
        }

        /// <summary>
        /// User can Insert 'Silencer' package
        /// </summary>
        public override void CommandInsertSilencer(Version pluginVersion)
        {
            if (!this.InitializeApp())
            {
                return;
            }

            base.CommandInsertSilencer(pluginVersion);
        }

        /// <summary>
        /// Checks MagiComUtils loading status (check will be done as default). Must be checked before every command.
        /// </summary>
        /// <param name="checkBelviLix">checkBelviLix</param>
        /// <returns>Boolean status, if application is initialized or not.</returns>
        private bool InitializeApp(bool checkBelviLix = true)
        {
            try
            {
                ((VentilationCADService)VentilationApplication.VentilationService).ConnectionModule = this.VentilationConnModule;
                if (checkBelviLix)
                {
                    // Every command passes through here. When the host or project check fails, the
                    // exception below is caught and shown, and the command returns without calling
                    // the base implementation.
                    if (!MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true))
                    {
                        string errorMsg = "Correct BelviLix version and open project is required for this operation. Two latest BelviLix versions supported.";
                        throw new Exception(errorMsg);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // CustomerData may be null at this point, so the caption falls back to null rather
                // than throwing inside the error path.
                MessageBox.Show(e.Message, this.CustomerData?.ApplicationNameAndVersion, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Reached only when an exception was caught. Any exception thrown by the check itself,
            // not just the version message, ends the command.
            return false;
        }

        /// <summary>
        /// Getting new platformsettings when document is activated. So those updated settings are used if user changes project.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Document event args.</param>
        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            // Activation events can carry no document. In that case the settings are left as they
            // were.
            if (args.Document != null)
            {
                this.PlatformSettings = Common.PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            }
        }
    }
}
