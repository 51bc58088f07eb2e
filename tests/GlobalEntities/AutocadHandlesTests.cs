/*
 * Checks that AutocadHandles splits a space-separated string into handles, ignoring extra spaces,
 * takes further handles through Add and writes them back joined by single spaces. It also checks
 * that an empty string gives no handles and an empty string back.
 */
using Welvidor.GlobalEntities.Client.DataStructures;
using Xunit;

namespace Plugins.Tests.GlobalEntities;

public class AutocadHandlesTests
{
	[Fact]
	public void SpaceSeparatedHandlesAreReadAndWrittenBack()
	{
		var handles = new AutocadHandles("  2A3 1F  4B0 ");
		handles.Add("C1");
		Assert.Equal(new[] { "2A3", "1F", "4B0", "C1" }, handles.GetHandlesList());
		Assert.Equal("2A3 1F 4B0 C1", handles.GetAcadHandlesString());
		Assert.Equal(4, System.Linq.Enumerable.Count(handles));

		Assert.Empty(new AutocadHandles(""));
		Assert.Equal("", new AutocadHandles("").GetAcadHandlesString());
	}
}
