/*
 * Tests MinMaxValidationRule's bounds, tolerance and error texts. It also tests
 * DataGridSortComparer, which sorts an ArrayList of rows by a property named as a string, in
 * either direction.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using BrivoLin.Utils;
using Xunit;

namespace Plugins.Tests.BrivoLin
{
    public class UtilsTests
    {
        [Fact]
        public void MinMaxValidationRule_ChecksRangeWithTolerance()
        {
            var rule = new MinMaxValidationRule(1, 5);
            string error;

            Assert.True(rule.Validate(3, out error));
            // On success the error is an empty string, not null.
            Assert.Equal(string.Empty, error);
            // 5.000001 passes despite max 5 because of a small tolerance; 5.1 lies outside it.
            Assert.True(rule.Validate(5.000001, out error));
            Assert.False(rule.Validate(5.1, out error));
            Assert.Equal("1 ... 5", error);
            Assert.False(rule.Validate(0.9, out error));
        }

        [Fact]
        public void MinMaxValidationRule_OpenAndExactRanges()
        {
            string error;

            // The one-argument constructor sets only a minimum: 1e300 passes and the error text
            // has no upper bound.
            var open = new MinMaxValidationRule(2);
            Assert.True(open.Validate(1e300, out error));
            Assert.False(open.Validate(1, out error));
            Assert.Equal("2 ...", error);

            // With min equal to max, the error shows the single value; 4.1 exceeds the tolerance.
            var exact = new MinMaxValidationRule(4, 4);
            Assert.True(exact.Validate(4, out error));
            Assert.False(exact.Validate(4.1, out error));
            Assert.Equal("4", error);

            // A minimum above the maximum is refused in the constructor.
            Assert.Throws<ArgumentException>(() => new MinMaxValidationRule(5, 1));
        }

        private class Row
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void DataGridSortComparer_SortsByNamedPropertyInBothDirections()
        {
            var rows = new ArrayList { new Row { Name = "a", Size = 3 }, new Row { Name = "b", Size = 1 }, new Row { Name = "c", Size = 2 } };

            // Ascending by Size gives 1, 2, 3, i.e. b, c, a.
            rows.Sort(new DataGridSortComparer(Comparer.Default, ListSortDirection.Ascending, "Size"));
            Assert.Equal("bca", string.Concat(rows.Cast<Row>().Select(r => r.Name)));

            // Descending by Name reverses the alphabetical order, giving c, b, a.
            rows.Sort(new DataGridSortComparer(Comparer.Default, ListSortDirection.Descending, "Name"));
            Assert.Equal("cba", string.Concat(rows.Cast<Row>().Select(r => r.Name)));
        }
    }
}
