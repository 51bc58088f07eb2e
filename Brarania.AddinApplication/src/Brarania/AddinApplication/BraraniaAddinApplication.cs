/*
 * Registers an AutoCAD extension application that exposes Brarania commands and adds a ribbon
 * split button that launches them. On load it hooks document creation and activation, and both
 * events notify the one static palette. It builds the ribbon right away if the ribbon exists, and
 * otherwise when ribbon items initialize later. Each command runs the updater check and stops on a
 * positive result, and the staff-only commands test the palette's staff check before that. Most
 * commands just open a palette tab, while the edit command reads a selected drawing object and
 * copies its stored values into the matching view model before showing that tab.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Brarania.Application.ViewModels;
using Brarania.BusinessLayerEntities;
using Brarania.BusinessLayerLogic;
using Welvidor.PluginService;
using Welvidor.GlobalEntities;
using Welvidor.IRTParams;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using System.Threading.Tasks;
using System.IO;
using AutoCADApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.Windows;

namespace Brarania.AddinApplication
{
    /// <summary>
    /// AutoCAD calls Initialize when the assembly loads and Terminate on shutdown through
    /// IExtensionApplication; the command methods below read the static palette field, so all
    /// instances share one palette.
    /// </summary>
    public class BraraniaAddinApplication : IExtensionApplication
    {
        private const string PluginName = "Brarania BelviLix plugin";
        /// <summary>
        /// Static, so it is shared by all instances. It becomes true only after UpdateRibbon adds
        /// every button without an exception, and until then each ribbon ItemInitialized event
        /// triggers another rebuild attempt.
        /// </summary>
        static private bool ribbonLoaded = false;
        /// <summary>
        /// Re-entrancy guard: UpdateRibbon adds ribbon items, and those items can raise
        /// ItemInitialized again while the handler is still running.
        /// </summary>
        private bool HandlingItemInitializedEvent = false;
        /// <summary>
        /// The updater executable path is built from the folder of the running assembly, so
        /// PluginUpdater.exe must sit beside the plugin DLL.
        /// </summary>
        private global::BelviLix.Plugins.Updater.Updater updater = new global::BelviLix.Plugins.Updater.Updater(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\PluginUpdater.exe","mcaca", "Brarania BelviLix plugin", "Brarania BelviLix plugin",false);

        #region InitMethods

        /// <summary>
        /// Subscribes to the document events first, then builds the ribbon if it already exists,
        /// and finally listens for later ribbon item initialization in case the ribbon is not yet
        /// created at load time.
        /// </summary>
        public void Initialize()
        {
            var manager = AutoCADApplication.DocumentManager;
            manager.DocumentActivated += DocumentActivated;
            manager.DocumentCreated += DocumentCreated;
            // At early load ComponentManager.Ribbon can be null, so this step is skipped and the
            // ItemInitialized handler builds the ribbon later.
            if (ComponentManager.Ribbon != null)
                UpdateRibbon();
            ComponentManager.ItemInitialized += ComponentManagerItemInitialized;
        }

        /// <summary>
        /// Removes exactly the three handlers that Initialize added, so no callback reaches this
        /// instance after shutdown.
        /// </summary>
        public void Terminate()
        {
            var manager = AutoCADApplication.DocumentManager;
            manager.DocumentActivated -= DocumentActivated;
            manager.DocumentCreated -= DocumentCreated;
            ComponentManager.ItemInitialized -= ComponentManagerItemInitialized;
        }
        #endregion

        #region Commands
        [CommandMethod("Brarania")]
        public void CommandGeneral()
        {
            // Any positive value from the updater check ends the command before the palette opens;
            // zero or a negative value lets it continue.
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.Hoods);
        }

        [CommandMethod("Brarania_Insert_Supply_Device")]
        public void CommandInsertSupplyDevice()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.SupplyAir);
        }

        [CommandMethod("Brarania_Insert_Extract_Device")]
        public void CommandInsertExtractDevice()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.ExtractAir);
        }

        [CommandMethod("Brarania_Insert_Electrical_Device")]
        public void CommandInsertElectricalDevice()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.ElectricProducts);
        }

        [CommandMethod("Brarania_Insert_Other_Parts")]
        public void CommandInsertOtherParts()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.OtherParts);
        }

        [CommandMethod("Brarania_Export")]
        public void CommandExport()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.Export);
        }

        [CommandMethod("Brarania_Import")]
        public void CommandImport()
        {
            if (updater.Check() > 0)
                return;
            braraniaPalette.Show(BraraniaPalette.Tabs.Import);
        }

        [CommandMethod("Brarania_Edit")]
        public void CommandEdit()
        {
            // The staff check runs before the updater check, so non-staff users see only the
            // unavailable message and the updater is never consulted.
            if (!braraniaPalette.IsUserBraraniasStaff())
            {
                BraraniaPalette.ShowFeatureNotAvailableMessage();
                return;
            }
            if (updater.Check() > 0)
                return;

            // SelectObjectFromCAD fills editVM.ProductPackage from the user's pick in the drawing;
            // the Contains checks below inspect that package.
            var editVM = new EditViewModel();
            editVM.SelectObjectFromCAD();
            
            // The branches are tested in a fixed order (hood, supply, extract, light, distribution
            // box, other part), and only the first match runs. If nothing matches, no palette tab
            // opens.
            if (editVM.ContainsHood())
            {
                // CurrentHood is cleared before it is assigned, so the view model always receives
                // two assignments, even when the picked hood is the instance it already holds.
                braraniaPalette.HoodVM.CurrentHood = null;
                braraniaPalette.HoodVM.CurrentHood = editVM.ProductPackage.GetAllHoods().First();
                braraniaPalette.HoodVM.hoodBuildInfo = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo;
                // OldDeviceHandle keeps the drawing handle of the object being edited; every
                // branch below stores it in its own view model.
                braraniaPalette.HoodVM.OldDeviceHandle = braraniaPalette.HoodVM.CurrentHood.Handle;
                braraniaPalette.HoodVM.MaterialID = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.MaterialID;
                braraniaPalette.HoodVM.MaterialForSidesID = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.MaterialForSidesID;
                braraniaPalette.HoodVM.MaterialForRoofID = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.MaterialForRoofID;
                // Dimensions are read in millimetres, so the view model properties hold plain
                // millimetre numbers.
                braraniaPalette.HoodVM.HoodWidth = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.Width.GetValue(LengthUnits.Millimeters);
                braraniaPalette.HoodVM.HoodLength = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.Length.GetValue(LengthUnits.Millimeters);
                braraniaPalette.HoodVM.HoodHeight = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.Height.GetValue(LengthUnits.Millimeters);
                braraniaPalette.HoodVM.JacketHeight = braraniaPalette.HoodVM.CurrentHood.hoodBuildInfo.JacketHeight.GetValue(LengthUnits.Millimeters);
                braraniaPalette.Show(BraraniaPalette.Tabs.Hoods);

            }

            else if (editVM.ContainsSupplyDevice())
            {
                // First relies on ContainsSupplyDevice having confirmed at least one supply
                // device; an empty list would throw InvalidOperationException.
                var deviceInfo = editVM.ProductPackage.GetAllDevicesOfAirside(eAirSide.Supply).First();
                braraniaPalette.SupplyDeviceVM.IsLockedDp = deviceInfo.IsLockedDp;
                braraniaPalette.SupplyDeviceVM.OldDeviceHandle = deviceInfo.Handle;
                braraniaPalette.SupplyDeviceVM.RequiredAirflow = deviceInfo.UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond);
                // The family is matched by product-code prefix and the size by suffix. For
                // example, a code "AB-100" matches a family whose code is "AB" and a size whose
                // code is "100". If nothing matches, FirstOrDefault leaves the selection null.
                braraniaPalette.SupplyDeviceVM.CurrentDeviceFamily = braraniaPalette.SupplyDeviceVM.DeviceFamilies.FirstOrDefault(f => deviceInfo.ProductCode.StartsWith(f.ProductCode));
                braraniaPalette.SupplyDeviceVM.CurrentDeviceSize = braraniaPalette.SupplyDeviceVM.DeviceSizes.FirstOrDefault(s => deviceInfo.ProductCode.EndsWith(s.ProductCode));
                braraniaPalette.Show(BraraniaPalette.Tabs.SupplyAir);
            }

            else if (editVM.ContainsExtractDevice())
            {
                var deviceInfo = editVM.ProductPackage.GetAllDevicesOfAirside(eAirSide.Extract).First();
                braraniaPalette.ExtractDeviceVM.OldDeviceHandle = deviceInfo.Handle;
                braraniaPalette.ExtractDeviceVM.RequiredAirflow = deviceInfo.UserGivenReqAirFlow.GetValue(AirFlowUnits.LitersPerSecond);
                // Extract families are resolved by the view model's own FindDeviceFamily rather
                // than by a prefix test. Unlike supply, the number of connections is restored, and
                // IsLockedDp is not.
                braraniaPalette.ExtractDeviceVM.CurrentDeviceFamily = braraniaPalette.ExtractDeviceVM.FindDeviceFamily(deviceInfo.ProductCode);
                braraniaPalette.ExtractDeviceVM.CurrentDeviceSize = braraniaPalette.ExtractDeviceVM.DeviceSizes.FirstOrDefault(e => deviceInfo.ProductCode.EndsWith(e.ProductCode));
                braraniaPalette.ExtractDeviceVM.NumOfConnections = deviceInfo.NumberOfConnections;
                braraniaPalette.Show(BraraniaPalette.Tabs.ExtractAir);
            }

            else if (editVM.ContainsLight())
            {
                var light = editVM.ProductPackage.GetAllLights().First();
                braraniaPalette.LightVM.OldDeviceHandle = light.Handle;
                braraniaPalette.LightVM.SelectedMountingType = light.MountingType;
                // LightVM serves both lights and distribution boxes. The product type is set
                // before CurrentElectricProduct, and the product is searched in the Lights list by
                // exact product code.
                braraniaPalette.LightVM.SelectedProductType = eElectricProductType.LIGHT;
                braraniaPalette.LightVM.CurrentElectricProduct = braraniaPalette.LightVM.Lights.FirstOrDefault(l => l.ProductCode.Equals(light.ProductCode));
                braraniaPalette.Show(BraraniaPalette.Tabs.ElectricProducts);
            }

            else if (editVM.ContainsDistributionBox())
            {
                var light = editVM.ProductPackage.GetAllDistributionBoxes().First();
                // Same view model as the light branch, but the type is DISTRIBUTION_BOX, the
                // lookup uses the DistributionBoxes list, and no mounting type is restored.
                braraniaPalette.LightVM.SelectedProductType = eElectricProductType.DISTRIBUTION_BOX;
                braraniaPalette.LightVM.CurrentElectricProduct = braraniaPalette.LightVM.DistributionBoxes.FirstOrDefault(l => l.ProductCode.Equals(light.ProductCode));
                braraniaPalette.LightVM.OldDeviceHandle = light.Handle;
                braraniaPalette.Show(BraraniaPalette.Tabs.ElectricProducts);
            }

            else if (editVM.ContainsOtherPart())
            {
                // Other parts keep no product code; the geometry type and its three dimensions are
                // copied as stored on the part.
                var part = editVM.ProductPackage.GetAllOtherParts().First();
                braraniaPalette.OtherPartVM.Geometry = part.GeometryType;
                braraniaPalette.OtherPartVM.Dim1 = part.dim1;
                braraniaPalette.OtherPartVM.Dim2 = part.dim2;
                braraniaPalette.OtherPartVM.Dim3 = part.dim3;
                braraniaPalette.OtherPartVM.OldDeviceHandle = part.Handle;
                braraniaPalette.Show(BraraniaPalette.Tabs.OtherParts);
            }
        }

        [CommandMethod("Brarania_AddHole")]
        public void CommandAddHole()
        {
            if (!braraniaPalette.IsUserBraraniasStaff())
            {
                BraraniaPalette.ShowFeatureNotAvailableMessage();
                return;
            }
            if (updater.Check() > 0)
                return;
           
            // A new service is created on each call with fixed application names; nothing is kept
            // between hole commands.
            QpdService service = new QpdService(new ErrorHandler(), "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");

            // FromCurrentSynchronizationContext captures the calling thread's context so that work
            // the service schedules on it runs there. It throws InvalidOperationException if the
            // thread has no synchronization context.
            service.CreateHole(new BraraniaSelializer<Hood>(), TaskScheduler.FromCurrentSynchronizationContext());
           
        }

        [CommandMethod("Brarania_RemoveHoles")]
        public void CommandRemoveHoles()
        {
            if (!braraniaPalette.IsUserBraraniasStaff())
            {
                BraraniaPalette.ShowFeatureNotAvailableMessage();
                return;
            }
            if (updater.Check() > 0)
                return;

            QpdService service = new QpdService(new ErrorHandler(), "Brarania", "BelviLix plugin for Brarania", "BelviLix plugin for BraraniaTemps");

            // Uses the same serializer type and scheduler as the add-hole command, so both
            // operations handle hood data the same way.
            service.RemoveHoles(new BraraniaSelializer<Hood>(), TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion
        
        #region Application Events
        /// <summary>
        /// After the first successful build, only items whose Name or Text contains "plugin" or
        /// "Magi" cause a rebuild. Before that, every initialized item does. For example, with
        /// ribbonLoaded true, an item named "Home" returns at once.
        /// </summary>
        private void ComponentManagerItemInitialized(object sender, RibbonItemEventArgs e)
        {
            if (!((!string.IsNullOrEmpty(e.Item.Name) && (e.Item.Name.Contains("plugin") || e.Item.Name.Contains("Magi"))) ||
                (!string.IsNullOrEmpty(e.Item.Text) && (e.Item.Text.Contains("plugin") || e.Item.Text.Contains("Magi")))) && ribbonLoaded)
                return;

            // Checked after the filter, so a nested event raised while UpdateRibbon is running is
            // ignored rather than starting a second rebuild.
            if (HandlingItemInitializedEvent)
                return;

            HandlingItemInitializedEvent = true;

            //update image in ribbon
            if (ComponentManager.Ribbon != null)
                UpdateRibbon();

            // Reset is not wrapped in finally; UpdateRibbon catches its own exceptions, so the
            // flag returns to false after each run.
            HandlingItemInitializedEvent = false;
        }

        /// <summary>
        /// Creating and activating a document both refresh the palette through the same Activated
        /// call, passing the result of Get as sender and null event arguments.
        /// </summary>
        void DocumentCreated(object sender, DocumentCollectionEventArgs events)
        {
            if (events.Document == null)
                return;

            braraniaPalette.Activated(braraniaPalette.Get(),null);

        }
        void DocumentActivated(object sender, DocumentCollectionEventArgs events)
        {
            if (events.Document == null)
                return;
            braraniaPalette.Activated(braraniaPalette.Get(),null);

        }
        #endregion

        #region Ribbon update methods
        /// <summary>
        /// Safe to call repeatedly: the tab, panel and split button are reused when found, and a
        /// button is not added again when its name already exists.
        /// </summary>
        private void UpdateRibbon()
        {
            if (ComponentManager.Ribbon == null)
                return;
            try
            {
                // Every call creates new ImageSource objects from these bitmaps, so each button
                // gets its own images.
                System.Drawing.Bitmap splitButtonImage = Properties.Resources.Brarania_Logo_DarkBlue;
                System.Drawing.Bitmap listItemImage = Properties.Resources.brarania_logo_desktop_wb;
                var rPanel = GetPluginRibbonPanel("Brarania");
                var rSplitButton = GetPluginRibbonSplitButton(rPanel, "Brarania");
                // Staff users get the nine authoring buttons, including export. Everyone gets the
                // import button added after this block.
                if (braraniaPalette.IsUserBraraniasStaff())
                {
                    AddPluginButton(rSplitButton.Items, "Brarania", "Insert hood", ToImageSource(listItemImage), ToImageSource(listItemImage), "Insert Brarania hood", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Insert_Supply_Device", "Insert supply device", ToImageSource(listItemImage), ToImageSource(listItemImage), "Insert Brarania supply device", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Insert_Extract_Device", "Insert extract device", ToImageSource(listItemImage), ToImageSource(listItemImage), "Insert Brarania extract device", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Insert_Electrical_Device", "Insert electrical device", ToImageSource(listItemImage), ToImageSource(listItemImage), "Insert Brarania electric device", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Insert_Other_Parts", "Insert other parts", ToImageSource(listItemImage), ToImageSource(listItemImage), "Insert Brarania other parts", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Edit", "Edit product", ToImageSource(listItemImage), ToImageSource(listItemImage), "Edit Brarania object", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_AddHole", "Add hole to hood", ToImageSource(listItemImage), ToImageSource(listItemImage), "Add hole to Brarania's hood", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_RemoveHoles", "Remove all holes from hood", ToImageSource(listItemImage), ToImageSource(listItemImage), "Remove all holes from Brarania's hood", string.Empty, ToImageSource(splitButtonImage));
                    AddPluginButton(rSplitButton.Items, "Brarania_Export", "Export to a file", ToImageSource(listItemImage), ToImageSource(listItemImage), "Export Brarania's devices to a file", string.Empty, ToImageSource(splitButtonImage));
                }

                AddPluginButton(rSplitButton.Items, "Brarania_Import", "Import from file", ToImageSource(listItemImage), ToImageSource(listItemImage), "Import Brarania's devices from file", string.Empty, ToImageSource(splitButtonImage));
                // Set only when every step above succeeds. Any exception is swallowed by the empty
                // catch, which leaves the flag false so that a later ItemInitialized event
                // retries.
                ribbonLoaded = true;

            }
            catch { }
        }

        /// <summary>
        /// Finds or creates the shared "BelviLix Plugins" tab, then a panel titled PanelTitle in it.
        /// The tab is matched by Title only.
        /// </summary>
        private RibbonPanel GetPluginRibbonPanel(string PanelTitle)
        {
            string myTabId = PanelTitle;
            RibbonControl ribbon = ComponentManager.Ribbon;
            // This new tab is used only when no tab with the same title exists; otherwise it is
            // discarded in favour of the existing one.
            RibbonTab myTab = new RibbonTab { Name = "BelviLix Plugins", Title = "BelviLix Plugins", Id = "BelviLix Plugins" };


            bool found = false;
            // The previously active tab is saved here and restored at the end, so building the
            // panel does not move the user to another tab.
            RibbonTab activeTab = ribbon.ActiveTab;

            // create tab
            foreach (RibbonTab tab in ribbon.Tabs)
            {
                if (tab.Title == "BelviLix Plugins")
                {
                    myTab = tab;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                ribbon.Tabs.Add(myTab);
                found = true;
            }
            myTab.IsActive = true;

            //create panel
            var rPanelSource = new RibbonPanelSource() { Title = myTabId };
            var rIntelligentPanel = new RibbonPanel { Source = rPanelSource };

            found = false;
            foreach (var p in myTab.Panels)
            {
                // Panels are matched by their source title, so a second call with the same title
                // returns the existing panel rather than adding another.
                if (p.Source.Title == myTabId)
                {
                    rIntelligentPanel = p;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                //panel not found so we create it
                myTab.Panels.Add(rIntelligentPanel);
                found = true;
            }
            rIntelligentPanel.IsVisible = true;
            ribbon.ActiveTab = activeTab;
            return rIntelligentPanel;
        }

        /// <summary>
        /// Builds a large split button but returns an existing split button with the same Text if
        /// the panel already has one, so the new instance is added only on the first call.
        /// </summary>
        private RibbonSplitButton GetPluginRibbonSplitButton(RibbonPanel parent, string SplitButtonText)
        {
            var rButton = new RibbonSplitButton();
            rButton.Text = SplitButtonText;
            rButton.ShowText = true;
            rButton.ShowImage = true;
            rButton.IsSplit = true;
            rButton.Size = RibbonItemSize.Large;
            foreach (RibbonItem item in parent.Source.Items)
            {
                if (item.Text.Equals(rButton.Text) && item is RibbonSplitButton)
                    return item as RibbonSplitButton;
            }
            parent.Source.Items.Add(rButton);
            return rButton;
        }

        /// <summary>
        /// commandName becomes the CommandParameter that the AutoCAD command handler runs when the
        /// button is clicked, while buttonName supplies the display text, Name, key tip and tooltip
        /// title.
        /// </summary>
        private void AddPluginButton(RibbonItemCollection items, string commandName, string buttonName, ImageSource largeImage = null, ImageSource image = null, string toolTip = null, string longDescription = null, ImageSource toolTipImage = null)
        {
            bool hasItem = items.Any(r => r.Name == commandName);
            if (hasItem)
                return;

            var btn = new RibbonButton();

            btn.Text = buttonName;
            btn.Name = buttonName;
            btn.CommandParameter = commandName;
            btn.Description = longDescription;
            btn.ShowText = true;
            btn.ShowImage = true;
            btn.LargeImage = largeImage;
            btn.Image = image;
            btn.KeyTip = buttonName;
            btn.Size = RibbonItemSize.Large;
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            btn.CommandHandler = new global::BelviLix.Plugins.AutoCAD.AutoCADCommandHandler();

            var tooltip = new RibbonToolTip();
            tooltip.Title = buttonName;
            tooltip.Content = toolTip;
            tooltip.ExpandedContent = longDescription;
            tooltip.ExpandedImage = toolTipImage;
            tooltip.IsHelpEnabled = false;
            btn.ToolTip = tooltip;
            btn.IsToolTipEnabled = true;
            // Because Name holds the display text, this loop compares display texts; a second call
            // with the same buttonName adds nothing.
            bool found = false;
            foreach (RibbonItem item in items)
            {
                if (item.Name.Equals(btn.Name))
                    found = true;
            }
            //if not found add
            if (!found)
            {
                items.Add(btn);
            }
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF ImageSource. GetHbitmap creates a GDI handle that the
        /// caller owns, and CreateBitmapSourceFromHBitmap copies the pixels, so the handle can be
        /// freed immediately afterwards.
        /// </summary>
        private ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            ImageSource retval;

            retval = Imaging.CreateBitmapSourceFromHBitmap(
                         hBitmap, IntPtr.Zero, Int32Rect.Empty,
                         BitmapSizeOptions.FromEmptyOptions());

            // If DeleteObject fails, the Win32Exception is built from the last Win32 error, which
            // the DllImport records through SetLastError.
            if (!DeleteObject(hBitmap))
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return retval;
        }
        #endregion

        /// <summary>
        /// Created once when the type initializes and shared by every command and event handler, so
        /// palette and view model state persists across commands.
        /// </summary>
        static BraraniaPalette braraniaPalette = new BraraniaPalette();
        /// <summary>
        /// The gdi32 import releases the GDI bitmap handle that ToImageSource obtains.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
