using System;
using System.Diagnostics;

namespace BelviLix.Plugins.Application.Common
{
    /// <summary>
    /// Writes the plug-in's log lines, with the time, to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
        }
    }
}
