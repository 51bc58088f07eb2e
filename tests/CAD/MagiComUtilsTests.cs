/*
 * Tests MagiComUtils against the MEP CAD COM server over a project text file. The constructor
 * writes two duct systems, the air-flow unit and the attributes of part 1A3, then points the
 * server at that file through the /dwg/epjfilename attribute. Dispose clears that attribute and
 * deletes the file, so each test starts from the same project. The parts-and-connections test and
 * the QModel test create their own parts on the server and read back what MagiComUtils derived
 * from them.
 */
using System;
using System.IO;
using System.Linq;
using BelviLix.Plugins.MagiCOM;
using Xunit;

namespace Plugins.Tests.CAD;

[Collection(DrawingCollection.Name)]
public class MagiComUtilsTests : IDisposable
{
	/// <summary>
	/// Each test instance gets its own temporary project file.
	/// </summary>
	private readonly string projectFile = Path.GetTempFileName();
	private readonly MagiComUtils magiCom = MagiComUtils.GetMagiComUtilsInstance();

	public MagiComUtilsTests()
	{
		// The project format is one "path = value" line per attribute, and a "part <handle>" line
		// starts the attributes of that part.
		File.WriteAllText(projectFile, string.Join("\n",
			"/Project/DuctWork/System[0]/ID = 11",
			"/Project/DuctWork/System[0]/Name = Supply 1",
			"/Project/DuctWork/System[0]/Type/ID = 0",
			"/Project/DuctWork/System[1]/ID = 12",
			"/Project/DuctWork/System[1]/Name = Exhaust 1",
			"/Project/DuctWork/System[1]/Type/ID = 2",
			"/Project/Units/AirFlow/ID = 3",
			"/Project/Units/AirFlow/Name = m3/h",
			"part 1A3",
			"/Part/Type/Define = EWAPART_DUCT",
			"/Part/qv_SizingFlow/ls = 125.5",
			"/Part/System/Type/ID = 2"));
		// Setting the drawing's project file name is what loads the project for the calls below.
		new MagiComSrv.BelviLix().setPartAtt("", "/dwg/epjfilename", projectFile);
	}

	public void Dispose()
	{
		// An empty project file name unloads the project again.
		new MagiComSrv.BelviLix().setPartAtt("", "/dwg/epjfilename", "");
		File.Delete(projectFile);
	}

	[Fact]
	public void ApplicationCountsAsLoadedOnlyWithItsVersionAndAProject()
	{
		Assert.True(magiCom.IsBelviLixAndProjectLoaded(20220000, false));
		// The second version value fails the check even with a project loaded.
		Assert.False(magiCom.IsBelviLixLoaded(20990000));
		new MagiComSrv.BelviLix().setPartAtt("", "/dwg/epjfilename", "");
		// With the project unloaded, the version that passed above no longer counts as loaded.
		Assert.False(magiCom.IsBelviLixLoaded(20220000));
	}

	[Fact]
	public void PartAttributesAreReadAndWritten()
	{
		// Attribute paths match without regard to case: the lowercase path reads the value written
		// as /Part/qv_SizingFlow/ls.
		Assert.Equal(125.5, magiCom.GetPartAttribute<double>("1A3", "/part/qv_sizingflow/ls"));
		// The stored ID 2 is read as the EXHAUST_TYPE member, and the third argument is only the
		// fallback.
		Assert.Equal(BelviLix.Plugins.MagiDefines.EWA_SystemType.EXHAUST_TYPE, magiCom.GetPartAttribute("1A3", "/Part/System/Type/ID", BelviLix.Plugins.MagiDefines.EWA_SystemType.EWAT_UNKNOWN));
		Assert.True(magiCom.IsPartOfType("1A3", "EWAPART_DUCT"));

		magiCom.SetPartAttribute("1A3", "/part/dp_set/pa", 12.25);
		// An int written here comes back as the string "2" when read as text below.
		magiCom.SetPartAttribute<int>("1A3", "/part/geometry/symbol/scalemode/id", 2);
		Assert.Equal(12.25, magiCom.GetPartAttribute<double>("1A3", "/Part/dp_set/Pa"));
		Assert.Equal("2", magiCom.GetPartAttribute<string>("1A3", "/part/geometry/symbol/scalemode/id"));

		// A missing attribute or part gives the default.
		Assert.Equal(-1d, magiCom.GetPartAttribute("1A3", "/part/p_SizingFlow/Pa", -1d));
		// An unknown part gives the type's default, which is null for string.
		Assert.Null(magiCom.GetPartAttribute<string>("FFFF", "/part/type/define"));
	}

