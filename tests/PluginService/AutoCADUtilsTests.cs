using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Welvidor.PluginService;
using Xunit;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Plugins.Tests.PluginService;

public class AutoCADUtilsTests
{
	// A serialized hood is far longer than one XData string; it is stored in chunks and read back whole.
	[Fact]
	public void LongXDataIsStoredInChunksAndReadBackWhole()
	{
		Document doc = CadApplication.DocumentManager.MdiActiveDocument;
		string handle;
		using (Transaction tr = doc.TransactionManager.StartTransaction())
		{
			var table = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
			var space = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
			var text = new MText();
			space.AppendEntity(text);
			tr.AddNewlyCreatedDBObject(text, true);
			handle = text.Handle.ToString();
			tr.Commit();
		}
		string value = "{\"ProductCode\":\"" + new string('x', 600) + "\"}";

		AutoCADUtils.SetXData(handle, "Brarania", "ExpData", value);

		Assert.Equal(value, AutoCADUtils.GetXData(handle, "Brarania", "ExpData"));
	}
}
