// Stand-in for the EO web browser (EO.WebBrowser.DOM): a page's JavaScript object. The stand-in
// runs no JavaScript, so no page ever hands one out.
using System;

namespace EO.WebBrowser.DOM
{
	public class JSRealObject
	{
		private JSRealObject()
		{
		}

		public object InvokeFunction(string functionName, object[] args)
		{
			throw new NotSupportedException("The EO stand-in runs no JavaScript.");
		}
	}
}
