/*
 * Starts an external executable with the given arguments, blocks the calling thread until it exits
 * and returns its exit code. Returns -1 when no executable path was given.
 */
using System.Diagnostics;
using System.Threading;

namespace BelviLix.Plugins.Application.Models
{
  public class Win32Application
  {
    private string executable;

    public Win32Application(string executableFileWithPath)
    {
      executable = executableFileWithPath;
    }

    public int Run(string arguments)
    {
      if (string.IsNullOrEmpty(executable))
      {
        return -1;
      }

      ProcessStartInfo start = new ProcessStartInfo();
      start.Arguments = arguments;
      start.FileName = executable;
      start.WindowStyle = ProcessWindowStyle.Normal;

      using (Process exeProcess = Process.Start(start))
      {
        while (!exeProcess.HasExited)
        {
          // Polls every 500 ms on the calling thread; when called from the UI thread, the
          // interface stays frozen until the process ends.
          Thread.Sleep(500);
        }
        return exeProcess.ExitCode;
      }
    }
  }
}
