/*
 * Round-trips ImportInfo through SaveToRegistry and GetDefaultsFromRegistry. It checks that saved
 * values come back and that saved systems are matched against the lists passed in. It also checks
 * that unmatched or unsaved choices keep the caller's values.
 */
using System.Collections.Generic;
using Brarania.Application.Model;
using MagiDefines;
using Microsoft.Win32;
using Welvidor.PluginService;
using Xunit;

namespace Plugins.Tests.Brarania;

// The import settings live in the user's registry (under Mono a file-backed one); each test starts
// with none saved.
[Collection("Brarania import settings")]
public class ImportInfoTests
{
	/// <summary>
	/// Deleting this key in the constructor resets the state, and xUnit builds a new instance for
	/// each test.
	/// </summary>
	private const string SettingsKey = "Software\\Brarania\\Brarania\\General\\Settings";

	/// <summary>
	/// Supply1 and Supply2 share ID type, name "Supply" and system type; only the ID and the last
	/// argument differ, which is what the lookup tests tell apart.
	/// </summary>
	private static readonly BelviLixSystem Supply1 = new BelviLixSystem("1", "Supply", EWA_SystemType.MAGI_ST_SUPP, "SA1");
	private static readonly BelviLixSystem Supply2 = new BelviLixSystem("2", "Supply", EWA_SystemType.MAGI_ST_SUPP, "SA2");
	private static readonly BelviLixSystem Extract1 = new BelviLixSystem("3", "Extract", EWA_SystemType.MAGI_ST_EXT, "EA1");

	public ImportInfoTests()
	{
		// Passing false means no exception when the key does not exist yet.
		Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
	}

	[Fact]
	public void SavedSettingsAreTheNextImportsDefaultsWithTheSystemsFoundByTitle()
	{
		// The fractional height checks that a non-integer value survives the round trip.
		new ImportInfo { InstallationHeight_mm = 2100.5, LowestEdge_mm = 1900, UserCode = "K1", supplySystem = Supply2, extractSystem = Extract1 }.SaveToRegistry();

		var info = new ImportInfo();
		// Supply2 (ID 2, SA2) was saved; the list offers Supply1 (SA1) and a new system with ID 9
		// and SA2. ID 9 is returned, so the match goes by SA2, not by ID or by the shared name.
		info.GetDefaultsFromRegistry(new List<BelviLixSystem> { Supply1, new BelviLixSystem("9", "Supply", EWA_SystemType.MAGI_ST_SUPP, "SA2") }, new List<BelviLixSystem> { Extract1 });
		Assert.Equal(2100.5, info.InstallationHeight_mm);
		Assert.Equal(1900, info.LowestEdge_mm);
		Assert.Equal("K1", info.UserCode);
		Assert.Equal("9", info.supplySystem.ID);
		// Same, not Equal: the restored system is the instance from the given list.
		Assert.Same(Extract1, info.extractSystem);
	}

	[Fact]
	public void WithNothingSavedOrASystemGoneTheCurrentChoicesStay()
	{
		var info = new ImportInfo { InstallationHeight_mm = 5, supplySystem = Supply1 };
		info.GetDefaultsFromRegistry(new List<BelviLixSystem> { Supply2 }, new List<BelviLixSystem>());
		// With nothing saved, the height 5 is still overwritten with 0, while the supply system,
		// absent from the list, keeps its value.
		Assert.Equal(0, info.InstallationHeight_mm);
		Assert.Same(Supply1, info.supplySystem);

		// A save without an extract system still keeps what it wrote before that.
		new ImportInfo { UserCode = "K2", supplySystem = Supply2 }.SaveToRegistry();
		info = new ImportInfo { extractSystem = Extract1 };
		info.GetDefaultsFromRegistry(new List<BelviLixSystem> { Supply1, Supply2 }, new List<BelviLixSystem> { Extract1 });
		Assert.Equal("K2", info.UserCode);
		Assert.Same(Supply2, info.supplySystem);
		// The preset extract system survives a load after a save that had none.
		Assert.Same(Extract1, info.extractSystem);
	}
}
