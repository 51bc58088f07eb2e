using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Welvidor.IRTParams;

/// <summary> A class that defines a generic with a value and a unit.</summary>
[System.Serializable, DataContract]
public class ValueUnit<T> : ICopyable<ValueUnit<T>>
{
	/// <summary>
	/// The default constructor
	/// </summary>
	public ValueUnit()
	{
		// When T is string, a new value starts as an empty string instead of null. GetValueString
		// then returns "" rather than relying on null concatenation.
		Value = typeof(T) == typeof(string) ? (T)(dynamic)string.Empty : default;
	}

	/// <summary>
	/// All values that one ValueUnit can have
	/// </summary>
	[DataMember]
	internal T Value { get; set; }

	/// <summary>
	/// The current unit.
	/// </summary>
	[DataMember]
	internal Units CurrentUnit { get; set; }

	/// <summary>
	/// A string that holds the unit symbol for the previous unit.
	/// Symbols as Degrees Celcius and Degrees Fahrenheit have only
	/// degress as default symbol, hence we need to Save the symbol here.
	/// </summary>
	[DataMember]
	internal string mUnitSymbol;

	// Set default desimal deplay count to 3 (have to be set before GenerateDefaultDesimalCounts).
	private static int mDecimalCount = 3;

	/// <summary>
	/// The decimals given to SetValue for this value, or null for the unit's default.
	/// </summary>
	private int? mDecimals;

	/// <summary>
	/// Generate deafult desimals for different units.
	/// </summary>
	private static void GenerateDefaultDesimalCounts()
	{
		DesimalsByUnit.Add(Units.Celcius, 1);
		DesimalsByUnit.Add(Units.Kelvin, 1);
		DesimalsByUnit.Add(Units.Fahrenheit, 1);
		DesimalsByUnit.Add(Units.kPa, 1);
		DesimalsByUnit.Add(Units.Pa, 1);
		DesimalsByUnit.Add(Units.kW, 1);
		DesimalsByUnit.Add(Units.W, 1);
		DesimalsByUnit.Add(Units.ls, 2);
		DesimalsByUnit.Add(Units.kgs, 2);
		DesimalsByUnit.Add(Units.m3s, 2);
		DesimalsByUnit.Add(Units.m3h, 2);
		DesimalsByUnit.Add(Units.ms, 2);
		DesimalsByUnit.Add(Units.kmh, 2);
	}

	/// <summary>
	/// Sets the value with the unit given. Likeliewise value = 3, unit = Units.Celcius.
	/// </summary>
	/// <param name="value">Value to set.</param>
	/// <param name="Unit">The unit given for the value.</param>
	/// <param name="Decimals">Number of decimals, or -1 for the unit's default.</param>
	public void SetValue(T value, Units Unit, int Decimals = -1)
	{
		// The decimals are kept for this value only. Passing -1 keeps the unit's own default.
		mDecimals = Decimals != -1 ? Decimals : null;
		Value = value;
		CurrentUnit = Unit;
		// The symbol is saved when the unit is set, so it still describes this unit if the lookup
		// gives a bare degree symbol.
		mUnitSymbol = GetSymbolForUnit(Unit);
	}

	/// <summary>
	/// Gets desimal count for a specified unit.
	/// </summary>
	/// <param name="unit">The unit.</param>
	/// <returns>The number of digits.</returns>
	public static int GetDesimalCountForUnit(Units unit)
	{
		// Units not listed in DesimalsByUnit fall back to mDecimalCount, 3.
		return DesimalsByUnit.TryGetValue(unit, out int desimalCount) ? desimalCount : mDecimalCount;
	}

	/// <summary>
	/// The unit enum to symbol dictionary.
	/// </summary>
	protected static BiDirectionalDictionary<Units, string> UnitSymbolByUnit;

	/// <summary>
	/// Desimals by unit
	/// </summary>
	private static Dictionary<Units, int> DesimalsByUnit;

