using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelviLix.Plugins;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.CAD.Device;
using BelviLix.Plugins.CAD.Hood;
using BelviLix.Plugins.CAD.Piping;
using BelviLix.Plugins.CAD.Shunt;
using BelviLix.Plugins.CAD.Ventilation;
using Bricscad.ApplicationServices;
using Teigha.Geometry;
using Xunit;
using CadApplication = Bricscad.ApplicationServices.Application;

namespace Plugins.Tests.CAD;

/// <summary>
/// The BelviLix.Plugins.CAD applications and the shunt circuit reads.
/// </summary>
public partial class CADServicesTests
{
	// The primary circuit takes the chosen system's temperatures; the secondary one the picked
	// pipes' systems (a return pipe of the same system leaves one system) and the supply pipe's
	// flow and pressure drop; the primary pressure is the outermost supply pipe's total pressure
	// less the return pipe's. A pick that is no pipe of the systems asks again; cancelling gives
	// null.
	[Fact]
	public void CircuitsAreReadFromTheChosenSystemAndThePickedPipes()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		string[] parts = Enumerable.Range(0, 5).Select(i => ACADUtilsTests.AddLine(db, new Point3d(i, 0, 0), new Point3d(i, 5, 0))).ToArray();
		OpenProject(
			"part " + parts[0], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 31", "/Part/qv_SizingFlow/ls = 0.5", "/Part/ptot_SizingFlow/pa = 12000",
			"part " + parts[1], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 31",
			"part " + parts[2], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 21", "/Part/ptot_SizingFlow/pa = 30000",
			"part " + parts[3], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 21", "/Part/ptot_SizingFlow/pa = 8000",
			"part " + parts[4], "/Part/Type/Name = Valve", "/Part/System/ID = 31");
		var systems = new List<BelviLixProjectSystem>
		{
			new BelviLixProjectSystem { ID = "21", Temp1 = 70, Temp2 = 40 },
			new BelviLixProjectSystem { ID = "31", Temp1 = 45, Temp2 = 35 }
		};
		var service = new ShuntCADService();

		var primary = service.ReadPrimaryCircuitDataFromSystem(systems, null, new List<string> { "21" });
		Assert.Equal(("21", null, "70", "40"), (primary.SystemId1, primary.SystemId2, primary.TempSupply, primary.TempReturn));

		var input = Console.In;
		try
		{
			Console.SetIn(new StringReader(string.Join("\n", parts[4], parts[0], parts[1], parts[2], parts[3]) + "\n"));
			var secondary = service.ReadSecCircuitPipeData(systems, null);
			Assert.Equal(("31", null, "45", "35"), (secondary.SystemId1, secondary.SystemId2, secondary.TempSupply, secondary.TempReturn));
			Assert.Equal((0.5, 12000d), (secondary.Flow_ls, secondary.PressureDrop_pa));
			Assert.Equal(22000, service.ReadPrimCircuitPipeData(systems));

			Console.SetIn(new StringReader(parts[2] + "\n"));
			Assert.Null(service.ReadPrimCircuitPipeData(systems));
			Assert.Null(service.ReadSecCircuitPipeData(systems, null));
		}
		finally
		{
			Console.SetIn(input);
		}
	}

	// Each application reads the platform settings again when a drawing becomes active. The
	// stand-in keeps one drawing and never raises the event, so it is raised here.
	[Fact]
	public void ApplicationsReadThePlatformSettingsOfTheActivatedDrawing()
	{
		OpenProject("/Project/Units/LiquidFlow/Name = l/s");
		var applications = new BasePluginApplication[]
		{
			new VentilationCADApplication("Ventilation"), new HoodCADApplication("Hood"), new CADDevicePluginApplication("Device"),
			new ShuntCADApplication("Shunt"), new PipingCADApplication("Piping")
		};
		OpenProject("/Project/Units/LiquidFlow/Name = m3/h");

		var manager = CadApplication.DocumentManager;
		var activated = (Delegate)typeof(DocumentCollection).GetField("DocumentActivated", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
		activated.DynamicInvoke(manager, Activator.CreateInstance(typeof(DocumentCollectionEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { manager.MdiActiveDocument }, null));

		Assert.All(applications, application => Assert.Equal("m3/h", application.PlatformSettings.LiquidFlowUnit.Value));
	}
}
