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