	/// <summary>
	/// Both tables are created before any entry is added, and GenerateDefaultDesimalCounts runs
	/// last. If any Add fails, the empty catch hides the error and every entry after it stays
	/// missing, so lookups for those units find nothing.
	/// </summary>
	static ValueUnit()
	{
		UnitSymbolByUnit = new BiDirectionalDictionary<Units, string>();
		DesimalsByUnit = new Dictionary<Units, int>();
		try
		{
			UnitSymbolByUnit.Add(Units.A, "A");
			UnitSymbolByUnit.Add(Units.a, "year");
			UnitSymbolByUnit.Add(Units.Celcius, "°C");
			UnitSymbolByUnit.Add(Units.Ch, "°Ch");
			UnitSymbolByUnit.Add(Units.cm, "cm");
			UnitSymbolByUnit.Add(Units.dB, "dB");
			UnitSymbolByUnit.Add(Units.dBA, "dBA");
			UnitSymbolByUnit.Add(Units.DN, "DN");
			UnitSymbolByUnit.Add(Units.Fahrenheit, "°F");
			UnitSymbolByUnit.Add(Units.g, "g");
			UnitSymbolByUnit.Add(Units.h, "h");
			UnitSymbolByUnit.Add(Units.Hz, "Hz");
			UnitSymbolByUnit.Add(Units.Kelvin, "K");
			UnitSymbolByUnit.Add(Units.kg, "kg");
			UnitSymbolByUnit.Add(Units.kgkg, "kg/kg");
			UnitSymbolByUnit.Add(Units.kgm3, "kg/m3");
			UnitSymbolByUnit.Add(Units.kgs, "kg/s");
			UnitSymbolByUnit.Add(Units.kJkg, "kJ/kg");
			UnitSymbolByUnit.Add(Units.km3h, "km³/h");
			UnitSymbolByUnit.Add(Units.kmh, "km/h");
			UnitSymbolByUnit.Add(Units.kPa, "kPA");
			UnitSymbolByUnit.Add(Units.kW, "kW");
			UnitSymbolByUnit.Add(Units.kWh, "kW/h");
			UnitSymbolByUnit.Add(Units.kWm3s, "kW/(m³/s)");
			UnitSymbolByUnit.Add(Units.l, "l");
			UnitSymbolByUnit.Add(Units.ls, "l/s");
			UnitSymbolByUnit.Add(Units.m, "m");
			UnitSymbolByUnit.Add(Units.m3, "m³");
			UnitSymbolByUnit.Add(Units.m3h, "m³/h");
			UnitSymbolByUnit.Add(Units.m3s, "m³/s");
			UnitSymbolByUnit.Add(Units.mh, "m/h");
			UnitSymbolByUnit.Add(Units.mm, "mm");
			UnitSymbolByUnit.Add(Units.ms, "m/s");
			UnitSymbolByUnit.Add(Units.NoUnit, string.Empty);
			UnitSymbolByUnit.Add(Units.Pa, "Pa");
			UnitSymbolByUnit.Add(Units.procent, "%");
			UnitSymbolByUnit.Add(Units.rpm, "rpm");
			UnitSymbolByUnit.Add(Units.s, "s");
			UnitSymbolByUnit.Add(Units.V, "V");
			UnitSymbolByUnit.Add(Units.W, "W");
			GenerateDefaultDesimalCounts();
		}
		catch { }
	}

	/// <summary>
	/// Gets the symbol for the unit
	/// </summary>
	/// <param name="unit">The unit</param>
	/// <returns>The symbol for the unit.</returns>
	public static string GetSymbolForUnit(Units unit)
	{
		UnitSymbolByUnit.TryGetByFirst(unit, out string result);
		return result;
	}

	/// <summary>
	/// Gets the symbol for unit
	/// </summary>
	public string GetUnitSymbol() => GetSymbolForUnit(CurrentUnit);

	/// <summary>
	/// Gets UnitSymbol to Enum Dictionary
	/// </summary>
	/// <param name="symbol">Symbol as shown in the GUI</param>
	/// <returns>Unit enum translated from symbol</returns>
	public static Units GetUnitBySymbol(string symbol)
	{
		Units result = Units.NoUnit;
		UnitSymbolByUnit.TryGetBySecond(symbol, out result);
		return result;
	}

	/// <summary>
	/// Gets the Value
	/// </summary>
	/// <param name="decimalCount">How many desimals should be shown. Default = application setting</param>
	public string GetValueString(int decimalCount = -1)
	{
		// Only decimal and double values are rounded. A count outside 0..14 (other than -1) falls
		// through and prints the unrounded value. Example: 2.345 with Celcius and -1 gives "2.3",
		// because the default for Celcius is 1 decimal, unless SetValue was given the decimals.
		if (Value is decimal or double)
		{
			if (decimalCount == -1)
				return Math.Round(Convert.ToDecimal(Value), mDecimals ?? GetDesimalCountForUnit(CurrentUnit)).ToString();
			else if (decimalCount >= 0 && decimalCount < 15)
				return Math.Round(Convert.ToDecimal(Value), decimalCount).ToString();
		}
		// Concatenating with "" turns a null value into an empty string.
		return Value + "";
	}

	/// <summary>
	/// mUnitSymbol is copied directly, so the copy keeps the saved symbol rather than looking it up
	/// again; the copy keeps the given decimals too.
	/// </summary>
	public ValueUnit<T> DeepCopy() => new() { CurrentUnit = CurrentUnit, Value = Value, mUnitSymbol = mUnitSymbol, mDecimals = mDecimals };
}
