using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins;
using BelviLix.Plugins.CAD.ACAD;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.CAD.Piping;
using BelviLix.Plugins.CAD.Shunt;
using BelviLix.Plugins.CAD.Utils;
using BelviLix.Plugins.CAD.Ventilation;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using Teigha.Geometry;
using Xunit;
using CadApplication = Bricscad.ApplicationServices.Application;

namespace Plugins.Tests.CAD;

/// <summary>
/// The BelviLix.Plugins.CAD services over a project of the MEP CAD stand-in that each test writes.
/// </summary>
[Collection(DrawingCollection.Name)]
public partial class CADServicesTests : StandInProject
{
	[Fact]
	public void VentilationSystemsAreSplitByTheirType()
	{
		OpenProject(
			"/Project/DuctWork/System[0]/ID = 1", "/Project/DuctWork/System[0]/Type/ID = 0",
			"/Project/DuctWork/System[1]/ID = 2", "/Project/DuctWork/System[1]/Type/ID = 1",
			"/Project/DuctWork/System[2]/ID = 3", "/Project/DuctWork/System[2]/Type/ID = 2",
			"/Project/DuctWork/System[3]/ID = 4", "/Project/DuctWork/System[3]/Type/ID = 3",
			"/Project/DuctWork/System[4]/ID = 5", "/Project/DuctWork/System[4]/Type/ID = 0",
			"/Project/Sewer/System[0]/ID = 6", "/Project/Heating/System[0]/ID = 7");

		Assert.Equal(new[] { "1", "2", "3", "4", "5" }, CADSystemsService.GetVentilationSystems().Select(s => s.ID));
		Assert.Equal(new[] { "1", "5" }, CADSystemsService.GetVentilationSupplySystems().Select(s => s.ID));
		Assert.Equal(new[] { "2" }, CADSystemsService.GetVentilationExtractSystems().Select(s => s.ID));
		Assert.Equal(new[] { "3" }, CADSystemsService.GetVentilationExhaustSystems().Select(s => s.ID));
		Assert.Equal(new[] { "4" }, CADSystemsService.GetVentilationOutdoorSupplySystems().Select(s => s.ID));
		Assert.Equal(new[] { "6" }, CADSystemsService.GetDrainageSystems().Select(s => s.ID));
		Assert.Equal(new[] { "7" }, CADSystemsService.GetPipingHeatingAndCoolingSystems().Select(s => s.ID));
		Assert.Empty(CADSystemsService.GetWaterSystems());
	}

