using System.Diagnostics;
using System.IO;

namespace BelviLix.Plugins.Updater
{
    /// <summary>
    /// Asks PluginUpdater.exe, installed beside the plug-in, whether the plug-in has an update.
    /// The updater program is given the plug-in's code, name and product and the two flags, and
    /// its exit code is the result: above zero when an update was found (and is being installed),
    /// zero when there is none. Without PluginUpdater.exe there is nothing to update.
    /// </summary>
    public class Updater
    {
        public const string UpdaterExeName = "PluginUpdater.exe";

        private readonly string updaterPath;
        private readonly string pluginCode;
        private readonly string pluginName;
        private readonly string productName;
        private readonly bool silent;

        /// <param name="location">The plug-in's folder, or the full path of PluginUpdater.exe.</param>
        public Updater(string location, string pluginCode, string pluginName, string productName, bool silent)
        {
            location = location.Replace('\\', Path.DirectorySeparatorChar);
            updaterPath = location.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase)
                ? location
                : Path.Combine(location, UpdaterExeName);
            this.pluginCode = pluginCode;
            this.pluginName = pluginName;
            this.productName = productName;
            this.silent = silent;
        }

        /// <summary>
        /// Runs the updater program and waits for it; returns its exit code (0: no update).
        /// </summary>
        public int Check(bool notifyWhenUpToDate = false)
        {
            if (!File.Exists(updaterPath))
                return 0;

            var startInfo = new ProcessStartInfo(updaterPath,
                $"\"{pluginCode}\" \"{pluginName}\" \"{productName}\" {silent} {notifyWhenUpToDate}")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(updaterPath)
            };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
