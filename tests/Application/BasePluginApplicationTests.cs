using System;
using System.Diagnostics;
using System.IO;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Updater;
using Xunit;

namespace Plugins.Tests.Application
{
    public class BasePluginApplicationTests
    {
        private class OtherApplication : BasePluginApplication
        {
            public OtherApplication() : base("Other") { }
        }

        private static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // An update is reported (and the command skipped) until a check finds none; from then on
        // the process does not check again. The updater program that finds an update is a script
        // named PluginUpdater.exe that exits with 1.
        [Fact]
        public void CheckForUpdatesReportsAFoundUpdateUntilACheckFindsNone()
        {
            string withUpdate = NewDirectory();
            string exe = Path.Combine(withUpdate, Updater.UpdaterExeName);
            File.WriteAllText(exe, "#!/bin/sh\nexit 1\n");
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            var updateFound = new Updater(withUpdate, "mcbrx", "Test plugin", "Test", false);
            var nothingFound = new Updater(NewDirectory(), "mcbrx", "Test plugin", "Test", false);
            var application = new OtherApplication();

            Assert.True(application.CheckForUpdates(updateFound));
            Assert.True(application.CheckForUpdates(updateFound));
            Assert.False(application.CheckForUpdates(nothingFound));
            Assert.False(application.CheckForUpdates(updateFound));
        }
    }
}
