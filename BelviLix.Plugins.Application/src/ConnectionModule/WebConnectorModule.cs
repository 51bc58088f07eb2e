/*
 * Starts a web-based dimensioning application, either through an external PluginUI.exe process or
 * through an in-process WPF dialog, and maps its XML answer back into a project. Starting values
 * are taken from the input project's AHUs or devices, put on a view model and sent as the query
 * string of the web address. After the session ends, the returned XML is deserialized with
 * knownTypes. Customer data and connection systems from the input project are merged in, the
 * virtual ConfirmProjectFileSaving hook may rename the project, and a download assistant fetches
 * further files. The AHU call also records its mode for GetConnectionMode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Windows;
using BelviLix.Plugins.Application.Download;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    public class WebConnectorModule
    {
        public WebConnectorModule(
            string dimensioningProgramName,
            List<System.Type> knownTypes)
        {
            this.dimensioningProgramName = dimensioningProgramName;
            this.knownTypes = knownTypes;
        }

        /// <summary>
        /// Set from the dialog after it closes; the PluginUI.exe path never touches it, so it keeps
        /// its earlier value there.
        /// </summary>
        public bool ResetPassword { get; set; }

        /// <summary>
        /// Handed to the deserializers so they can resolve the concrete types found in the returned
        /// XML.
        /// </summary>
        protected List<System.Type> knownTypes;
        /// <summary>
        /// Stays Insert until the AHU overload of OpenDimensioningSoftware stores the mode it was
        /// given.
        /// </summary>
        protected ConnectionMode connectionMode = ConnectionMode.Insert;
        private string dimensioningProgramName;

        public virtual AhuProject OpenDimensioningSoftware(
            AhuProject projectIn,
            CustomerData customerData,
            ConnectionMode mode,
            out bool? retVal,
            string specialName = "",
            string specialValue = "",
            bool callerIsRevitPlugin = false,
            string downloadExtension = ".xml")
        {
            // Starts false, so a PluginUI process that cannot be started leaves the call returning
            // null.
            retVal = false;

            // Authentication view model activation for the web page.
            var viewModel = new WebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin);

            viewModel.SessionID = customerData.SessionGuid.ToString();
            viewModel.DownloadUri =
                customerData.XMLDownloadUrl + customerData.SessionGuid.ToString() +
                downloadExtension;

            // AirFlow parameters into dimensioning software:
            var airFlowSupply_ls = string.Empty;
            var airFlowExtract_ls = string.Empty;
            var pressureDropSupply_Pa = string.Empty;
            var pressureDropExtract_Pa = string.Empty;
            var pressureDropOutdoor_Pa = string.Empty;
            var pressureDropExhaust_Pa = string.Empty;

            // For each property, the first AHU that yields something other than "" or "0" wins;
            // later AHUs are only asked while the value is still "" or "0". Example: the first AHU
            // gives "0" and the second gives "250", so 250 is sent.
            if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
                foreach (var ahu in projectIn.Ahus)
                {
                    if (airFlowSupply_ls == "0" || airFlowSupply_ls == string.Empty)
                        airFlowSupply_ls =
                            ahu.Properties.GetPropertyValue("AirFlowSupply_ls",
                                airFlowSupply_ls);
                    if (airFlowExtract_ls == "0" || airFlowExtract_ls == string.Empty)
                        airFlowExtract_ls =
                            ahu.Properties.GetPropertyValue("AirFlowExtract_ls",
                                airFlowExtract_ls);

                    if (pressureDropSupply_Pa == "0" || pressureDropSupply_Pa == string.Empty)
                        pressureDropSupply_Pa =
                            ahu.Properties.GetPropertyValue("PressureDropSupply_Pa",
                                pressureDropSupply_Pa);
                    if (pressureDropExtract_Pa == "0" || pressureDropExtract_Pa == string.Empty)
                        pressureDropExtract_Pa =
                            ahu.Properties.GetPropertyValue("PressureDropExtract_Pa",
                                pressureDropExtract_Pa);

                    if (pressureDropOutdoor_Pa == "0" || pressureDropOutdoor_Pa == string.Empty)
                        pressureDropOutdoor_Pa =
                            ahu.Properties.GetPropertyValue("PressureDropOutdoor_Pa",
                                pressureDropOutdoor_Pa);
                    if (pressureDropExhaust_Pa == "0" || pressureDropExhaust_Pa == string.Empty)
                        pressureDropExhaust_Pa =
                            ahu.Properties.GetPropertyValue("PressureDropExhaust_Pa",
                                pressureDropExhaust_Pa);
                }

            viewModel.AirFlowSupply_ls = airFlowSupply_ls;
            viewModel.AirFlowExtract_ls = airFlowExtract_ls;
            viewModel.PressureDropSupply_Pa = pressureDropSupply_Pa;
            viewModel.PressureDropExtract_Pa = pressureDropExtract_Pa;
            viewModel.PressureDropOutdoor_Pa = pressureDropOutdoor_Pa;
            viewModel.PressureDropExhaust_Pa = pressureDropExhaust_Pa;

            viewModel.SpecialName = specialName;
            viewModel.SpecialValue = specialValue;

            // Insert posts "new". Update posts "open" with the ids of the first AHU, so Update
            // needs projectIn with at least one AHU. Any other mode leaves PostAction unset.
            if (mode == ConnectionMode.Insert)
            {
                viewModel.PostAction = "new";
            }
            else if (mode == ConnectionMode.Update)
            {
                viewModel.ProjectID = projectIn.Ahus[0].ParentID;
                viewModel.AhuID = projectIn.Ahus[0].ID;
                viewModel.PostAction = "open";
            }

            // Kept for GetConnectionMode, which callers can read after this method returns.
            connectionMode = mode;

            // The encoded post bytes are turned back into text and used as the query string, for
            // example "a=1&b=2" gives WebApplicationUrl?a=1&b=2; empty post data leaves the bare
            // URL.
            var postData = Encoding.UTF8.GetString(viewModel.GetPostData(false));

            if (string.IsNullOrEmpty(postData))
            {
                viewModel.Address = customerData.WebApplicationUrl;
            }
            else
            {
                viewModel.Address = customerData.WebApplicationUrl + "?" + postData;
            }

            viewModel.LogOutAddress = customerData.LogOutAddress;

            // GetPluginUiPath returns an empty string when the executable is not found, and
            // File.Exists on that is false, so the in-process dialog is used instead.
            var pluginUiPath = GetPluginUiPath();

            var hasFoundXmlFileFormat = false;
            if (File.Exists(pluginUiPath))
            {
                // The target is the temp folder plus the file name of the download URI, for
                // example the session GUID followed by downloadExtension. Deleting it first keeps
                // a file with the same name from an earlier run from being picked up.
                var compressedFileName = customerData.GetApplicationTempFilePath();
                compressedFileName = compressedFileName + "\\" + Path.GetFileName(viewModel.DownloadUri);

                if (File.Exists(compressedFileName))
                    File.Delete(compressedFileName);

                // ServerInvokes true sends an empty third argument; false sends "Continue".
                var serverInvoke =
                    customerData.ServerInvokes ? string.Empty : "Continue";

                var procStartInfo = new ProcessStartInfo();
                procStartInfo.CreateNoWindow = false;
                procStartInfo.UseShellExecute = false;
                procStartInfo.FileName = pluginUiPath;
                procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Six positional arguments follow the word run, each wrapped in double quotes:
                // address, application name and version, server-invoke flag, download URI, local
                // target file and manufacturer name. PluginUI.exe reads them by position, so their
                // order matters.
                procStartInfo.Arguments =
                    @"run " + @"""" + viewModel.Address + @"""" + @" " + @"""" +
                    customerData.ApplicationNameAndVersion + @"""" + @" " + @"""" + serverInvoke +
                    @"""" + @" " +
                    @"""" + viewModel.DownloadUri + @"""" + @" " + @"""" + compressedFileName +
                    @"""" + @" " +
                    @"""" + customerData.ManufacturerName + @"""";

                try
                {
                    // Polls every 500 ms until the process exits. Exit code 1 sets retVal true and
                    // any other code sets it false; a failure to start is swallowed and leaves it
                    // false.
                    using (var pluginUiRun = Process.Start(procStartInfo))
                    {
                        while (!pluginUiRun.HasExited) Thread.Sleep(500);
                        retVal = pluginUiRun.ExitCode == 1;
                    }
                }
                catch
                {
                }

                try
                {
                    var filenamePath = string.Empty;

                    // Scans the whole temp folder, not only compressedFileName, and takes the
                    // first file whose name ends in .xml, ignoring case.
                    foreach (var fName in Directory.GetFiles(Path.GetDirectoryName(compressedFileName)
                     ))
                    {
                        // True once a non-".xml" extension was requested and the folder holds at
                        // least one file; when true, the extra XML download at the end is skipped.
                        if (downloadExtension != ".xml" &&
                            !hasFoundXmlFileFormat)
                            hasFoundXmlFileFormat = true;

                        if (fName.ToLower().EndsWith(".xml"))
                        {
                            filenamePath = fName;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(filenamePath) && File.Exists(filenamePath))
                    {
                        // The text is stored on the view model, so the in-process and PluginUI
                        // paths both reach the later check through DownloadingResults.
                        viewModel.DownloadingResults = File.ReadAllText(filenamePath);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Web authentication and application launch
                var ahuWebForm = new WebApplicationView(viewModel);

                // A Win32Exception from the dialog ends the call with null; retVal stays false
                // because the assignment never ran.
                try
                {
                    retVal = ahuWebForm.ShowDialog();
                    ResetPassword = ahuWebForm.ResetPassword;
                }
                catch (Win32Exception)
                {
                    return null;
                }

                // If some one can fix host interop issue, following rows are required:
                ahuWebForm.DataContext = null;
                ahuWebForm = null;
            }

            // ShowDialog may return null, and null == false is false, so a null result goes on
            // whenever DownloadingResults holds text.
            if (retVal == false || string.IsNullOrEmpty(viewModel.DownloadingResults))
                return null;

            // Data merging with ahu project:
            // Device properties from old project copied into new items
            var outProject =
                AhuProject.DeserializeAhusAndComponents(viewModel.DownloadingResults,
                    knownTypes);
            // Also sets Vendor from the customer's manufacturer name on every returned AHU, before
            // the DP limits are computed.
            CopySystemSettings(projectIn, outProject, customerData);

            foreach (var ahu in outProject.Ahus)
            {
                ahu.CalculateDpMinMaxLimits();
            }

            // Geted from dimensioning.
            var projectFileName = outProject.ID;
            // The hook gets only the file-name part of the project ID and may rewrite
            // projectFileName through ref. The base hook leaves it as the full ID, and its return
            // value is ignored.
            ConfirmProjectFileSaving(Path.GetFileName(outProject.ID), customerData, ref projectFileName);

            if (outProject != null && projectIn != null && projectIn.Ahus != null &&
                projectIn.Ahus.Count > 0)
            {
                // The name from the hook, the connection systems and the parent ID are applied
                // only when the input project had AHUs; otherwise the deserialized ID stays.
                outProject.ID = projectFileName;
                foreach (var ahu in outProject.Ahus)
                {
                    ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                    ahu.CustomerData = customerData;
                    ahu.ParentID = projectFileName;
                    ahu.Childs.ForEach(child => child.CustomerData = customerData);
                }
            }

            // Runs the extra download only when the PluginUI path did not set the flag, which
            // covers every in-process dialog run.
            if (!hasFoundXmlFileFormat)
            {
                {
                    var xmlFile = new DownLoadingAssistant
                    {
                        DownloadUri = customerData.XMLDownloadUrl,
                        DownloadPath = customerData.GetApplicationTempFilePath(),
                        Project = outProject
                    };
                    xmlFile.RunDownload();
                }
            }

            return outProject;
        }

        /// <summary>
        /// Unlike the AHU overload, retVal starts true and there is no PluginUI.exe path. A Revit
        /// caller gets WebApplicationView; any other caller gets the view that also collects a user
        /// code.
        /// </summary>
        public virtual DeviceProject OpenDimensioningSoftware(
            DeviceProject projectIn,
            CustomerData customerData,
            ConnectionMode mode,
            out bool? retVal,
            string specialName = "",
            string specialValue = "",
            bool callerIsRevitPlugin = false)
        {
            retVal = true;

            // Authentication view model activation for the web page.
            var viewModel = new DeviceWebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin);

            viewModel.SessionID = customerData.SessionGuid.ToString();
            viewModel.DownloadUri = customerData.XMLDownloadUrl + customerData.SessionGuid.ToString() + ".xml";

            // AirFlow parameters into dimensioning software:
            var shapeID = string.Empty;
            var diameter_mm = string.Empty;
            var width_mm = string.Empty;
            var height_mm = string.Empty;
            var airFlow_ls = string.Empty;
            var sound_dB = string.Empty;

            if (projectIn != null && projectIn.Devices != null && projectIn.Devices.Count > 0)
                foreach (var device in projectIn.Devices)
                {
                    // Uses the same first-valid rule as the AHU overload: a value is replaced only
                    // while it is "" or "0".
                    shapeID = GetValueIfNotYetValid(shapeID, "Shape_ID", device);
                    diameter_mm = GetValueIfNotYetValid(diameter_mm, "Diameter_mm", device);
                    width_mm = GetValueIfNotYetValid(width_mm, "Width_mm", device);
                    height_mm = GetValueIfNotYetValid(height_mm, "Height_mm", device);
                    airFlow_ls = GetValueIfNotYetValid(airFlow_ls, "AirFlow_ls", device);
                    sound_dB = GetValueIfNotYetValid(sound_dB, "Sounds_dB", device);
                }

            viewModel.ShapeID = shapeID;
            viewModel.Diameter_mm = diameter_mm;
            viewModel.Width_mm = width_mm;
            viewModel.Height_mm = height_mm;
            viewModel.AirFlow_ls = airFlow_ls;
            viewModel.Sound_dB = sound_dB;

            viewModel.SpecialName = specialName;
            viewModel.SpecialValue = specialValue;

            var postData = Encoding.UTF8.GetString(viewModel.GetPostData());

            if (string.IsNullOrEmpty(postData))
            {
                viewModel.Address = customerData.WebApplicationUrl;
            }
            else
            {
                viewModel.Address = customerData.WebApplicationUrl + "?" + postData;
            }

            viewModel.LogOutAddress = customerData.LogOutAddress;

            // Web Authentication and Application Launch

            if (callerIsRevitPlugin)
            {
                // On a Win32Exception the call ends with null while retVal still holds its initial
                // true.
                var revitWebForm = new WebApplicationView(viewModel);

                try
                {
                    retVal = revitWebForm.ShowDialog();
                    ResetPassword = revitWebForm.ResetPassword;
                }
                catch (Win32Exception)
                {
                    return null;
                }

                // If some one can fix host interop issue, following rows are required:
                revitWebForm.DataContext = null;
                revitWebForm = null;
            }
            else
            {
                var webAppWithUserForm = new WebApplicationWithUserCodeView(viewModel);

                try
                {
                    retVal = webAppWithUserForm.ShowDialog();
                    ResetPassword = webAppWithUserForm.ResetPassword;
                }
                catch (Win32Exception)
                {
                    return null;
                }

                // If some one can fix host interop issue, following rows are required:
                webAppWithUserForm.DataContext = null;
                webAppWithUserForm = null;
            }

            // Only an explicit false stops here; null goes on, and DownloadingResults is not
            // checked for content before deserializing.
            if (retVal == false) return null;

            // Data Merging with Device Project

            // Device properties from old project copied into new items
            var outProject =
                DeviceProject.DeserializeDevices(viewModel.DownloadingResults,
                    knownTypes);

            if (outProject != null)
            {
                foreach (var device in outProject.Devices)
                {
                    device.CustomerData = customerData;
                    // Every returned device gets the user code typed into the dialog; on the Revit
                    // path that view model property is passed through as set.
                    device.UserCode = viewModel.UserCode;

                    if (projectIn != null && projectIn.Devices != null && projectIn.Devices.Count > 0 && projectIn.Devices[0] != null)
                    {
                        // The first input device's replaceable element and its Shape_ID, read as
                        // an int, replace the values returned by the dimensioning for every output
                        // device.
                        device.ReplaceableElement = projectIn.Devices[0].ReplaceableElement;
                        device.Properties.SetPropertyValue("Shape_ID", projectIn.Devices[0].Properties.GetPropertyValue<int>("Shape_ID"));
                    }
                }

                // Geted from dimensioning.
                var projectFileName = outProject.ID;
                ConfirmProjectFileSaving(Path.GetFileName(outProject.ID), customerData, ref projectFileName);
            }

            if (outProject != null && projectIn != null && projectIn.Devices != null &&
                projectIn.Devices.Count > 0)
            {
                foreach (var device in outProject.Devices)
                {
                    device.CustomerData = customerData;
                }
            }

            {
                // Runs after every dialog that did not return false, even when deserialization
                // gave a null project.
                var xmlFile = new DownLoadingAssistantForDeviceProject
                {
                    DownloadUri = customerData.XMLDownloadUrl,
                    DownloadPath = customerData.GetApplicationTempFilePath(),
                    Project = outProject
                };
                xmlFile.RunDownload();
            }
            return outProject;
        }

        /// <summary>
        /// The base hook leaves projectFile unchanged and returns 0; overrides may rewrite
        /// projectFile, and the callers here ignore the return value.
        /// </summary>
        public virtual int ConfirmProjectFileSaving(
            string projectFileName,
            CustomerData customerData,
            ref string projectFile)
        {
            return 0;
        }

        public ConnectionMode GetConnectionMode()
        {
            return connectionMode;
        }

        /// <summary>
        /// Looks for PluginUI.exe beside the assembly that holds Utils, then one folder up, then
        /// two folders up. Example: for C:\A\B\bin\X.dll it tries C:\A\B\bin, C:\A\B and C:\A. It
        /// returns an empty string when none exists or when any step throws, such as when a parent
        /// folder is missing at the drive root.
        /// </summary>
        public string GetPluginUiPath()
        {
            var executingLoc = System.Reflection.Assembly.GetAssembly(typeof(BelviLix.Plugins.Utils)).Location;
            var executionDirectory = Directory.GetParent(executingLoc).ToString();
            var pluginUiPath = executionDirectory + "//PluginUI.exe";

            try
            {
                // Check if plugin ui path exists.
                if (!File.Exists(pluginUiPath))
                {
                    var dirInfo = Directory.GetParent(executionDirectory);
                    if (dirInfo.Exists)
                    {
                        // The candidate is replaced only when the parent folder exists; otherwise
                        // the previous path is checked again.
                        pluginUiPath = dirInfo.FullName + "//PluginUI.exe";
                    }

                    // Check if plugin ui path exists.
                    if (!File.Exists(pluginUiPath))
                    {
                        dirInfo = Directory.GetParent(dirInfo.FullName);
                        if (dirInfo.Exists)
                        {
                            pluginUiPath = dirInfo.FullName + "//PluginUI.exe";
                        }

                        if (!File.Exists(pluginUiPath))
                        {
                            // return empty in case of non existing subdirectory.
                            return string.Empty;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return pluginUiPath;
        }

        /// <summary>
        /// The base module returns an empty stream; an override is needed to give real product
        /// data.
        /// </summary>
        public virtual MemoryStream GetDatabaseProductStreamBelviLixCloud(
            DBCommon databaseProduct,
            string cloudClientId,
            string cloudSecret,
            string manufacturerGuid)
        {
            return new MemoryStream();
        }

        /// <summary>
        /// Does nothing when projectOut is null. Connection systems are copied from the first input
        /// AHU only when one exists. customerData must not be null, because Vendor is read through
        /// it.
        /// </summary>
        protected void CopySystemSettings(
            AhuProject projectIn,
            AhuProject projectOut,
            CustomerData customerData)
        {
            if (projectOut != null)
                foreach (var ahu in projectOut.Ahus)
                {
                    if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
                    {
                        ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                    }

                    ahu.CustomerData = customerData;
                    ahu.Childs.ForEach(child => child.CustomerData = customerData);
                    ahu.Vendor = ahu.CustomerData.ManufacturerName;
                }
        }

        /// <summary>
        /// Extracts the archive into the temp folder of the static CustomerSpecificData, not the
        /// customerData argument, and overwrites existing files. It returns the path of the last
        /// .xml entry in archive order, or an empty string when the file is missing or holds no
        /// XML.
        /// </summary>
        protected string DecompressMahFile(string mahFilename, CustomerData customerData)
        {
            var deviceQueryResultsFilename = string.Empty;

            if (File.Exists(mahFilename))
            {
                var path =
                    CustomerData.CustomerSpecificData.GetApplicationTempFilePath();

                using (var archive = ZipFile.Open(mahFilename, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // An entry that resolves outside the folder is skipped. Example: with
                        // folder C:\T, entry "..\a.xml" resolves to C:\a.xml, which does not start
                        // with C:\T\, so it is skipped.
                        if (!IsInsideFolder(path, Path.Combine(path, entry.FullName)))
                        {
                            continue;
                        }
                        // Directory entries are skipped; subfolders are created before extraction.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            continue;
                        }

                        if (entry.FullName.EndsWith(".xml",
                                StringComparison.OrdinalIgnoreCase))
                        {
                            // A later .xml entry overwrites this value, so the last one in the
                            // archive wins.
                            deviceQueryResultsFilename = Path.Combine(path, entry.FullName);
                        }

                        // Creates the folders for nested entries such as "sub/a.xml" first,
                        // because ExtractToFile does not create them.
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, entry.FullName)));
                        entry.ExtractToFile(Path.Combine(path, entry.FullName), true);
                    }
                }
            }

            return deviceQueryResultsFilename;
        }

        /// <summary>
        /// Both paths are made absolute and the base gets a trailing separator, so C:\Temp2\x is
        /// not taken as inside C:\Temp. The match ignores case, and an empty folder means the
        /// current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;

            return Path.GetFullPath(filePath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only "" and "0" count as not yet valid, so "0.0" or null are kept and stop later devices
        /// from supplying that property.
        /// </summary>
        private string GetValueIfNotYetValid(string value, string valueName, PluginDevice pluginDevice)
        {
            if (value == "0" || value == string.Empty)
                value = pluginDevice.Properties.GetPropertyValue(valueName,
                    value);

            return value;
        }
    }
}
