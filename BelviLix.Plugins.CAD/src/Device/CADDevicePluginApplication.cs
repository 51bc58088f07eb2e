/*
 * Plugin application entry point for the CAD host that keeps platform settings current, checks
 * required files on load and starts device insertion. Settings are read from MagiCom at
 * construction and again whenever a document is activated. CommandInsertDevice first confirms
 * through InitializeApp that BelviLix and a project are loaded. It then builds a one-device
 * project and fills it from a duct or bend the user picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using BelviLix.Plugins.Application.Device;
using BelviLix.Plugins.Common;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Device;
using static BelviLix.Plugins.Utils;
using Teigha.Runtime;

using BelviLix.Plugins.MagiCOM;
using ApplicationException = System.ApplicationException;

namespace BelviLix.Plugins.CAD.Device
{
    public class CADDevicePluginApplication : DevicePluginApplication, IExtensionApplication
    {
        public CADDevicePluginApplication(string pluginName) : base(pluginName)
        {
            PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
            // Subscribing here refreshes the settings on every document switch for the life of
            // this object.
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(this.DocumentActivated);
        }

        #region Initialization methods

        public override void Initialize()
        {
            try
            {
                base.Initialize();

                // The CUIX check only runs when a file name is configured. A missing file raises
                // an exception that the catch below passes to ShowException, so the failure is
                // reported rather than thrown to the host.
                if (!string.IsNullOrEmpty(CustomerData.ApplicationCuixFilename))
                {
                    string applications_cui_file_path = CustomerData.GetCUIXFilePath();
                    var filestocheck = new List<string>() { applications_cui_file_path };
                    foreach (string strfile in filestocheck)
                    {
                        if (!File.Exists(strfile))
                        {
                            throw new ApplicationException("Could not find the missing file: " + applications_cui_file_path);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowException(ex, PluginName);
            }
        }

        public virtual void Terminate()
        {
            CustomerData.ApplicationTempFilesClear();
        }
        #endregion

        #region Command methods
        public override DeviceProject CommandInsertDevice(ref bool validateSystems, Models.CustomerData customerData)
        {
            if (!InitializeApp()) return null;

            // Each insert command stamps a fresh SessionGuid on the passed customer data.
            customerData.SessionGuid = Guid.NewGuid();

            // validateSystems stays false until selection completes, so an ApplicationException
            // from the selection step reaches the caller with it still false.
            validateSystems = false;

            DeviceProject result = new DeviceProject();
            PluginDevice selectedDevice = new PluginDevice();
            selectedDevice.CustomerData = customerData;
            result.Devices.Add(selectedDevice);

            try
            {
                // The user may press Esc to continue without duct data; the single device in
                // result is filled in place.
                BelviLixMgr.GetDataFromDuctOrBend("Select duct or bend where device will be connected or continue without data by pressing Esc button", result.Devices[0], customerData, false);
            }
            catch (ApplicationException appException)
            {
                throw appException;
            }

            validateSystems = true;

            return result;
        }
        #endregion

        private bool InitializeApp(bool checkBelviLix = true)
        {
            try
            {
                // Passing checkBelviLix as false skips the check and returns true. A failed check
                // shows its message in an error box and returns false instead of throwing.
                if (checkBelviLix && !MagiComUtils.GetMagiComUtilsInstance().IsBelviLixAndProjectLoaded(20220000, true))
                {
                    throw new System.Exception("BelviLix is required for this operation.");
                }

                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CustomerData?.ApplicationNameAndVersion,
                     System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return false;
        }
        private void DocumentActivated(object sender, DocumentCollectionEventArgs args)
        {
            if (args.Document != null)
                PlatformSettings = PlatformSettings.Set(MagiComUtils.GetMagiComUtilsInstance().ReadPlatformSettings());
        }
    }
}
