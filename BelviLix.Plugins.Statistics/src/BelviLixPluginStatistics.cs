/*
 * Sends plugin usage statistics to a telemetry service and exposes this to COM through
 * IBelviLixPluginStatistics. A caller picks a server with InitializeStatistics; each Add call then
 * fetches a telemetry client for that server and sends an event, and FlushStatistics closes that
 * client. GetTelemetryClient creates at most one client per server, on first use, and caches it in
 * a field so later calls reuse it. Insert and update calls copy the given PluginStats into one
 * shared PluginStatistics wrapper and send it under a fixed event name; the wrapper's read-only
 * properties present the struct's fields.
 */
using System;
using System.Runtime.InteropServices;
using MagiTelemetry.Lib;
using MagiTelemetry.Lib.Classes;

namespace BelviLix.Plugins.Statistics
{
    public enum TelemetryServer
    {
        Production,
        QA,
        Development,
        Local,
        /// <summary>
        /// An alias with the same value as Production, so selecting it reaches the Production
        /// branch in GetTelemetryClient.
        /// </summary>
        BelviLixTelemetryServer = Production
    }

    public enum Action
    {
        Insert,
        ManualUpdate,
        ReplaceUpdate,
        AutoUpdate,
        Update,
        Resize,
        PropertyChange,
        DeviceInserted,
        Inserted,
        Create,
        Delete,
        Replace
    }

    /// <summary>
    /// Wraps a PluginStats struct in read-only properties, and it is this wrapper, not the struct
    /// itself, that the insert and update events send.
    /// </summary>
    public class PluginStatistics
    {
        /// <summary>
        /// Replaced on every insert or update call, so the properties always reflect the most
        /// recently sent stats.
        /// </summary>
        public PluginStats statistics = new PluginStats();
        public string PluginName => statistics.PluginName;
        public string PluginVersion => statistics.PluginVersion;
        public string ManufacturerName => statistics.ManufacturerName;
        public string ManufacturerId => statistics.ManufacturerId;
        public string ModuleName => statistics.ModuleName;
        public string ProductCode => statistics.ProductCode;
        public string VariantCode => statistics.VariantCode;
        public string Platform => statistics.Platform;
        public string PlatformVersion => statistics.PlatformVersion;
        public string Discipline => statistics.Discipline;
        public string ProductClass => statistics.ProductClass;
        public string CustomClass => statistics.CustomClass;
        /// <summary>
        /// Sends the enum member's name as text, with any underscores turned into spaces.
        /// </summary>
        public string Action => statistics.Action.ToString().Replace("_", " ");
    }

    [ComVisible(true)]
    [Guid("CE4A8DCB-5C3F-43E1-B4E8-4F54A351CF97")]
    public interface IBelviLixPluginStatistics
    {
        /// <summary>
        /// Stores the server choice only; no client is created until the first send.
        /// </summary>
        void InitializeStatistics(TelemetryServer server);
        void AddStatisticsObject(string statsId, object stats);
        void AddInsertStatistics(PluginStats stats);
        void AddUpdateStatistics(PluginStats stats);
        /// <summary>
        /// Closes only the client for the currently selected server, not every cached client.
        /// </summary>
        void FlushStatistics();
    }

    /// <summary>
    /// Each string is marshalled as a BSTR so COM callers can fill the struct directly.
    /// </summary>
    [ComVisible(true)]
    [Guid("56CBE0F0-D450-4326-8433-A576AF8CC196")]
    public struct PluginStats
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string PluginName;

        [MarshalAs(UnmanagedType.BStr)]
        public string PluginVersion;

        [MarshalAs(UnmanagedType.BStr)]
        public string ManufacturerName;

        [MarshalAs(UnmanagedType.BStr)]
        public string ManufacturerId;

        [MarshalAs(UnmanagedType.BStr)]
        public string ModuleName;

        [MarshalAs(UnmanagedType.BStr)]
        public string ProductCode;

        [MarshalAs(UnmanagedType.BStr)]
        public string VariantCode;

        [MarshalAs(UnmanagedType.BStr)]
        public string Platform;

        [MarshalAs(UnmanagedType.BStr)]
        public string PlatformVersion;

        [MarshalAs(UnmanagedType.BStr)]
        public string Discipline;

