// Stand-in for the EO web browser (EO.Base): the runtime set-up the plug-ins call. No browser
// engine runs here, so there is no worker process to start.
namespace EO.Base
{
	public static class Runtime
	{
		/// <summary>
		/// Names the worker process executable. The stand-in starts no worker process, so the
		/// path is not used.
		/// </summary>
		public static void InitWorkerProcessExecutable(string exePath)
		{
		}
	}
}
