/*
 * Keeps per-customer plugin configuration in one shared instance and works out the file,
 * temp-folder and registry locations that depend on it. CreateCustomerData must run first. It
 * builds the instance stored in CustomerSpecificData, sets the manufacturer, application name,
 * version and module, and creates a fresh GUID temp folder. Later calls hand back that same object
 * unchanged. The remaining properties are plain settings that callers fill in after creation. Path
 * helpers combine ApplicationName and ManufacturerName with Windows special folders. Registry
 * helpers read values under PluginRegistryKey in HKLM and return a caller-supplied default on any
 * miss or error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;

namespace BelviLix.Plugins.Models
{
    public class CustomerData
    {
        /// <summary>
        /// Only GetCustomerData assigns this, and only while it is still null. It therefore stays
        /// null until CreateCustomerData has run and is never replaced afterward. HelpManager reads
        /// it directly.
        /// </summary>
        public static CustomerData CustomerSpecificData { get; private set; }

        /// <summary>
        /// Eg. EDY 2015.8.0
        /// </summary>
        public string ApplicationNameAndVersion
        {
            get
            {
                // Built from the PluginAppVersion given at creation. GetApplicationNameVersion
                // instead reads the installed version from InstallationInfo.
                return ApplicationName + " " + PluginAppVersion.ToStringType(".", 1);
            }

        }

        public bool StoreProductMetaData { get; set; }

        public string XMLDownloadUrl { get; set; }

        /// <summary>
        /// Api url list of applications
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// Web application url
        /// </summary>
        public string WebApplicationUrl { get; set; }

        public string LogOutAddress { get; set; }

        public string ApplicationName { get; set; } = string.Empty;

        public string XRecordApplicationName { get; set; } = string.Empty;

        public string XRecordVariableName { get; set; } = string.Empty;

        public Dictionary<string, string> XRecordData { get; set; } = new Dictionary<string, string>();

        public string ApplicationCuixFilename { get; set; } = string.Empty;

        /// <summary>
        /// Plugin does server invokes with the users login data?
        /// </summary>
        public bool ServerInvokes { get; set; }

        public string ManufacturerId { get; set; }

        public string ManufacturerName { get; set; }

        /// <summary>
        /// Name of calculation module.
        /// None if application can't do calculation or has no modules.
        /// </summary>
        public string ModuleName { get; set; }

        public string QpdDBFilename { get; set; }

        public Guid SessionGuid { get; set; }

        public string RegistryFolder { get; set; }

        public Image Logo { get; set; }

        /// <summary>
        /// Customer specific supply system color
        /// </summary>
        public Color? SupplySystemColor { get; set; }

        /// <summary>
        /// Customer specific outdoor system color
        /// </summary>
        public Color? OutdoorSystemColor { get; set; }

        /// <summary>
        /// Customer specific extract system color
        /// </summary>
        public Color? ExtractSystemColor { get; set; }

        /// <summary>
        /// Customer specific exhaust system color
        /// </summary>
        public Color? ExhaustSystemColor { get; set; }

        /// <summary>
        /// Base path for registry.
        /// Must not be null or empty and not start with forward slash.
        /// Eg. "SOFTWARE\\Company\\Product\2016\\"
        /// </summary>
        public string PluginRegistryKey { get; set; }

        /// <summary>
        /// Registry value key of configuration web application url.
        /// Application url external dependency injection is enabled if this is set to an non empty string.
        /// </summary>
        public string ConfiguratorWebAppUrlRegValue { get; set; }

        /// <summary>
        /// Registry value key of configuration web api url path. 
        /// Eg. "Api/"
        /// </summary>
        public string ConfiguratorApiUrlRegValue { get; set; }

        /// <summary>
        /// Exclude files from temp delete which matches to this keyword if toggled on
        /// </summary>
        public string QPDExcludeApplicationValue { get; set; }

        /// <summary>
        /// For displaying the version correct in confirmation.
        /// </summary>
        public Version PluginAppVersion { get; set; }

        public bool UseBelviLixDataSetDialog { get; set; } = true;

        public bool AddProductToDataset
        {
            get; set;
        } = false;

        public bool SupportMcDatabaseProducts { get; set; }

        public string SymbolDbPath { get; set; }

        /// <summary>
        /// ISO 639-1 code. 
        /// </summary>
        public string Language { get; set; }

        public string SharedParamFilename { get; set; }

        public string SharedParamGroupName { get; set; }

        /// <summary>
        /// Supported product classes in CAD plugins.
        /// </summary>
        public List<string> SupportedProductClasses { get; set; } = new List<string>();

        public string RegisterUrl { get; set; }

        public string ForgotPasswordUrl { get; set; }

        /// <summary>
        /// Info used to initiate connection with CADSelTool.
        /// </summary>
        public CADSelToolProjectLink ProjectLinkInfo { get; set; }

        /// <summary>
        /// Outside code cannot replace the list itself, but it can still change the list's contents
        /// through the getter.
        /// </summary>
        public List<CommandData> Commands { get; private set; } = new List<CommandData>();

        public DxfConverterSettings DxfConverterSettings { get; set; } = new DxfConverterSettings();

        /// <summary>
        /// Username to be used in the registration process.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password to be used in the registration process.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Title to be displayed in the window title. 
        /// </summary>
        public string WindowTitle { get; set; }

        public List<string> SchemaNames { get; set; } = new List<string>();

        public string ArrowRightSupply { get; set; } = "arrow_right_supply.png";

        public string ArrowRightExtract { get; set; } = "arrow_right_extract.png";

        public string ArrowRightOutdoor { get; set; } = "arrow_right_outdoor.png";

        public string ArrowRightExhaust { get; set; } = "arrow_right_exhaust.png";

        /// <summary>
        /// Set once at creation to the folder made by NewAppTempPath, which is a GUID-named
        /// subfolder under the TMP base and the application name.
        /// </summary>
        public string AppTempPath { get; set; }

        public string CloudClientCryptoKey { get; set; }

        public bool AllowMultiBoundarySpaceSelection { get; set; } = false;

        public bool SelToolProjectCopyingEnabled { get; set; } = false;

        public bool UseNewInsertProductsView { get; set; } = false;

        public Dictionary<string, string> DuctSeries { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// CreateUserCode puts this in front of every generated code.
        /// </summary>
        public string UserCodePrefix { get; set; }

        public PluginMetaData PluginMetaData { get; set; } = new PluginMetaData();

        //---------------------------------------------------------------------
        public static CustomerData CreateCustomerData(string manufacturerName, string manufacturerId, string appName,
            Version appVersion, string moduleName)
        {
            return GetCustomerData(manufacturerName, manufacturerId, appName, appVersion, moduleName);
        }

        //---------------------------------------------------------------------
        public static string NewAppTempPath(string appName)
        {
            // Loops until it finds a GUID folder name that does not exist yet, so the returned
            // folder is always newly created by this call.
            while (true)
            {
                // Reads the user-level TMP variable rather than the process environment. If that
                // variable is missing or empty, c:\temp is used as the base.
                string baseTempPath = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User);
                string guidPath = System.IO.Path.Combine(!string.IsNullOrEmpty(baseTempPath) ? baseTempPath : "c:\\temp",
                    appName, Guid.NewGuid().ToString());
                // A GUID clash is practically impossible, but an existing folder is skipped rather
                // than reused.
                if (Directory.Exists(guidPath))
                {
                    continue;
                }
                // CreateDirectory also creates the base and application-name folders if they are
                // absent. Example: TMP = D:\Tmp and appName = App give D:\Tmp\App\ followed by a
                // 36-character hyphenated GUID.
                Directory.CreateDirectory(guidPath);
                return guidPath;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the application specific CUIX file path.
        /// </summary>
        public string GetCUIXFilePath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Candidates are tried in this order, each with ApplicationCuixFilename appended:
            // CommonApplicationData\ManufacturerName\ApplicationName, then
            // CommonApplicationData\ApplicationName, then ProgramFiles\ApplicationName.
            path = System.IO.Path.Combine(path, ManufacturerName + "\\" + ApplicationName + "\\" + ApplicationCuixFilename);

            if (!File.Exists(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                path = System.IO.Path.Combine(path, ApplicationName + "\\" + ApplicationCuixFilename);
                if (!File.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    path = System.IO.Path.Combine(path, ApplicationName + "\\" + ApplicationCuixFilename);
                    if (!File.Exists(path))
                    {
                        // try getting the path assuming that tthe dll is in bin\x86\debug or something like that
                        path = GetDebugModeCuixFilePath(ApplicationCuixFilename);
                    }
                }
            }

            // Only the first three candidates are checked for existence. The path from the debug
            // fallback is returned as is, so it may name a file that does not exist.
            return path;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets the application local data file path.
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>Application local data file path</returns>
        public string GetApplicationLocalDataFilePath(string filename)
        {
            StringBuilder path = new StringBuilder();
            path.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            path.Append("\\");
            path.Append(ApplicationName);
            try
            {
                // Only the folder is created here, never the file. Any failure is rethrown as an
                // ApplicationException that carries just the original message.
                if (!Directory.Exists(path.ToString()))
                {
                    Directory.CreateDirectory(path.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }

            // With a null or empty filename, the folder path itself is returned, without a
            // trailing backslash.
            if (!String.IsNullOrEmpty(filename))
            {
                path.Append("\\");
                path.Append(filename);
            }
            return path.ToString();
        }

        //---------------------------------------------------------------------
        // If filename is null or empty, return the directory of the application temp files.
        // That directory is created if it doesn't exist already
        public string GetApplicationTempFilePath(string fileName = "")
        {
            string appTempPath = Path.GetTempPath() + ApplicationName;

            try
            {
                if (!Directory.Exists(appTempPath))
                    Directory.CreateDirectory(appTempPath);
            }
            catch (Exception)
            {
                // On failure this returns an empty string instead of throwing, so an empty result
                // signals that the folder could not be made.
                return string.Empty;
            }

            if (string.IsNullOrEmpty(fileName))
                return appTempPath;
            else
                return Path.Combine(appTempPath, fileName);
        }

        //---------------------------------------------------------------------    
        /// <summary>
        /// Delete all files in application temp directory.
        /// </summary>
        public void ApplicationTempFilesClear()
        {
            // Any exception ends the clearing silently. One folder or file that cannot be deleted
            // leaves everything after it in place.
            try
            {
                string appTempPath = Path.GetTempPath() + ApplicationName;
                if (Directory.Exists(appTempPath))
                {
                    // Subfolders are removed recursively, whatever they hold, before the files in
                    // the top folder are handled.
                    foreach (string subDir in Directory.GetDirectories(appTempPath))
                    {
                        Directory.Delete(subDir, true);
                    }
                    // Files that IsFileLocked reports as in use stay in place; the rest are
                    // deleted.
                    DeleteAllUnlockedFiles(appTempPath);
                }
            }
            catch (Exception) { }
        }

        //---------------------------------------------------------------------
        public string GetApplicationNameVersion()
        {
            Version ver = InstallationInfo.GetInstance().GetApplicationVersion();
            return string.Format("{0} {1}.{2}.{3}", ApplicationName, ver.Major, ver.Minor, ver.Build);
        }
        //---------------------------------------------------------------------
        public string GetConfiguratorUrl(string configuratorUrl)
        {
            // The passed URL is the default. It comes back whenever the HKLM value named by
            // ConfiguratorWebAppUrlRegValue is absent or blank.
            string codeUrl = GetPluginRegistryValue(ConfiguratorWebAppUrlRegValue, configuratorUrl);
            return codeUrl;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets a registry value.
        /// </summary>
        public string GetPluginRegistryValue(string valueName, string defaultValue = "")
        {
            try
            {
                // A blank key path or value name skips the lookup and returns defaultValue.
                if (!string.IsNullOrWhiteSpace(PluginRegistryKey) && !string.IsNullOrWhiteSpace(valueName))
                {
                    // Local machines HKLM registry is checked
                    using (RegistryKey pluginKey = Registry.LocalMachine.OpenSubKey(PluginRegistryKey))
                    {
                        if (pluginKey != null)
                        {
                            // A missing key, a missing value and a whitespace-only value all lead
                            // to defaultValue.
                            var value = pluginKey.GetValue(valueName);
                            if (value != null)
                            {
                                // A non-string registry value, such as a DWORD, makes this cast
                                // throw, and the catch turns that into defaultValue.
                                string registryValue = (string)value;
                                return (!string.IsNullOrWhiteSpace(registryValue)) ? registryValue : defaultValue;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }

            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets UI language code from registry.
        /// </summary>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public string GetPluginUiLanguageCode(string valueName, string defaultValue = "en-EN")
        {
            // Starts at the default, so the default survives when the registry read returns null.
            string languageCode = defaultValue;
            try
            {
                var regValue = WinRegistryReader.GetRegistryValueData<string>(PluginRegistryKey, valueName);
                if (regValue != null)
                {
                    languageCode = WinRegistryReader.GetRegistryValueData<string>(PluginRegistryKey, valueName);
                }

            }
            catch (Exception)
            {
                return languageCode;
            }

            // Language is updated only when no exception occurred. A failing read returns the
            // default and leaves the previous Language untouched.
            Language = languageCode;
            return languageCode;
        }

        //---------------------------------------------------------------------
        public string GetApiUrl(string apiUrl)
        {
            // Works like GetPluginRegistryValue but is keyed by ConfiguratorApiUrlRegValue. The
            // passed apiUrl comes back unchanged unless the HKLM value exists, is a string and is
            // not blank.
            try
            {
                if (!string.IsNullOrWhiteSpace(PluginRegistryKey) && !string.IsNullOrWhiteSpace(ConfiguratorApiUrlRegValue))
                {
                    // Local machines HKLM registry is checked
                    using (RegistryKey pluginKey = Registry.LocalMachine.OpenSubKey(PluginRegistryKey))
                    {
                        if (pluginKey != null)
                        {
                            var value = pluginKey.GetValue(ConfiguratorApiUrlRegValue);

                            if (value != null)
                            {
                                string apiUrlRegString = (string)value;
                                if (!string.IsNullOrWhiteSpace(apiUrlRegString))
                                {
                                    apiUrl = apiUrlRegString;
                                }
                                return apiUrl;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return apiUrl;
            }
            return apiUrl;
        }

        //---------------------------------------------------------------------
        public bool IsDBProductSupportedByPlugin(string manufacturer, string className)
        {
            // Both conditions must hold. The manufacturer is matched as a case-sensitive
            // substring, so "ABC" matches the ManufacturerName "ABC Group", and an empty string
            // matches any name. The class must equal an entry of SupportedProductClasses, ignoring
            // case under the current culture.
            if (ManufacturerName.Contains(manufacturer) &&
                SupportedProductClasses.Exists(qpdClass =>
                 qpdClass.Equals(className, StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------
        public string CreateUserCode(int length)
        {
            // The "N" GUID format gives 32 hex digits without hyphens, so length must be 0 to 32
            // or Substring throws. The prefix is added on top: prefix "U" with length 6 gives a
            // 7-character code. A null prefix also takes this branch and adds nothing.
            if (UserCodePrefix != "")
                return UserCodePrefix + Guid.NewGuid().ToString("N").Substring(0, length);
            else
                return Guid.NewGuid().ToString("N").Substring(0, length);
        }

        //---------------------------------------------------------------------
        private static CustomerData GetCustomerData(string manufacturerName,
                                                    string manufacturerId,
                                                    string appName,
                                                    Version appVersion,
                                                    string moduleName)
        {
            // Later calls return the stored instance and ignore their arguments, so the first
            // caller's manufacturer, name, version and module are kept.
            CustomerData customerData = CustomerSpecificData;
            if (customerData == null)
            {
                customerData = new CustomerData();
                customerData.ManufacturerName = manufacturerName;
                customerData.ManufacturerId = manufacturerId;

                customerData.ApplicationName = appName;
                customerData.PluginAppVersion = appVersion;
                customerData.ModuleName = moduleName;
                // Creates a folder on disk as a side effect, and only on the first call.
                customerData.AppTempPath = NewAppTempPath(appName);

                CustomerSpecificData = customerData;
            }

            return customerData;
        }

        //---------------------------------------------------------------------
        private bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // An open with FileShare.None succeeds only when no other handle holds the file.
                // Exceptions other than IOException, such as UnauthorizedAccessException, are not
                // caught here and reach ApplicationTempFilesClear's catch.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // The probe stream is closed right away, so the check itself does not keep the
                // file locked during the delete that follows.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        //---------------------------------------------------------------------
        private string GetDebugModeCuixFilePath(string filename)
        {
            // Points at the parent of the installation directory, as install\..\file.cuix, without
            // normalizing the path or checking that it exists.
            return InstallationInfo.GetInstance().GetInstallationDirectory() + "\\..\\" + filename;
        }

        //---------------------------------------------------------------------
        private void DeleteAllUnlockedFiles(string dir)
        {
            // Handles only top-level files; subfolders are already removed by
            // ApplicationTempFilesClear.
            foreach (string fileName in Directory.GetFiles(dir))
            {
                if (!IsFileLocked(new FileInfo(fileName)))
                {
                    File.Delete(fileName);
                }
            }
        }
    }

    //---------------------------------------------------------------------
    public class CADSelToolProjectLink
    {
        public string StorageGuid { get; set; } //table key guid
        public string StorageName { get; set; }
        public string FieldName { get; set; } //key field name
        public string FieldNameProjExtId { get; set; } //external id field
        public string ProjectId { get; set; }
        public string ProjectExternalId { get; set; }
    }
}
