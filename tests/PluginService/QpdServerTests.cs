/*
 * Tests the QPD product server wrappers over the product database in TestDatabase.Folder.
 * QpdProductManager lists a manufacturer's families and sizes, reads attributes and parameters,
 * and writes DXF and PNG drawings. QdbServerProductRepository builds the manufacturer and product
 * tree that these lookups rely on. The tests also pin the exception messages of failing calls,
 * which callers see as plain Exception text.
 */
using System;
using System.IO;
using System.Linq;
using MagiQpdSrv;
using Welvidor.GlobalEntities;
using Welvidor.PluginService;
using Welvidor.PluginService.QpdServer;
using Xunit;

namespace Plugins.Tests.PluginService;

public class QpdServerTests
{
	/// <summary>
	/// A size key is its family key with one more semicolon-separated part, here the 1200 hood.
	/// </summary>
	private const string HoodSize = TestDatabase.HoodFamily + ";HOOD-T-1200";
	private const string LampSize = "Ventilation;Brarania_22a;Kitchen;Luminaires;LAMP;LAMP-1200";

	/// <summary>
	/// xUnit creates a new instance for each test, so this check runs before every test and stops
	/// it when the database folder is not set.
	/// </summary>
	public QpdServerTests()
	{
		Assert.NotNull(TestDatabase.Folder);
	}

	[Fact]
	public void ProductManagerFindsTheFamiliesOfItsManufacturerAndTheirSizes()
	{
		var manager = new QpdProductManager("Brarania");
		var families = manager.GetProductFamilies(c => c.Type == ItemType.ProductClass, null);
		// The codes are sorted before comparing, so the check does not depend on the order the
		// manager returns them in.
		Assert.Equal(new[] { "BOX", "Distribution Box", "Extract air grille", "HOOD-T", "Lamp LED" }, families.Select(f => f.ProductCode).OrderBy(c => c));
		Assert.Equal(new[] { "Hood 1200", "Hood 1500" }, manager.GetProductSizes((ProductFamily)families.Single(f => f.ID == TestDatabase.HoodFamily)).Select(s => s.Description));
		// A size key has nothing beneath it, so it yields no sizes.
		Assert.Empty(manager.GetProductSizes(HoodSize));
	}

	[Fact]
	public void RepositoryListsEachMakerOnceAndDropsBranchesWithoutFamilies()
	{
		var repo = new QdbServerProductRepository(TestDatabase.Folder + @"\");
		Assert.Equal(new[] { "Brarania", "Other maker" }, repo.Manufacturers.Select(m => m.Name).OrderBy(n => n));

		var all = repo.Products.GetDescendants(i => i.SubProductItems).ToList();
		Assert.Equal(new[] { "HOOD-T", "HOOD-X" }, all.OfType<ProductFamily>().Where(f => f.ProductCode.StartsWith("HOOD")).Select(i => i.ProductCode).OrderBy(c => c));
		Assert.Contains(all, i => i.Description == "Luminaire" && i.Type == ItemType.Object);
		// A branch holding no families, such as "Nothing yet", is left out of the tree.
		Assert.DoesNotContain(all, i => i.Description == "Nothing yet");

		// Choosing a manufacturer narrows Products to its items, so the other maker's HOOD-X drops
		// out.
		repo.CurrentManufacturer = repo.Manufacturers.Single(m => m.Name == "Brarania");
		Assert.DoesNotContain(repo.Products.GetDescendants(i => i.SubProductItems), i => i.ProductCode == "HOOD-X");
	}

	[Fact]
	public void QAttributeIsReadByDescriptionFromTheProductOrItsFamily()
	{
		var manager = new QpdProductManager("Brarania");
		Assert.Equal("LED 2x18W", manager.GetQattribute(LampSize, "Lamp LED 1200", "Light source"));
		// An unknown description and a known one whose type cannot be read fail with different
		// messages.
		Assert.Equal("Cannot find property with that desc.", Assert.Throws<Exception>(() => manager.GetQattribute(LampSize, "Lamp LED 1200", "Weight")).Message);
		Assert.Equal("Cannot determine property type.", Assert.Throws<Exception>(() => manager.GetQattribute(LampSize, "Lamp LED 1200", "Colour")).Message);
	}

	[Fact]
	public void QModelParametersStreamDxfAndPictureFollowTheGivenParameters()
	{
		var manager = new QpdProductManager("Brarania");
		// The size's defaults come back as NAME=value pairs joined by semicolons; passing only
		// "L=1500;" to the model stream overrides just L.
		Assert.Equal("L=1200;W=900;H=500", manager.GetQpdParams(HoodSize));
		using (var reader = new StreamReader(manager.GetQmodelAsStream(HoodSize, "L=1500;")))
			Assert.Contains("PARAM L 1500", reader.ReadToEnd());

		string dxf = manager.GetDxfFile(HoodSize, "QpdServerTests", "L=1500;W=900;H=500");
		Assert.EndsWith(".dxf", dxf);
		// The returned path uses backslashes, so they are swapped for the platform separator
		// before reading; 1500 must appear as a value on its own line.
		Assert.Contains("\n1500\n", File.ReadAllText(dxf.Replace('\\', Path.DirectorySeparatorChar)));

		using (MemoryStream png = manager.GetPictureAsMemoryStream(HoodSize, "QpdServerTests", "L=1500;", true))
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.ToArray().Take(4));
	}

	[Fact]
	public void DrawingsOfAnUnknownProductOrToAnotherTargetFail()
	{
		var repo = new QdbServerProductRepository(TestDatabase.Folder + @"\");
		Assert.Equal("Cannot create dxf.", Assert.Throws<Exception>(() => new QpdProductManager("Brarania").GetDxfFile("Ventilation;Brarania_22a;NONE", "QpdServerTests", "")).Message);
		Assert.Equal("Cannot create png.", Assert.Throws<Exception>(() => repo.GeneratePicOrCadDrawing<string>("Ventilation;Brarania_22a;NONE", "QpdServerTests", "", true, false)).Message);
		// A byte array is neither a file path nor a memory stream, so the target type itself is
		// refused.
		Assert.Equal("Drawing allowed only to filepath or memorystream", Assert.Throws<Exception>(() => repo.GeneratePicOrCadDrawing<byte[]>(HoodSize, "QpdServerTests", "", true, false)).Message);
	}

	// A temp database that cannot be written stops the exhaust spigot copy with the error.
	[Fact]
	public void ExhaustSpigotCopyFailsWhenTheTempDatabaseCannotBeWritten()
	{
		string ddq = Path.Combine(TestDatabase.Folder, "Magiqpd.ddq");
		// An empty ddq file is enough for the handler to be built, so the failure comes only from
		// the copy.
		File.WriteAllText(ddq, "");
		var handler = new QbaseHandler(ddq, Path.Combine(TestDatabase.Folder, "Brarania_22a.qpd"));
		// The "missing" folder is never created, so the temp database cannot be written there.
		string tempDb = Path.Combine(TestDatabase.Folder, "missing", "spigots.qpd");

		// ThrowsAny also accepts subclasses of IOException, such as a missing-directory error.
		Assert.ThrowsAny<IOException>(() => handler.AddExhaustSpigotToTempDB(tempDb, "HOOD-T-1500", "HOOD", "HOOD-T-1200", "HOOD-T-1200-2"));
	}
}
