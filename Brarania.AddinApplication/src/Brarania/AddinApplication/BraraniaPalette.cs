/*
 * Builds and shows one AutoCAD palette set whose tabs are bound to the view models of the instance
 * that creates it. Show checks a registry value first: non-staff users may only open the Import
 * tab, and a Hoods request is redirected there. The palette set is created lazily on the first
 * permitted Show, and a failed creation is reset to null so a later Show retries. When the user
 * activates a tab, the Activated handler clears each view model's OldDeviceHandle. Show sets
 * KeepSettings around its own Activate call so that activation keeps the handles.
 */
using System;
using System.Windows;
using Brarania.Application.ViewModels;
using IxlaRel;
using Brarania.BusinessLayerEntities;

namespace Brarania.AddinApplication
{
    public class BraraniaPalette
    {
        /// <summary>
        /// Static, so every BraraniaPalette instance shares one palette set; the tabs stay bound to
        /// the view models of the instance that first created it.
        /// </summary>
        private static Autodesk.AutoCAD.Windows.PaletteSet paletteSet = null;
        private HoodViewModel hoodVM = new HoodViewModel();

        public HoodViewModel HoodVM
        {
            get { return this.hoodVM; }
            private set { this.hoodVM = value; }
        }

        private DeviceViewModel supplyDeviceVM = new DeviceViewModel(eAirSide.Supply);

        public DeviceViewModel SupplyDeviceVM
        {
            get { return this.supplyDeviceVM; }
            private set { this.supplyDeviceVM = value; }
        }

        private DeviceViewModel extractDeviceVM = new DeviceViewModel(eAirSide.Extract);

        public DeviceViewModel ExtractDeviceVM
        {
            get { return this.extractDeviceVM; }
            private set { this.extractDeviceVM = value; }
        }

        private ElectricProductViewModel electricProductVM = new ElectricProductViewModel();

        public ElectricProductViewModel LightVM
        {
            get { return this.electricProductVM; }
            private set { this.electricProductVM = value; }
        }

        private OtherPartViewModel otherPartVM = new OtherPartViewModel();

        public OtherPartViewModel OtherPartVM
        {
            get { return this.otherPartVM; }
            set { this.otherPartVM = value; }
        }

        /// <summary>
        /// Get the palette
        /// </summary>
        /// <returns></returns>
        public Autodesk.AutoCAD.Windows.PaletteSet Get()
        {
            // Null until a Show call has created the palette set.
            return paletteSet;
        }

        private bool InitializePalette()
        {
            // Because the set is shared, the staff check made at creation fixes which tabs exist
            // for all later calls.
            if (paletteSet != null)
            {
                return true; // Nothing changed
            }

            try
            {
                paletteSet = new Autodesk.AutoCAD.Windows.PaletteSet("Brarania Hoods Designer");

                // Staff get six tabs before Import, added in the same order as Tabs, so each enum
                // value equals its tab index.
                if (IsUserBraraniasStaff())
                {
                    HoodsTab hoods = new HoodsTab(HoodVM);
                    paletteSet.AddVisual("Hoods", hoods);

                    SupplyAirTab supply = new SupplyAirTab(SupplyDeviceVM);
                    paletteSet.AddVisual("Supply air", supply);

                    ExtractAirTab extract = new ExtractAirTab(ExtractDeviceVM);
                    paletteSet.AddVisual("Extract air", extract);

                    ElectricProductsTab electrics = new ElectricProductsTab(LightVM);
                    paletteSet.AddVisual("Electric device", electrics);

                    OtherPartTab otherPart = new OtherPartTab(OtherPartVM);
                    paletteSet.AddVisual("Other Parts", otherPart);

                    ExportTab export = new ExportTab();
                    paletteSet.AddVisual("Export", export);
                }

                // For non-staff users Import is the only tab, at index 0.
                ImportTab import = new ImportTab();
                paletteSet.AddVisual("Import", import);

                // The handler belongs to the creating instance, so only that instance's view
                // models have their handles cleared.
                paletteSet.PaletteActivated += Activated;
                paletteSet.Visible = true;
                paletteSet.Size = new System.Drawing.Size(850, 600);
                paletteSet.DockEnabled = Autodesk.AutoCAD.Windows.DockSides.Right | Autodesk.AutoCAD.Windows.DockSides.Left;
                paletteSet.Dock = Autodesk.AutoCAD.Windows.DockSides.Left;
            }
            catch (Exception ex)
            {
                // The exception is swallowed; discarding the partly built set lets a later Show
                // try to create it again.
                paletteSet = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Show the palette 
        /// if it is not created, try to create
        /// </summary>
        public bool Show(Tabs index)
        {
            if (!IsUserBraraniasStaff() && (index == Tabs.Hoods))
            {
                index = Tabs.Import;
            }

            // Example for a non-staff user: Tabs.Export fails this check, so the message is shown
            // and false is returned, and no palette set is created.
            if (!IsUserBraraniasStaff() && index != Tabs.Import)
            {
                ShowFeatureNotAvailableMessage();
                return false;
            }

            bool succeed = true;
            if (paletteSet == null)
            {
                succeed = InitializePalette();
            }

            if (paletteSet != null && succeed)
            {
                // While this flag is true, Activated returns early, so programmatic activation
                // keeps the view models' OldDeviceHandle values.
                KeepSettings = true;
                paletteSet.Visible = true;
                // The index is clamped to the last palette. Example: a non-staff set has Count 1,
                // Import is 6, and 6 > 1 selects palette 0, the Import tab.
                paletteSet.Activate((int)index > paletteSet.Count ? paletteSet.Count - 1 : (int)index);
                paletteSet.KeepFocus = false;
                KeepSettings = false;
                return true;
            }
            return false;
        }

        public static void ShowFeatureNotAvailableMessage()
        {
            System.Windows.MessageBox.Show("This feature is available only for Brarania's personnel. If you need to change hood please contact to Brarania.", "Brarania BelviLix plugin");
        }

        public void Activated(object sender, Autodesk.AutoCAD.Windows.PaletteActivatedEventArgs events)
        {
            if (KeepSettings)
            {
                return;
            }

            // The handles are reset only on user-driven activation, which makes the view models
            // forget the previously selected devices.
            HoodVM.OldDeviceHandle = null;
            SupplyDeviceVM.OldDeviceHandle = null;
            ExtractDeviceVM.OldDeviceHandle = null;
            OtherPartVM.OldDeviceHandle = null;
            LightVM.OldDeviceHandle = null;
        }

        private bool KeepSettings = false;

        /// <summary>
        /// The result is re-read from the registry on every call rather than cached.
        /// </summary>
        public bool IsUserBraraniasStaff()
        {
            string result;

            try
            {
                // GetValue returns null when the key is missing, and a non-string value makes the
                // cast throw, which the catch turns into false.
                result = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Brarania\\Brarania BelviLix plugin", "UserType", string.Empty);
            }
            catch
            {
                return false;
            }

            // Staff access requires an exact, case-sensitive match with a fixed string.
            return result != null && result.Equals("783158345");
        }

        // Tabs in correct order
        public enum Tabs
        {
            /// <summary>
            /// Show casts these values to palette indices, so the order must match the AddVisual
            /// calls in InitializePalette.
            /// </summary>
            Hoods,
            SupplyAir,
            ExtractAir,
            ElectricProducts,
            OtherParts,
            Export,
            Import
        }
    }
}
