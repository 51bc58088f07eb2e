/*
 * Reads values through MagiComUtils and BelviLixMgr from a project that each test writes with
 * OpenProject, and the base class clears it after each test. ReadDuct drives the duct prompt by
 * swapping Console.In.
 */
using System;
using System.IO;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MagiCOM;
using Teigha.Geometry;
using Xunit;
using static BelviLix.Plugins.MagiDefines;
using CadApplication = Bricscad.ApplicationServices.Application;

namespace Plugins.Tests.CAD;

/// <summary>
/// Values read from the MEP CAD stand-in's project and from a picked duct.
/// </summary>
[Collection(DrawingCollection.Name)]
public class ProjectAndDuctReadsTests : StandInProject
{
	private readonly MagiComUtils magiCom = MagiComUtils.GetMagiComUtilsInstance();

	/// <summary>
	/// Swaps Console.In so the prompt reads the given text, and restores the old reader even if
	/// ReadDuctData throws.
	/// </summary>
	private static BelviLix.Plugins.Models.Ventilation.DuctData ReadDuct(string input)
	{
		var console = Console.In;
		try
		{
			Console.SetIn(new StringReader(input));
			return BelviLixMgr.ReadDuctData("Test", "Select duct");
		}
		finally
		{
			Console.SetIn(console);
		}
	}

	[Fact]
	public void HyperlinkIsThatOfThePickedPartsProduct()
	{
		OpenProject(
			"/Project/ProductData/Product[0]/Productfamilykey = F1", "/Project/ProductData/Product[0]/Hyperlink = https://example.com/f1",
			"/Project/ProductData/Product[1]/Productfamilykey = F2", "/Project/ProductData/Product[1]/Hyperlink = https://example.com/f2",
			"part 2C0", "/Part/Productfamilykey = F2");

		// The product is matched through the part's Productfamilykey F2, not by its position in
		// the list.
		Assert.Equal("https://example.com/f2", magiCom.GetPartHyperlink("2C0"));
	}

	// The units of the pump's system type are current for its dialog; the application's settings
	// keep the general ones.
	[Fact]
	public void SystemTypeUnitsAreTheCurrentOnes()
	{
		// The general liquid pressure unit is Pa, and the heating system type overrides it with
		// kPa.
		OpenProject(
			"/Project/Units/LiquidPressure/Name = Pa",
			$"/Project/Units/SystemType[0]/ID = {(int)EWA_SystemType.EWA_Hea}",
			"/Project/Units/SystemType[0]/LiquidPressure/ID = 4", "/Project/Units/SystemType[0]/LiquidPressure/Name = kPa");
		var settings = magiCom.ReadPlatformSettings();

		// Only the current settings returned by PlatformSettings.Get change, and the object this
		// call is made on keeps its own units.
		settings.SetSystemTypeSpecificUnits(EWA_SystemType.EWA_Hea);

		Assert.Equal("kPa", PlatformSettings.Get().LiquidPressureUnit.Value);
		// A unit with no system-type override keeps its default.
		Assert.Equal("l/s", PlatformSettings.Get().LiquidFlowUnit.Value);
		Assert.Equal("Pa", settings.LiquidPressureUnit.Value);
	}

	[Fact]
	public void HeatingSystemsCarryTheirFluid()
	{
		OpenProject(
			"/Project/Heating/System[0]/ID = 7", "/Project/Heating/System[0]/Fluid/Density = 998.2", "/Project/Heating/System[0]/Fluid/SpecificHeatCapacity = 4.18",
			"/Project/Heating/System[1]/ID = 8", "/Project/Heating/System[1]/Fluid/Density = 1030");

		var systems = magiCom.GetSystems(MagiComUtils.SystemTypeName.SystemTypePipe);

		Assert.Equal((998.2, 4.18, true), (systems[0].FluidDensity, systems[0].SpecificHeatCapacity, systems[0].ShcValueDefineByBelviLix));
		// System 8 has no specific heat, so the value is 0 and ShcValueDefineByBelviLix is false,
		// while it is true for system 7, which gives one.
		Assert.Equal((1030d, 0d, false), (systems[1].FluidDensity, systems[1].SpecificHeatCapacity, systems[1].ShcValueDefineByBelviLix));
	}

	[Fact]
	public void EscAtTheDuctPromptGivesEmptyDuctData()
	{
		// Empty input ends the prompt like Esc, and the result is still a non-null DuctData with
		// zero flow.
		var ductData = ReadDuct("");

		Assert.NotNull(ductData);
		Assert.Equal(0d, ductData.AirFlowLs);
	}

	// A rectangular duct is written with /Part/Shape/ID 1, as MagiComUtils.CreateDuct writes it.
	[Fact]
	public void DuctSizeAndSoundLevelsAreReadFromThePickedDuct()
	{
		string duct = ACADUtilsTests.AddLine(CadApplication.DocumentManager.MdiActiveDocument.Database, new Point3d(0, 0, 0), new Point3d(0, 4, 0));
		OpenProject("part " + duct, "/Part/Type/Define = EWAPART_DUCT", "/Part/qv_SizingFlow/ls = 300", "/Part/Sound/Lw = 41.6 38.2 35 30 28 25 20 15.4",
			"/Part/Shape/ID = 1", "/Part/Width = 500", "/Part/Height = 300");

		var ductData = ReadDuct(duct + "\n");

		Assert.Equal(300d, ductData.AirFlowLs);
		// Each sound level is rounded to the nearest whole number: 41.6 gives 42, 38.2 gives 38
		// and 15.4 gives 15.
		Assert.Equal("42 38 35 30 28 25 20 15", ductData.SoundsDbInt);
		// Shape ID 1 reads back as DuctType 2, and the size is width and height joined by a
		// semicolon.
		Assert.Equal((2, "500;300"), (ductData.DuctType, ductData.Size));
	}
}
