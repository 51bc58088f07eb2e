using System;
using System.Collections.Generic;

namespace Welvidor.IRTParams;

/// <summary>
/// A one to one map that can be looked up from either side.
/// </summary>
[Serializable]
public class BiDirectionalDictionary<T1, T2>
{
	private readonly Dictionary<T1, T2> bySecondByFirst = new();
	private readonly Dictionary<T2, T1> byFirstBySecond = new();

	/// <summary>Adds a pair. Either side that is already present throws ArgumentException.</summary>
	public void Add(T1 first, T2 second)
	{
		if (bySecondByFirst.ContainsKey(first) || byFirstBySecond.ContainsKey(second))
			throw new ArgumentException("Duplicate first or second value");
		bySecondByFirst.Add(first, second);
		byFirstBySecond.Add(second, first);
	}

	/// <summary>Finds the second value of a pair by its first.</summary>
	public bool TryGetByFirst(T1 first, out T2 second) => bySecondByFirst.TryGetValue(first, out second);

	/// <summary>Finds the first value of a pair by its second.</summary>
	public bool TryGetBySecond(T2 second, out T1 first) => byFirstBySecond.TryGetValue(second, out first);
}
