/*
 * Checks that an insert statistic is written to the events file named by MAGITELEMETRY_EVENTS_FILE
 * as one line. That line holds the server name and the event name separated by tabs, followed by
 * the record's fields as name=value pairs.
 */
using System;
using System.IO;
using BelviLix.Plugins.Statistics;
using Xunit;

namespace Plugins.Tests.Statistics
{
    public class BelviLixPluginStatisticsTests
    {
        [Fact]
        public void InsertEventIsSentWithTheRecord()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // Set before the statistics object is created; the finally block clears it and deletes
            // the file so later tests start without it.
            Environment.SetEnvironmentVariable("MAGITELEMETRY_EVENTS_FILE", file);
            try
            {
                var statistics = new BelviLixPluginStatistics();
                statistics.InitializeStatistics(TelemetryServer.Local);
                statistics.AddInsertStatistics(new PluginStats { ProductCode = "ABC-100", ModuleName = "Hood", Action = BelviLix.Plugins.Statistics.Action.Insert });

                string line = Assert.Single(File.ReadAllLines(file));
                Assert.StartsWith("Local\tBELVILIXPLUGIN_INSERT_PRODUCT\t", line);
                Assert.Contains("ProductCode=ABC-100", line);
                Assert.Contains("ModuleName=Hood", line);
                Assert.Contains("Action=Insert", line);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MAGITELEMETRY_EVENTS_FILE", null);
                File.Delete(file);
            }
        }
    }
}
