/*
 * Splits a semicolon-separated ID from its end: "x;F1;P7" gives product "P7" and family "F1".
 */
using Qdraw;
using System;
using System.Collections.Generic;


namespace Welvidor.PluginService
{
	public class QPDUtils
	{
		public static void GetProductKeyAndFamilyIDFromQpdServerID(string QpdServerID, out string ProductID, out string FamilyID)
		{
			ProductID = "";
			FamilyID = "";
			try
			{
				string part = QpdServerID.Substring(QpdServerID.LastIndexOf(";") + 1);
				ProductID = part;
				// With no semicolon LastIndexOf returns -1 and Remove throws, so both outputs
				// become "ERROR"; a null ID ends the same way.
				QpdServerID = QpdServerID.Remove(QpdServerID.LastIndexOf(";"));
				part = QpdServerID.Substring(QpdServerID.LastIndexOf(";") + 1);
				FamilyID = part;
			}
			catch (Exception ex)
			{
				ProductID = "ERROR";
				FamilyID = "ERROR";
			}
		}

	}
}
