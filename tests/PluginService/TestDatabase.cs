/*
 * Writes two QPD product database files into a fresh temporary folder on first use and points the
 * WELVIDOR_DATABASE_DIRECTORY environment variable at that folder. The first file has hood,
 * grille, luminaire, part and empty classes plus one Q-model record. The second has one more hood
 * family under the same discipline, group and class.
 */
using System;
using System.IO;

namespace Plugins.Tests.PluginService;

// The product search server and QpdProductManager's product cache are process-wide, so every test
// uses this one database folder, made once: Brarania's database and another maker's.
public static class TestDatabase
{
	/// <summary>
	/// Lazy runs Create once, on the first read of Folder, and every later read returns the same
	/// path.
	/// </summary>
	private static readonly Lazy<string> folder = new Lazy<string>(Create);

	public static string Folder => folder.Value;

	/// <summary>
	/// Path to the first file's hood family as discipline, database file name, group, class and
	/// family.
	/// </summary>
	public const string HoodFamily = "Ventilation;Brarania_22a;Kitchen;Hoods;HOOD";

	private static string Create()
	{
		// A new GUID name keeps separate test runs from sharing a folder.
		string dir = Path.Combine(Path.GetTempPath(), "qpd-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "Brarania_22a.qpd"), @"QPD 1
database Brarania
pc PtHousing
discipline Ventilation | Ventilation
group Kitchen | Kitchen ventilation
class Hoods | AED | Ventilation hoods
  pc VentilationHood
  family HOOD | HOOD-T | Kitchen hood
    qmodel HOODBOX
    params H=500
    size HOOD-T-1200 | HOOD-T-1200 | Hood 1200
    size HOOD-T-1500 | HOOD-T-1500 | Hood 1500
  family BOX | BOX | Box obstacle
    size BOX-300 | BOX-300 | Box 300
class Grilles | AED | Extract grilles
  pc GrilleGroup
  family EAG | Extract air grille | Grille
    size EAG-100 | EAG-100 | Grille 100
class Luminaires | AED | Luminaire
  family LAMP | Lamp LED | Lamp
    prop Light source = LED 2x18W
    prop Colour =
    size LAMP-1200 | Lamp LED 1200 | Lamp 1200
class Parts | AED | Other ductwork part
  family DBOX | Distribution Box | Box for cables
    size DBOX-4 | Distribution Box 4 | 4 groups
class Empty | AED | Nothing yet
record QMD | HOODBOX
  attachment
QMODEL 1
PARAM L 1200
PARAM W 900
PARAM H 400
BOX 0 0 0 L W H
end
");
		File.WriteAllText(Path.Combine(dir, "Other_maker.qpd"), @"QPD 1
database Other maker
pc PtHousing
discipline Ventilation | Ventilation
group Kitchen | Kitchen ventilation
class Hoods | AED | Ventilation hoods
  pc VentilationHood
  family HOOD | HOOD-X | Other hood
    size HOOD-X-900 | HOOD-X-900 | Hood 900
");
		// The variable is set for the whole process, so every later test sees this folder.
		Environment.SetEnvironmentVariable("WELVIDOR_DATABASE_DIRECTORY", dir);
		return dir;
	}
}
