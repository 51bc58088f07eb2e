/*
 * Exercises ACADUtils against the active drawing: version-to-year mapping, turning UCS points into
 * world points, layer creation and locking, finding and deleting objects by handle, picking
 * handles at a prompt, and importing a DXF file as a block. All tests share one document, so lines
 * added by one test stay in the drawing for the next. Tests that change global state, the UCS or
 * Console.In, put it back in finally blocks. AddLine is the shared helper that other test classes
 * call to draw a line and get its handle.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BelviLix.Plugins.CAD.Utils;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;
using CadApplication = Bricscad.ApplicationServices.Application;

namespace Plugins.Tests.CAD;

/// <summary>
/// Joining the drawing collection makes these tests run one after another with the other tests that
/// use the same active document.
/// </summary>
[Collection(DrawingCollection.Name)]
public class ACADUtilsTests
{
	[Fact]
	public void VersionsGiveTheirReleaseYear()
	{
		Assert.Equal(2000, ACADUtils.VersionToAutoCADYear(15, 1));
		Assert.Equal(2022, ACADUtils.VersionToAutoCADYear(24, 1));
		// A minor version with no year in the table throws instead of giving a fallback year.
		Assert.Throws<ArgumentOutOfRangeException>(() => ACADUtils.VersionToAutoCADYear(24, 9));
		// The stand-in reports version 24.1.
		Assert.Equal(2024, ACADUtils.GetBricsCADYear());
		// The first two version parts are joined with the given separator: 24 and 1 give "24_1".
		Assert.Equal("24_1", ACADUtils.GetCadVersionString(2, '_'));
	}

	[Fact]
	public void UcsPointsAreTransformedToWorld()
	{
		var editor = CadApplication.DocumentManager.MdiActiveDocument.Editor;
		// A UCS turned 90 degrees about Z with its origin at (100, 0, 10).
		editor.CurrentUserCoordinateSystem = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
			new Point3d(100, 0, 10), Vector3d.YAxis, -Vector3d.XAxis, Vector3d.ZAxis);
		// The UCS is reset in finally so that later tests in the shared drawing still work in
		// world coordinates.
		try
		{
			// Mono reads the parameters of every overload when it binds a call, and the other
			// overload takes WPF points: the Teigha one is called through reflection.
			var toWcs = typeof(ACADUtils).GetMethods().First(m => m.Name == nameof(ACADUtils.TransformPointToWCS) && Returns(m, typeof(Point3d)));
			// Worked example: UCS x 5 runs along world Y, giving (0, 5, 0), and UCS z 2 gives (0,
			// 0, 2); adding the origin (100, 0, 10) gives (100, 5, 12).
			Assert.True(new Point3d(100, 5, 12).IsEqualTo((Point3d)toWcs.Invoke(null, new object[] { new Point3d(5, 0, 2) })));
		}
		finally
		{
			editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
		}
	}

	[Fact]
	public void LayerIsCreatedOnceWithTheRgbColour()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		// The transaction is never committed, so disposing it rolls back the new layer and it does
		// not carry over into other tests.
		using (var tr = db.TransactionManager.StartTransaction())
		{
			// The RGB integer is split by bytes: 0xFF8000 gives red 0xFF = 255, green 0x80 = 128
			// and blue 0x00 = 0, as checked below.
			var id = ACADUtils.GetLayer(tr, db, "Cowl Text", 0xFF8000);
			var layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
			Assert.Equal("Cowl Text", layer.Name);
			Assert.Equal(new byte[] { 255, 128, 0 }, new[] { layer.Color.Red, layer.Color.Green, layer.Color.Blue });
			// An existing layer keeps its colour.
			Assert.Equal(id, ACADUtils.GetLayer(tr, db, "Cowl Text", 0x0000FF));
			Assert.Equal(255, layer.Color.Red);
		}
	}

	[Fact]
	public void LayersAreLockedAndUnlockedAndMissingOnesCreated()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		// Locking a name that does not exist yet creates the layer locked, while layer "0" exists
		// in every drawing and is only locked.
		ACADUtils.LockLayer("Locked here");
		ACADUtils.LockLayer("0");
		Assert.True(LayerLocked(db, "Locked here"));
		Assert.True(LayerLocked(db, "0"));
		ACADUtils.UnlockLayer("0");
		// Unlocking a missing name still creates the layer, which is why LayerLocked can then find
		// it and report it as unlocked.
		ACADUtils.UnlockLayer("Never locked");
		Assert.False(LayerLocked(db, "0"));
		Assert.False(LayerLocked(db, "Never locked"));
	}

	[Fact]
	public void ObjectsAreFoundByHandleAndDeleted()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		// The last object id taken before the new lines are drawn is the bound from which
		// GetInstalledObjectHandles collects the later objects.
		var last = ACADUtils.GetLastObjectId();
		string first = AddLine(db, new Point3d(0, 0, 0), new Point3d(10, 0, 0));
		string second = AddLine(db, new Point3d(0, 0, 0), new Point3d(0, 10, 0));

		// Only objects created after that bound are returned, in creation order.
		Assert.Equal(new[] { first, second }, ACADUtils.GetInstalledObjectHandles(last));
		Assert.Equal(second, ACADUtils.GetLastObjectId().Handle.ToString());
		Assert.True(ACADUtils.DeleteObject(first));
		// A second delete of the same handle returns false because the object is already erased.
		Assert.False(ACADUtils.DeleteObject(first));
		// A well-formed handle with no object behind it gives a null id, while text that is not
		// hexadecimal throws.
		Assert.True(ACADUtils.GetObjectId("FFFFF").IsNull);
		Assert.Throws<FormatException>(() => ACADUtils.GetObjectId("not hex"));
	}

	[Fact]
	public void SelectedHandlesAreReadFromThePrompt()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		string line = AddLine(db, new Point3d(0, 0, 0), new Point3d(5, 5, 0));
		var input = Console.In;
		try
		{
			// The input holds one real handle and one handle with no object behind it, and only
			// the real one comes back.
			Console.SetIn(new StringReader(line + " FFFFF\n"));
			// retVal starts as Error so that the assert below shows SelectObjects itself set it to
			// Ok.
			var retVal = SelectObjectsRetVal.Error;
			Assert.Equal(new[] { line }, ACADUtils.SelectObjects("Select", ref retVal).GetHandlesList());
			Assert.Equal(SelectObjectsRetVal.Ok, retVal);

			// End of input cancels.
			Console.SetIn(new StringReader(""));
			Assert.Empty(ACADUtils.SelectObjects("Select", ref retVal, true));
			Assert.Equal(SelectObjectsRetVal.Cancelled, retVal);
		}
		finally
		{
			Console.SetIn(input);
		}
	}

	[Fact]
	public void DxfFileBecomesABlockThatIsInserted()
	{
		// The semicolon in the file name becomes an underscore in the block name, while the space
		// is kept.
		string dxf = Path.Combine(Path.GetTempPath(), "roof inlet;1.dxf");
		// A minimal DXF entities section with one LINE on layer 0 running from (0, 0, 0) to (400,
		// 0, 0).
		File.WriteAllText(dxf, "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0\n20\n0\n30\n0\n11\n400\n21\n0\n31\n0\n0\nENDSEC\n0\nEOF\n");

		string blockHandle = ACADUtils.CreateBlockFromDxf(dxf, out string blockName);
		Assert.Equal("roof inlet_1", blockName);
		Assert.Equal(blockHandle, ACADUtils.FindBlockByName(blockName));
		// A successful import deletes the source DXF file.
		Assert.False(File.Exists(dxf));

		string reference = ACADUtils.InsertBlockToDrawing(new Point3d(1000, 0, 0), blockHandle);
		Assert.Equal(blockName, ACADUtils.GetBlockNameByBlockReferenceHandle(reference));
		// Because the file is gone, a second import returns an empty handle and an empty block
		// name.
		Assert.Equal("", ACADUtils.CreateBlockFromDxf(dxf, out blockName));
		Assert.Equal("", blockName);
	}

	/// <summary>
	/// Appends a line to the current space in its own committed transaction and returns the line's
	/// handle as a hex string.
	/// </summary>
	internal static string AddLine(Database db, Point3d start, Point3d end)
	{
		using var tr = db.TransactionManager.StartTransaction();
		var modelSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
		var line = new Line(start, end);
		modelSpace.AppendEntity(line);
		tr.AddNewlyCreatedDBObject(line, true);
		tr.Commit();
		return line.Handle.ToString();
	}

	/// <summary>
	/// Reading ReturnType can throw FileNotFoundException when the return type's assembly cannot be
	/// loaded, and such methods count as not matching.
	/// </summary>
	private static bool Returns(MethodInfo method, Type type)
	{
		try
		{
			return method.ReturnType == type;
		}
		catch (FileNotFoundException)
		{
			return false;
		}
	}

	private static bool LayerLocked(Database db, string name)
	{
		// A fresh transaction is used so the read sees what the lock and unlock calls left in the
		// database.
		using var tr = db.TransactionManager.StartTransaction();
		var table = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
		return ((LayerTableRecord)tr.GetObject(table[name], OpenMode.ForRead)).IsLocked;
	}
}
