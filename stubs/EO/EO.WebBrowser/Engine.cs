// Stand-in for the EO web browser (EO.WebEngine): the browser engine a WebView runs on. The
// stand-in's engine is in-process and keeps no cache.
namespace EO.WebEngine
{
	public class Engine
	{
		private Engine()
		{
			Options = new EngineOptions();
		}

		public static Engine Create(string name)
		{
			return new Engine();
		}

		public EngineOptions Options { get; private set; }

		/// <summary>
		/// Stops the engine and optionally clears its cache. The stand-in has no process to stop
		/// and writes nothing to CachePath, so there is nothing to do.
		/// </summary>
		public void Stop(bool clearCache)
		{
		}
	}

	public class EngineOptions
	{
		public string CachePath { get; set; }
	}
}
