// Stand-in for the EO web browser (EO.WebBrowser): the licence call the plug-ins make.
using System;

namespace EO.WebBrowser
{
	public static class Runtime
	{
		/// <summary>
		/// Takes the browser licence. The stand-in holds no licence, so it refuses every key, and the
		/// browser views stop here.
		/// </summary>
		public static void AddLicense(string license)
		{
			throw new ArgumentException("Licence key refused: the EO stand-in holds no licence.", nameof(license));
		}
	}
}