        [MarshalAs(UnmanagedType.BStr)]
        public string ProductClass;

        [MarshalAs(UnmanagedType.BStr)]
        public string CustomClass;

        public Action Action;
    }

    /// <summary>
    /// With no class interface, COM clients reach this object only through
    /// IBelviLixPluginStatistics.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("2A348B31-5FDE-4367-AC79-E12632F06CB2")]
    public class BelviLixPluginStatistics : IBelviLixPluginStatistics
    {
        /// <summary>
        /// One instance shared by every insert and update call on this object.
        /// </summary>
        private PluginStatistics pluginStatistics = new PluginStatistics();
        
        private const string PluginsInsertEvent = "BELVILIXPLUGIN_INSERT_PRODUCT";
        private const string PluginsUpdateEvent = "BELVILIXPLUGIN_UPDATE_PRODUCT";
        
        private const string PluginsStatsClientId = "YOUR_TELEMETRY_CLIENT_ID";

        /// <summary>
        /// Defaults to Production, the enum's zero value, when InitializeStatistics is never
        /// called.
        /// </summary>
        public TelemetryServer TelemetryServer { get; set; }

        [Obsolete]
        public void Initialize(TelemetryServer server)
        {
            // Converts the enum to Server by numeric value, so the two enums' members must line up
            // for the cast to select the intended server.
            MagiTelemetryClient.Initialize(PluginsStatsClientId, (Server)server);
        }

        public void InitializeStatistics(TelemetryServer server)
        {
            TelemetryServer = server;
        }

        public void AddInsertStatistics(PluginStats stats)
        {
            var telemetryClient = GetTelemetryClient();
            // PluginStats is a struct, so this assignment stores a copy of the caller's values.
            pluginStatistics.statistics = stats;
            telemetryClient.SendEvent(PluginsInsertEvent, pluginStatistics);
        }

        public void AddUpdateStatistics(PluginStats stats)
        {
            var telemetryClient = GetTelemetryClient();
            pluginStatistics.statistics = stats;
            telemetryClient.SendEvent(PluginsUpdateEvent, pluginStatistics);
        }

        public void AddStatisticsObject(string statsId, object stats)
        {
            // Sends the caller's object unchanged under the caller's event name, without going
            // through the PluginStatistics wrapper.
            var telemetryClient = GetTelemetryClient();
            telemetryClient.SendEvent(statsId, stats);
        }

        public void FlushStatistics()
        {
            var telemetryClient = GetTelemetryClient();
            telemetryClient.Close();
        }

        /// <summary>
        /// Clients cached per server; changing TelemetryServer keeps the earlier clients and uses
        /// or creates the one for the new server.
        /// </summary>
        private ITelemetryClient clientProduction;
        private ITelemetryClient clientDevelopment;
        private ITelemetryClient clientQa;
        private ITelemetryClient clientLocal;

        private ITelemetryClient GetTelemetryClient()
        {
            // Creates a missing client on first use, then returns the cached one. For example, two
            // AddInsertStatistics calls on QA create one QA client and reuse it.
            switch (TelemetryServer)
            {
                case TelemetryServer.Production:
                    if (clientProduction == null)
                    {
                        clientProduction = MagiTelemetryClient.CreateClient(PluginsStatsClientId, Server.Production);
                    }

                    return clientProduction;

                case TelemetryServer.Development:
                    if (clientDevelopment == null)
                    {
                        clientDevelopment = MagiTelemetryClient.CreateClient(PluginsStatsClientId,
                            Server.Development);
                    }

                    return clientDevelopment;

                case TelemetryServer.QA:
                    if (clientQa == null)
                    {
                        clientQa = MagiTelemetryClient.CreateClient(PluginsStatsClientId, Server.QA);
                    }

                    return clientQa;

                case TelemetryServer.Local:
                    if (clientLocal == null)
                    {
                        clientLocal = MagiTelemetryClient.CreateClient(PluginsStatsClientId, Server.Local);
                    }

                    return clientLocal;
            }

            // Reached only for a value outside the four named members, such as an integer cast to
            // TelemetryServer by a caller; such values share the Development client.
            if (clientDevelopment == null)
            {
                clientDevelopment = MagiTelemetryClient.CreateClient(PluginsStatsClientId, Server.Development);
            }

            return clientDevelopment;
        }
    }
}
