// Stand-in for the EO web browser (EO.WebBrowser): the licence call the plug-ins make.
namespace EO.WebBrowser
{
	public static class Runtime
	{
		/// <summary>
		/// Takes the browser licence. The stand-in has no licence of its own: it keeps no key and
		/// unlocks nothing.
		/// </summary>
		public static void AddLicense(string license)
		{
		}
	}
}
