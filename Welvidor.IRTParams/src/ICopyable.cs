namespace Welvidor.IRTParams;

/// <summary>An object that can make a copy of itself that shares no mutable parts with it.</summary>
/// <typeparam name="T">The type of the copy.</typeparam>
public interface ICopyable<T>
{
	/// <summary>Makes a deep copy.</summary>
	T DeepCopy();
}
