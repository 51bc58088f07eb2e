namespace Welvidor.IRTParams;

/// <summary>
/// Compares two convertable parameters by their values in one common unit, the unit of the left one.
/// A null parameter equals only another null.
/// </summary>
public static class IRTParamComparer<TParam, TUnit> where TParam : ConvertableIRTParam<TUnit>
{
	private static TUnit UnitOf(TParam param) => (TUnit)System.Enum.ToObject(typeof(TUnit), (int)param.ValueUnit.CurrentUnit);

	public static bool IsEqual(TParam left, TParam right)
	{
		if (left is null || right is null) return left is null && right is null;
		return left.ValueUnit.Value == right.GetValue(UnitOf(left));
	}

	public static bool IsNotEqual(TParam left, TParam right) => !IsEqual(left, right);

	public static bool LeftIsBiggerThanRight(TParam left, TParam right)
	{
		if (left is null || right is null) return false;
		return left.ValueUnit.Value > right.GetValue(UnitOf(left));
	}
}
