using System;
using System.IO;
using System.Reflection;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Where and in which version the plugins are installed: the folder and version of the
    /// plugin assemblies.
    /// </summary>
    public class InstallationInfo
    {
        private static InstallationInfo instance;

        private readonly Assembly assembly = typeof(InstallationInfo).Assembly;

        public static InstallationInfo GetInstance()
        {
            return instance ?? (instance = new InstallationInfo());
        }

        public Version GetApplicationVersion()
        {
            return assembly.GetName().Version;
        }

        public string GetInstallationDirectory()
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// The product databases installed with the plugins.
        /// </summary>
        public string GetDatabaseFilePath()
        {
            return Path.Combine(GetInstallationDirectory(), "Database");
        }
    }
}
