/*
 * Checks that AcadHandlesList splits text at runs of spaces and tabs, drops empty entries, appends
 * both other lists and strings, and joins handles with single spaces. It also checks that
 * IsRealAcadHandle rejects "0", blank text and null.
 */
using System.Collections.Generic;
using BelviLix.Plugins.CAD;
using Xunit;

namespace Plugins.Tests.CAD;

public class AcadHandlesListTests
{
	[Fact]
	public void HandlesAreSplitAtBlanksAndJoinedWithOne()
	{
		var handles = new AcadHandlesList(" 1A3  1B0\t2C ");
		// The empty string in the list is dropped rather than stored as a handle.
		handles.Add(new AcadHandlesList(new List<string> { "4D", "" }));
		handles.Add("5E 6F");

		Assert.Equal(new[] { "1A3", "1B0", "2C", "4D", "5E", "6F" }, handles.GetHandlesList());
		Assert.Equal("1A3 1B0 2C 4D 5E 6F", handles.ToString());
		Assert.Empty(new AcadHandlesList(""));
		Assert.Empty(new AcadHandlesList((string)null));
	}

	[Theory]
	[InlineData("1A3", true)]
	[InlineData("0", false)]
	[InlineData(" ", false)]
	[InlineData(null, false)]
	public void OnlyNonNullHandlesAreReal(string handle, bool real)
	{
		Assert.Equal(real, AcadHandlesList.IsRealAcadHandle(handle));
	}
}
