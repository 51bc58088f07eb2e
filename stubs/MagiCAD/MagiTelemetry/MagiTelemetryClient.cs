// Stand-in for the MEP CAD application's telemetry library (MagiTelemetry.Lib), written from
// the calls of BelviLix.Plugins.Statistics. The client sends nothing over the network: it
// appends each event it is sent to a local file at once, one line each; Close has nothing left to
// do. The file is named by the environment variable MAGITELEMETRY_EVENTS_FILE, else
// %TEMP%\MagiTelemetry\<clientId>_<server>.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MagiTelemetry.Lib.Classes;

namespace MagiTelemetry.Lib
{
    public static class MagiTelemetryClient
    {
        /// <summary>The callers send only through clients made by CreateClient, so there is nothing to set up.</summary>
        public static void Initialize(string clientId, Server server)
        {
        }

        public static ITelemetryClient CreateClient(string clientId, Server server)
        {
            string file = Environment.GetEnvironmentVariable("MAGITELEMETRY_EVENTS_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetTempPath(), "MagiTelemetry", clientId + "_" + server + ".log");
            return new FileTelemetryClient(file, server);
        }

        private class FileTelemetryClient : ITelemetryClient
        {
            private readonly string file;
            private readonly Server server;

            public FileTelemetryClient(string file, Server server)
            {
                this.file = file;
                this.server = server;
            }

            public void SendEvent(string eventName, object data)
            {
                lock (this)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                    File.AppendAllLines(file, new[] { server + "\t" + eventName + "\t" + Describe(data) });
                }
            }

            public void Close()
            {
            }

            // Public properties, or public fields where there are none, as name=value pairs.
            private static string Describe(object data)
            {
                if (data == null)
                    return string.Empty;
                Type type = data.GetType();
                IEnumerable<string> pairs = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0)
                    .Select(p => p.Name + "=" + p.GetValue(data, null));
                if (!pairs.Any())
                    pairs = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                        .Select(f => f.Name + "=" + f.GetValue(data));
                return string.Join(";", pairs);
            }
        }
    }
}

namespace MagiTelemetry.Lib.Classes
{
    public enum Server
    {
        Production = 0,
        QA = 1,
        Development = 2,
        Local = 3
    }

    public interface ITelemetryClient
    {
        void SendEvent(string eventName, object data);
        void Close();
    }
}
