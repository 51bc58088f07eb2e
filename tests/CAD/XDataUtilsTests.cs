/*
 * Checks that XDataUtils stores text in xrecords keyed by object handle, application name and
 * variable name, and also in the drawing's custom document properties. It covers overwriting a
 * value and reading names that are missing.
 */
using BelviLix.Plugins.CAD.Utils;
using Teigha.Geometry;
using Xunit;
using CadApplication = Bricscad.ApplicationServices.Application;

namespace Plugins.Tests.CAD;

[Collection(DrawingCollection.Name)]
public class XDataUtilsTests
{
	[Fact]
	public void XrecordsKeepLongTextPerApplicationAndVariable()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		string handle = ACADUtilsTests.AddLine(db, Point3d.Origin, new Point3d(1, 1, 0));
		// Text over 600 characters long makes the round trip cover long values.
		string xml = "<device>" + new string('x', 600) + "</device>";

		XDataUtils.SetXrecord(handle, "TeltaTec", "data", xml);
		XDataUtils.SetXrecord(handle, "TeltaTec", "data_pdrop", "12.5");
		// Writing the same application and variable again replaces the earlier value.
		XDataUtils.SetXrecord(handle, "TeltaTec", "data_pdrop", "13");

		Assert.Equal(xml, XDataUtils.GetXrecord(handle, "TeltaTec", "data"));
		Assert.Equal("13", XDataUtils.GetXrecord(handle, "TeltaTec", "data_pdrop"));
		// A missing application or handle gives an empty string, whereas a missing document
		// property below gives null.
		Assert.Equal("", XDataUtils.GetXrecord(handle, "Other", "data"));
		Assert.Equal("", XDataUtils.GetXrecord("FFFFF", "TeltaTec", "data"));
	}

	[Fact]
	public void DocumentPropertiesAreSavedAndRead()
	{
		Assert.Null(XDataUtils.GetDataFromCustomDocProperties("TeltaTecMeta"));
		XDataUtils.SaveDataToCustomDocProperties("TeltaTecMeta", "<meta>1</meta>");
		// Saving the same property name twice leaves only the second value.
		XDataUtils.SaveDataToCustomDocProperties("TeltaTecMeta", "<meta>2</meta>");
		Assert.Equal("<meta>2</meta>", XDataUtils.GetDataFromCustomDocProperties("TeltaTecMeta"));
	}
}
