/*
 * Registers two BricsCAD commands for inserting TeltaTec ventilation parts (a roof cowl and a
 * silencer) and adds a ribbon panel that exposes them. The constructor sets the connection module,
 * reads the plugin version and then builds the customer data from that version. Initialize runs
 * the base setup and then creates the ribbon, using the manufacturer name taken from the customer
 * data. Each command first asks the shared updater whether to stop, otherwise passes the work to
 * the base insertion routine, and shows any exception's message in a message box.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Bricscad.Windows;
using BelviLix.Plugins.CalteRia.ConnectionModule;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.BricsCAD.TeltaTec.Properties;
using BelviLix.Plugins.CAD.Ribbon;
using BelviLix.Plugins.CAD.Ventilation;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Updater;
using Teigha.Runtime;
using Teigha.ApplicationServices;
using Teigha.DatabaseServices;
using System.IO;

namespace BelviLix.Plugins.AutoCAD.TeltaTec
{
    public class PluginApplication : VentilationCADApplication, IExtensionApplication
    {
        private const string RallalorApp = "Rallalor";

        private const string AppPluginName = "TeltaTec BelviLix Plugin for BricsCAD";

        private const string CmdInsertRoofCowl = "BV_INS_COWL";

        private const string CmdInsertSilencer = "BV_INS_SIL";

        /// <summary>
        /// The updater is given the folder that holds this assembly, and this one instance is
        /// shared by both commands.
        /// </summary>
        private readonly Updater.Updater updater = new Updater.Updater(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mcbrx", AppPluginName, "TeltaTec", false);

        public PluginApplication() : base(AppPluginName)
        {
            VentilationConnModule = new RallalorConnectionModule();

            // This must run before SetCustomerData, because the customer data is created with
            // PluginVersion and would otherwise receive null.
            PluginVersion = GetAssemblyPluginVersion();

            SetCustomerData();
        }

        public Version PluginVersion { get; set; }

        /// <summary>
        /// Called when plugin is initialized
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The ribbon reads CustomerData.ManufacturerName, which the constructor has already
            // filled in.
            CreatePluginRibbon();
        }

        void IExtensionApplication.Terminate()
        {

        }

        ///
        /// Commands Are Handled here
        ///

        [CommandMethod(CmdInsertRoofCowl)]
        public void CommandInsertRoofCowl()
        {
            try
            {
                // When CheckForUpdates returns true, the command ends without inserting anything.
                if (CheckForUpdates(updater)) return;
                CommandInsertRoofHoodPackage(RoofHoodType.TeltaTec, true);
            }
            catch (System.Exception ex)
            {
                // Any failure in the update check or the insertion is shown to the user as its
                // message text instead of being passed up to the host.
                MessageBox.Show(ex.Message);
            }
        }

        [CommandMethod(CmdInsertSilencer)]
        public void CommandInsertSilencer()
        {
            try
            {
                if (CheckForUpdates(updater)) return;
                // Passing PluginVersion selects the overload that takes a Version, rather than
                // calling this parameterless command again.
                CommandInsertSilencer(PluginVersion);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetCustomerData()
        {
            CustomerData = CustomerData.CreateCustomerData("TeltaTec",
                                                           "00000000-0000-0000-0000-000000000000",
                                                           AppPluginName,
                                                           PluginVersion,
                                                           "TeltaTec");
            // XRecords are tagged with the same plugin name that the customer data was created
            // with.
            CustomerData.XRecordApplicationName = AppPluginName;
            CustomerData.Logo = Resources.BR_logo_250x60;
            CustomerData.QPDExcludeApplicationValue = "MC,MRV,CLOUD,CRV";
            CustomerData.PluginRegistryKey = "SOFTWARE\\TeltaTec\\BelviLix Plugin";
            CustomerData.ConfiguratorWebAppUrlRegValue = "SelectionURL";
            CustomerData.WebApplicationUrl = CustomerData.GetConfiguratorUrl("https://configurator.example/cad"); 
        }

        private void CreatePluginRibbon()
        {
            // The command names reuse the same constants as the CommandMethod attributes, so each
            // button's command matches a registered command.
            List<RibbonCommandData> commands = new List<RibbonCommandData>
            {
                new RibbonCommandData(CmdInsertRoofCowl,
                    "Insert Roof Cowl",
                    "Insert a new TeltaTec roof cowl to BelviLix project with Rallalor selection tool.",
                    "Insert a roof cowl and inlet",
                    Resources.BR_cowl_32x32,
                    Resources.BR_cowl_32x32,
                    Resources.BR_logo_250x60,
                    RibbonButtonStyle.LargeWithHorizontalText),
                new RibbonCommandData(CmdInsertSilencer,
                    "Insert Silencer",
                    "Insert a new TeltaTec silencer to BelviLix project with Rallalor selection tool.",
                    "Insert a silencer",
                    Resources.BR_silencer_32x32,
                    Resources.BR_silencer_32x32,
                    Resources.BR_logo_250x60,
                    RibbonButtonStyle.LargeWithHorizontalText)
            };
            // The panel is created under the manufacturer name from CustomerData, with an empty
            // third argument.
            RibbonApplication app = new RibbonApplication(CustomerData.ManufacturerName, commands, "");
            app.CreateRibbonPanel();
        }
    }
}
