using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Welvidor.PluginService;
using Xunit;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Plugins.Tests.PluginService;

/// <summary>
/// Welvidor.PluginService's AutoCAD helpers over the AutoCAD stand-in's drawing.
/// </summary>
public class AutoCADTests
{
	private static MText AddText(Point3d location)
	{
		Document doc = CadApplication.DocumentManager.MdiActiveDocument;
		using (Transaction tr = doc.TransactionManager.StartTransaction())
		{
			var table = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
			var space = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
			var text = new MText { Location = location };
			space.AppendEntity(text);
			tr.AddNewlyCreatedDBObject(text, true);
			tr.Commit();
			return text;
		}
	}

	private static string At(Point3d p) => $"{Math.Round(p.X, 9) + 0.0},{Math.Round(p.Y, 9) + 0.0},{Math.Round(p.Z, 9) + 0.0}";

	// A serialized hood is far longer than one XData string; it is stored in chunks and read back whole.
	[Fact]
	public void LongXDataIsStoredInChunksAndReadBackWhole()
	{
		string handle = AddText(Point3d.Origin).Handle.ToString();
		string value = "{\"ProductCode\":\"" + new string('x', 600) + "\"}";

		AutoCADUtils.SetXData(handle, "Brarania", "ExpData", value);

		Assert.Equal(value, AutoCADUtils.GetXData(handle, "Brarania", "ExpData"));
	}

	// Each drag answers one prompt, as JigglerUtils drags; the commit applies the enabled steps.
	[Fact]
	public void JigCommitMovesScalesAndRotatesAsAnswered()
	{
		MText Jig(Point3d start, Point3d at, bool move, bool scale, bool rotate, Jiggler.JigglerAction action, string answers)
		{
			var console = Console.In;
			try
			{
				Console.SetIn(new StringReader(answers));
				var jig = new Jiggler(start, move, scale, rotate) { JigAction = action };
				MText text = AddText(at);
				jig.AddEntity(text);
				foreach (string _ in answers.Split('\n'))
					CadApplication.DocumentManager.MdiActiveDocument.Editor.Drag(jig);
				jig.TransformEntities();
				return text;
			}
			finally
			{
				Console.SetIn(console);
			}
		}

		// The move keeps the picked elevation.
		Assert.Equal("10,0,5", At(Jig(new Point3d(0, 0, 5), new Point3d(0, 0, 5), true, false, true, Jiggler.JigglerAction.JigglerActionMove, "10,0,5").Location));

		// Without positioning the rotation alone turns the part about the start point.
		Assert.Equal("0,1,0", At(Jig(Point3d.Origin, new Point3d(1, 0, 0), false, false, true, Jiggler.JigglerAction.JigglerActionRotate, "90").Location));

		// The scale factor is the number typed, applied about the displacement point after the move.
		Assert.Equal("12,0,0", At(Jig(Point3d.Origin, new Point3d(1, 0, 0), true, true, false, Jiggler.JigglerAction.JigglerActionMove, "10,0,0\nScale\n2").Location));
	}
}
