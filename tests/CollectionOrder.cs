using System;
using System.Collections.Generic;
using System.Linq;
using Plugins.Tests.CAD;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Plugins.Tests.CollectionOrder", "Plugins.Tests")]

namespace Plugins.Tests;

/// <summary>
/// Runs the test collections one after another by name, the drawing collection last. Under Mono, reaching the MEP CAD
/// COM server (Microsoft.VisualBasic's CreateObject) loads every type in the test folder; CustomerData, with its WPF
/// fields, fails to load then and stays unloadable for the later tests whose models refer to it.
/// </summary>
public class CollectionOrder : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
		testCollections.OrderBy(c => c.DisplayName == DrawingCollection.Name).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
}