	// Only pipes and open ends count, each system once; a pick that matches no system still
	// counts as a selection.
	[Fact]
	public void PickedPipesGiveTheirSystemsOnce()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		string[] parts = Enumerable.Range(0, 4).Select(i => ACADUtilsTests.AddLine(db, new Point3d(i, 0, 0), new Point3d(i, 5, 0))).ToArray();
		OpenProject(
			"/Project/Heating/System[0]/ID = 21", "/Project/Heating/System[1]/ID = 22", "/Project/Heating/System[2]/ID = 23",
			"part " + parts[0], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 21",
			"part " + parts[1], "/Part/Type/Name = Heating Pipe", "/Part/System/ID = 21",
			"part " + parts[2], "/Part/Type/Name = Open end", "/Part/System/ID = 22",
			"part " + parts[3], "/Part/Type/Name = Valve", "/Part/System/ID = 23");
		var input = Console.In;
		try
		{
			var service = new PipingCADService();
			Console.SetIn(new StringReader(string.Join(" ", parts) + "\n"));
			Assert.True(service.SelectHeatingAndCoolingPipes(out var systems));
			Assert.Equal(new[] { "21", "22" }, systems.Select(s => s.ID));

			Console.SetIn(new StringReader(parts[3] + "\n"));
			Assert.True(service.SelectHeatingAndCoolingPipes(out systems));
			Assert.Empty(systems);

			// End of input cancels the pick.
			Console.SetIn(new StringReader(""));
			Assert.False(service.SelectHeatingAndCoolingPipes(out systems));
		}
		finally
		{
			Console.SetIn(input);
		}
	}

	// Temperatures come from the circuits' systems (a system without a return system gives its
	// own return temperature), the secondary flow and pressure drop from the secondary supply
	// stub of the drawn unit, and the primary flow follows from them.
	[Fact]
	public void ShuntDataIsReadFromItsSystemsAndTheDrawing()
	{
		OpenProject(
			"part 2A0", "/Part/Package/PartList = 2A0 2A1 2A2 2A3",
			"part 2A2", "/Part/qv_SizingFlow/ls = 0.5", "/Part/ptot_SizingFlow/pa = 12000");
		var systems = new List<BelviLixProjectSystem>
		{
			new BelviLixProjectSystem { ID = "21", Temp1 = 70, Temp2 = 40 },
			new BelviLixProjectSystem { ID = "31", Temp1 = 45 },
			new BelviLixProjectSystem { ID = "32", Temp1 = 35 }
		};
		var shunt = new Shunt
		{
			Handle = "2A0",
			PrimCircuit = new PrimaryCircuit { SystemId1 = "21" },
			SecCircuit = new SecondaryCircuit { SystemId1 = "31", SystemId2 = "32" }
		};
		var service = new ShuntCADService();

		service.UpdateShuntData(ref shunt, systems, null);

		Assert.Equal(("70", "40"), (shunt.PrimCircuit.TempSupply, shunt.PrimCircuit.TempReturn));
		Assert.Equal(("45", "35"), (shunt.SecCircuit.TempSupply, shunt.SecCircuit.TempReturn));
		Assert.Equal((0.5, 12000d), (shunt.SecCircuit.Flow_ls, shunt.SecCircuit.PressureDrop_pa));
		Assert.Equal(0.5 * 10 / 35, shunt.PrimCircuit.Flow_ls, 6);

		service.UpdateShuntPressureReq(ref shunt, 25000);
		service.UpdateShuntPressureReq(ref shunt, null);
		Assert.Equal(25000, shunt.PrimCircuit.DrivingPressure_Pa);
	}

	// The settings shared by several rooms are those all of them have with the same value.
	[Fact]
	public void RoomSettingsKeepOnlyWhatAllRoomsShare()
	{
		RoomSettings Room(params (string, string)[] settings) =>
			new RoomSettings { Settings = settings.Select(s => new KeyValueItem { Item = s.Item1, Value = s.Item2 }).ToList() };

		var shared = new RoomSettings().Validate(new List<RoomSettings>
		{
			Room(("height", "2700"), ("type", "office"), ("flow", "30")),
			Room(("type", "office"), ("height", "2700"), ("flow", "40")),
			Room(("height", "2700"), ("type", "office"))
		});

		Assert.Equal(new[] { "height", "type" }, shared.Settings.Select(s => s.Item));
		Assert.Empty(new RoomSettings().Validate(new List<RoomSettings>()).Settings);
	}

	// A database-connected insert takes the parts drawn after the object that was last before the
	// install and carry the key of any of the device's variants.
	[Fact]
	public void InsertedPartsAreThoseAfterTheLastObjectOfAnyVariant()
	{
		var db = CadApplication.DocumentManager.MdiActiveDocument.Database;
		string earlier = ACADUtilsTests.AddLine(db, new Point3d(0, 0, 0), new Point3d(1, 0, 0));
		var last = ACADUtils.GetLastObjectId();
		string inserted = ACADUtilsTests.AddLine(db, new Point3d(0, 1, 0), new Point3d(1, 1, 0));
		OpenProject("part " + earlier, "/Part/Productkey = V1", "part " + inserted, "/Part/Productkey = V2");
		var device = new AirDevice { Variants = new List<AirDeviceVariant> { new AirDeviceVariant { ID = "V1" }, new AirDeviceVariant { ID = "V2" } } };

		Assert.Equal(new[] { inserted }, new VentilationCADService().GetHandlesOfInsertedProductVariants(device, last));
	}
}
