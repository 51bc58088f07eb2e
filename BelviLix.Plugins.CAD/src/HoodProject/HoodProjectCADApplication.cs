/*
 * Adapts the hood project application to the CAD host. The constructor installs the CAD-specific
 * hood project service, reads the platform settings through MagiCom and subscribes to document
 * activation. Each later activation of a document reads the settings again. The import and insert
 * commands first pass through InitializeApp, and they reach the base implementation only when that
 * check succeeds.
 */
using Bricscad.ApplicationServices;
using BelviLix.Plugins.Application.HoodProject;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using System;
using System.Windows;

namespace BelviLix.Plugins.CAD.HoodProject
{
    public class HoodProjectCADApplication : HoodProjectApplication
    {
        public HoodProjectCADApplication(string pluginName) : base(pluginName) 
        {
            HoodProjectService = new HoodProjectCADService();
            // Settings are read once here and again in DocumentActivated, so they follow whichever
            // drawing is active.
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        public override void CommandImport(Version pluginVersion)
        {
            if (!InitializeApp())
            {
                return;
            }

            base.CommandImport(pluginVersion);
        }

        public override void CommandInsert(Version pluginVersion, InsertMode insertMode, InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            if (!InitializeApp())
            {
                return;
            }

            base.CommandInsert(pluginVersion, insertMode, viewConfig, operation);
        }

        /// <summary>
        /// Returns true when checkBelviLix is false or the MagiCom check passes. Otherwise the
        /// requirement message is thrown and caught within this same method, so that a failed check
        /// and any exception from the check end in the same stop message box and a false result.
        /// </summary>
        private bool InitializeApp(bool checkBelviLix = true)
        {
            try
            {
                if (!checkBelviLix || MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true))
                {
                    return true;
                }

                string message = "Correct BelviLix version and open project is required for this operation. Two latest BelviLix versions supported.";
                throw new Exception(message);
            }
            catch(Exception ex)
            {
                // The caption uses a null-conditional read, so the box still shows without a title
                // if CustomerData is null.
                System.Windows.MessageBox.Show(ex.Message, CustomerData?.ApplicationNameAndVersion, MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            return false;
        }

        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            // Activation events without a document are ignored and leave the current settings
            // unchanged.
            if (args.Document != null)
            {
                PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            }
        }
    }
}
