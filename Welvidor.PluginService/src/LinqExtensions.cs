/*
 * Flattens a tree into one pre-order sequence, yielding each item before all its descendants,
 * which a caller-supplied child selector finds recursively.
 */
using System;
using System.Collections.Generic;

namespace Welvidor.PluginService
{
	public static class LinqExtensions
	{
		public static IEnumerable<T> GetDescendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> DescendBy)
		{
			foreach (T item in source)
			{
				yield return item;
				IEnumerable<T> children = DescendBy(item);
				// A null child collection ends that branch; cyclic data would make the enumeration
				// never end.
				if (children != null)
				{
					foreach (T child in DescendBy(item).GetDescendants(DescendBy))
					{
						yield return child;
					}
				}
			}
		}
	}
}
