/*
 * Tests the hood build data. AddHole places holes into the four slots Hole1 to Hole4, and holes
 * are counted and split into round and rectangular ones. DeepClone copies the length, holes and
 * side flags independently, and the material IDs fall back to defaults. Read feeds JSON through
 * DataContractJsonSerializer to show which defaults hold when saved data lacks a field.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Brarania.BusinessLayerEntities;
using Welvidor.IRTParams;
using Xunit;

namespace Plugins.Tests.Entities;

// QPDProduct and all products derived from it hold WPF Point3D/Vector3D values, which Mono cannot
// load; these tests reach the hood's build data, which does not.
public class HoodBuildInfoTests
{
	[Fact]
	public void HolesFillTheFirstFreeSlotAndAFullHoodDropsMore()
	{
		var info = new HoodBuildInfo();
		info.AddHole(new Hole { PosX = 200, PosY = 25, Length = 200, Width = 30 });
		info.AddHole(new Hole { Length = 100 });   // no width: not a hole, its slot stays free
		// The slot left empty by the hole without width takes this hole, so it lands in Hole2.
		info.AddHole(new Hole { PosX = 50, Diameter = 125 });
		Assert.Equal(200, info.Hole1.PosX);
		Assert.Equal(125, info.Hole2.Diameter);
		Assert.False(info.Hole3.IsValid());

		info.AddHole(new Hole { Diameter = 100 });
		info.AddHole(new Hole { Length = 10, Width = 10 });
		// Slots 3 and 4 take the two holes before this one; with all four slots full, this hole is
		// dropped, so diameter 300 appears in no slot.
		info.AddHole(new Hole { Diameter = 300 });
		Assert.Equal(4, info.CountHoles());
		Assert.Equal(10, info.Hole4.Length);
		Assert.DoesNotContain(300.0, new[] { info.Hole1.Diameter, info.Hole2.Diameter, info.Hole3.Diameter, info.Hole4.Diameter });
	}

	[Fact]
	public void HolesWithADiameterBelowTenThousandthsAreRectangular()
	{
		var info = new HoodBuildInfo();
		info.AddHole(new Hole { Diameter = 0.010 });
		info.AddHole(new Hole { Diameter = 0.009, Length = 20, Width = 20 });
		info.AddHole(new Hole { Length = 20, Width = 30 });
		Assert.Equal(3, info.CountHoles());
		// Diameter 0.010 counts as round; 0.009 with a length and width counts as rectangular, as
		// does the hole with no diameter, giving 3 holes of which 2 are rectangular.
		Assert.Equal(2, info.CountRectangleHoles());

		// Overwriting a slot with an empty Hole makes it invalid, so the count drops to 2.
		info.Hole1 = new Hole();
		Assert.Equal(2, info.CountHoles());
	}

	[Fact]
	public void DeepCloneGivesAnIndependentCopy()
	{
		// Length holds 2400 mm; the copy still reports 2.4 m after the original is set to 1000 mm.
		var info = new HoodBuildInfo { Length = new Length(2400, LengthUnits.Millimeters, new Text()), MaterialID = "2" };
		info.AddHole(new Hole { Diameter = 125 });
		info.LeftSide.hasJackect = true;

		HoodBuildInfo copy = Utils.DeepClone(info);
		info.Length.SetValue(1000m, LengthUnits.Millimeters);
		info.Hole1.Diameter = 160;
		info.LeftSide.hasJackect = false;

		Assert.Equal(2.4m, copy.Length.GetValue(LengthUnits.Meters));
		Assert.Equal(125, copy.Hole1.Diameter);
		Assert.True(copy.LeftSide.hasJackect);
		Assert.Equal("2", copy.MaterialID);
	}

	[Fact]
	public void ReadingSavedDataRestoresDefaultsForWhatTheDataLacks()
	{
		// With no fields in the data, the material IDs read as 1, 82 and 69, the top side is
		// present and no holes count.
		HoodBuildInfo empty = Read("{}");
		Assert.Equal("1", empty.MaterialID);
		Assert.Equal("82", empty.MaterialForSidesID);
		Assert.Equal("69", empty.MaterialForRoofID);
		Assert.True(empty.Top.hasSide);
		Assert.Equal(0, empty.CountHoles());

		// The fields are read directly, so a null stored in the data stays null.
		Assert.Null(Read("{\"mMaterialID\":null,\"Hole2\":{\"Diameter\":125}}").MaterialID);
		// A hole in Hole2 alone counts, so counting does not need Hole1 filled.
		Assert.Equal(1, Read("{\"Hole2\":{\"Diameter\":125}}").CountHoles());
	}

	[Fact]
	public void MaterialsFallBackToTheirDefaultsOnlyForNull()
	{
		// Only null gives the default; an empty string is kept as it is.
		var info = new HoodBuildInfo { MaterialID = null, MaterialForSidesID = "", MaterialForRoofID = "82" };
		Assert.Equal("1", info.MaterialID);
		Assert.Equal("", info.MaterialForSidesID);
		Assert.Equal("82", info.MaterialForRoofID);
		info.MaterialForRoofID = null;
		Assert.Equal("69", info.MaterialForRoofID);
	}

	/// <summary>
	/// Reads the JSON as saved hood build data with the data contract JSON serializer, the path
	/// whose defaults the tests above check.
	/// </summary>
	private static HoodBuildInfo Read(string json)
	{
		using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
		return (HoodBuildInfo)new DataContractJsonSerializer(typeof(HoodBuildInfo)).ReadObject(stream);
	}
}
