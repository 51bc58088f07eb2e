using System;
using System.IO;

namespace Welvidor.GlobalEntities
{
    /// <summary>
    /// Where the plug-in is installed and where its product database lies. The environment
    /// settings WELVIDOR_INSTALLATION_DIRECTORY and WELVIDOR_DATABASE_DIRECTORY override the
    /// defaults: this assembly's folder, and that same folder for the database.
    /// </summary>
    public class InstallationInfo
    {
        private static InstallationInfo instance;

        private InstallationInfo()
        {
        }

        public static InstallationInfo GetInstance()
        {
            return instance ?? (instance = new InstallationInfo());
        }

        public string GetInstallationDirectory()
        {
            string setting = Environment.GetEnvironmentVariable("WELVIDOR_INSTALLATION_DIRECTORY");
            return string.IsNullOrEmpty(setting) ? Path.GetDirectoryName(typeof(InstallationInfo).Assembly.Location) : setting;
        }

        public string GetDatabaseFilePath()
        {
            string setting = Environment.GetEnvironmentVariable("WELVIDOR_DATABASE_DIRECTORY");
            return string.IsNullOrEmpty(setting) ? GetInstallationDirectory() : setting;
        }
    }
}