	[Fact]
	public void ProjectSystemsAndUnitsAreRead()
	{
		var systems = magiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeDuct);
		Assert.Equal(new[] { "11", "12" }, systems.Select(s => s.ID));
		// Index is the position in the project's System list, not the system ID.
		Assert.Equal(new[] { 0, 1 }, systems.Select(s => s.Index));
		Assert.Equal(BelviLix.Plugins.MagiDefines.EWA_SystemType.EXHAUST_TYPE, systems[1].SystemTypeID);
		Assert.Equal("Exhaust 1", systems[1].Name);
		// A project with no sewer systems gives an empty list, not null.
		Assert.Empty(magiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypeSewer));

		var settings = magiCom.ReadPlatformSettings();
		Assert.Equal("m3/h", settings.AirFlowUnit.Value);
		// The project sets no liquid-flow unit, so l/s is the default.
		Assert.Equal("l/s", settings.LiquidFlowUnit.Value);
		Assert.Equal("24.1", settings.PlatformVersion);
	}

	[Fact]
	public void PackageAndConnectedPartsAreFound()
	{
		var server = new MagiComSrv.BelviLix();
		// The server returns each new part's handle through the out parameter, and the stub and
		// duct are chained to the previous part through ConnectedTo.
		server.createPart("<CreatePart><Part><Type><Define>EWAPART_SUPPLY</Define></Type><Position><WCS>0 0 0</WCS></Position></Part></CreatePart>", out string main);
		server.createPart("<CreatePart><Part><Position><WCS>1 0 0</WCS></Position><Connection><ConnectedTo>" + main + "</ConnectedTo><Position><WCS>1 0 0</WCS></Position></Connection></Part></CreatePart>", out string stub);
		server.createPart($"<CreatePart><Part><Type><Define>EWAPART_DUCT</Define></Type><Connection><ConnectedTo>{stub}</ConnectedTo><Position><WCS>2 0 0</WCS></Position></Connection></Part></CreatePart>", out string duct);

		// The package is made of the main part and the stub, joined into one space-separated
		// handle list.
		magiCom.CreateProductPackage(main, new BelviLix.Plugins.CAD.AcadHandlesList(main + " " + stub), "All", "Show", "All");

		// The package part list leaves out the main part itself.
		Assert.Equal(new[] { stub }, magiCom.GetPackagePartList(main));
		Assert.Equal(new[] { stub }, magiCom.GetAllConnectedParts(main, false));
		// With true the result is the duct beyond the stub, and the package member stub is left
		// out.
		Assert.Equal(new[] { duct }, magiCom.GetAllConnectedParts(main, true));
		magiCom.ErasePart(stub);
		// Once the stub is erased, the main part has no connections left.
		Assert.Empty(magiCom.GetAllConnectedParts(main, false));
	}

	// A placed product's ports become its connections, sized where the plug-ins read them
	// (VentilationCADService's info text; GetPartConnectionData reads the same paths but holds WPF
	// points, which Mono cannot load): /part/connection[i]/ductsize, shape 0 round, 1 rectangular.
	[Fact]
	public void ConnectionsCarryTheShapeAndSizeOfTheirPorts()
	{
		new MagiComSrv.BelviLix().createPart("<CreatePart><Part><Position><WCS>0 0 0</WCS></Position></Part></CreatePart>", out string cowl);
		// Each PORT line becomes one connection in order: the first comes out round with diameter
		// 315, the second rectangular at 400 by 200.
		var model = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(string.Join("\n",
			"QMODEL 1",
			"PORT 1 DUCT 0 0 0 0 0 -1 1 0 0 1 315",
			"PORT 2 DUCT 0 0 500 0 0 1 1 0 0 2 400 200")));

		magiCom.SetGeometryForCustomObject_QModel(cowl, model, "");

		Assert.Equal((0, 315), (magiCom.GetPartAttribute<int>(cowl, "/part/connection[0]/ductsize/shape/id"), magiCom.GetPartAttribute<int>(cowl, "/part/connection[0]/ductsize/diameter")));
		Assert.Equal((1, 400, 200), (magiCom.GetPartAttribute<int>(cowl, "/Part/Connection[1]/DuctSize/Shape/ID"),
			magiCom.GetPartAttribute<int>(cowl, "/Part/Connection[1]/DuctSize/Width"), magiCom.GetPartAttribute<int>(cowl, "/Part/Connection[1]/DuctSize/Height")));
	}
}
