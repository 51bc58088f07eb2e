using System;
using System.IO;
using Xunit;

namespace Plugins.Tests.CAD;

/// <summary>
/// The stand-ins keep one drawing and one MEP CAD project per process: tests that use them run
/// one after another.
/// </summary>
[CollectionDefinition(Name)]
public class DrawingCollection
{
	public const string Name = "BricsCAD drawing";
}

/// <summary>
/// A test over a project of the MEP CAD stand-in that the test writes; the project is closed after
/// each test.
/// </summary>
public abstract class StandInProject : IDisposable
{
	private readonly string projectFile = Path.GetTempFileName();

	public void Dispose()
	{
		new MagiComSrv.BelviLix().setPartAtt("", "/dwg/epjfilename", "");
		File.Delete(projectFile);
	}

	protected void OpenProject(params string[] lines)
	{
		File.WriteAllText(projectFile, string.Join("\n", lines));
		new MagiComSrv.BelviLix().setPartAtt("", "/dwg/epjfilename", projectFile);
	}
}
