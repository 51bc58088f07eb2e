using System.Collections.Generic;

namespace Welvidor.IRTParams;

#region Generic

/// <summary>
/// An IRTParam with a built in conversation after the units.
/// </summary>
[System.Serializable]
public abstract class ConvertableIRTParam<T> : IRTParam<decimal>
{
	/// <summary>
	/// The scale factor for the chosen unit to the specified standard unit.
	/// </summary>
	/// <param name="unit">Unit to be specysized into metric units.</param>
	/// <returns>A factor indicating how big the value will be for this unit.</returns>
	protected abstract decimal GetScaleToBaseUnit(T unit);

	/// <summary>
	/// Get the scale factor back to the given unit.
	/// </summary>
	/// <param name="unit">The unit.</param>
	/// <returns>Returns the scaling factor.</returns>
	protected abstract decimal GetScaleFromBaseUnit(T unit);

	/// <summary>
	/// Gets the default unit.
	/// </summary>
	/// <returns>The default unit.</returns>
	internal abstract T GetDefaultUnit();

	/// <summary>
	/// The constructor. as all inherited classes must have a ValueUnit, this is default built here
	/// </summary>
	public ConvertableIRTParam() => ValueUnit = new();

	/// <summary>
	/// Updates the unit to match a passed unit
	/// </summary>
	/// <param name="newUnit">The new unit to match</param>
	public virtual void ChangeUnit(T newUnit)
	{
		// This early return also skips the scale lookups. Temperature's scale methods throw, so
		// they must never be reached for same-unit calls.
		if ((Units)(dynamic)newUnit == ValueUnit.CurrentUnit) return;
		// The value passes through the base unit: it is multiplied by the scale to base, then by
		// the scale from base. Example for WaterFlow: 3.6 m³/h × (1000/3600) × 1 = 1 l/s.
		ValueUnit.Value *=
				GetScaleToBaseUnit
				((T)System.Convert.ChangeType(ValueUnit.CurrentUnit, typeof(Units)))
				* GetScaleFromBaseUnit(newUnit);
		ValueUnit.CurrentUnit = (Units)(dynamic)newUnit;
	}

	/// <summary>
	/// Gets the Ratios of the value to return the quotient of the coefficents.
	/// </summary>
	/// <param name="asUnit">The unit to operate on.</param>
	/// <returns>Returns the scaled coefficient.</returns>
	public virtual decimal GetValue(T asUnit)
	{
		// Both the value and the unit are saved first and restored afterwards. The object is left
		// unchanged and only the converted number is returned.
		Units oldUnit = ValueUnit.CurrentUnit;
		decimal oldValue = ValueUnit.Value;
		ChangeUnit(asUnit);
		decimal value = ValueUnit.Value;
		ValueUnit.Value = oldValue;
		ValueUnit.CurrentUnit = oldUnit;
		return value;
	}

	/// <summary>
	/// Set the current value and the unit
	/// </summary>
	/// <param name="value">Value to set</param>
	/// <param name="asUnit">Unit to set the value in.</param>
	public virtual void SetValue(object value, T asUnit)
	{
		// The value is stored as given in asUnit, with no conversion. Decimals reset to that
		// unit's default.
		ValueUnit.SetValue(System.Convert.ToDecimal(value), (Units)(dynamic)asUnit);
	}

	/// <summary>
	/// Shows both the symbol as well as the value
	/// </summary>
	/// <remarks>This method is if the consumer don't want to translate the symbol string.
	/// Otherwisse the override method of this method may be better.</remarks>
	/// <param name="asUnit">The unit given.</param>
	/// <param name="decimalCount">How many desimals should be shown.</param>
	/// <returns>Text line with value and symbol. Likeliaware value first and symbol second.</returns>
	internal List<Text> GetValueUnitAsTexts(T asUnit, int decimalCount = -1)
	{
		List<Text> list = new();
		// Decimal count -1 rounds to the unit's default decimals. A count of 0..14 rounds to that
		// count. Any other count leaves the value unrounded.
		decimal value = decimalCount != -1
			? decimalCount >= 0 && decimalCount < 15
			? System.Math.Round(GetValue(asUnit), decimalCount)
			: GetValue(asUnit)
			: System.Math.Round(GetValue(asUnit), ValueUnit<decimal>.GetDesimalCountForUnit((Units)(dynamic)asUnit));
		// The list always holds two entries: the value first, then the symbol.
		list.Add(new Text(value.ToString()));
		list.Add(new Text(ValueUnit<decimal>.GetSymbolForUnit((Units)(dynamic)asUnit)));
		return list;
	}
}

#endregion

/// <summary>
/// Contains a temperature value.
/// </summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Temperature : ConvertableIRTParam<TemperaturUnits>, ICopyable<Temperature>
{
	/// <summary>
	/// Temperatur value in 0.0 Celcius.
	/// </summary>
	public Temperature()
		: this(0.0m, TemperaturUnits.Celcius, new Text(""))
	{
	}

	/// <summary>
	/// Temperature value.
	/// </summary>
	/// <param name="value">Temperature value.</param>
	/// <param name="unit">Temperature unit.</param>
	/// <param name="text">Text of default string.</param>
	public Temperature(decimal value, TemperaturUnits unit, Text text)
	{
		// The base constructor has already built ValueUnit, so it is filled in here rather than
		// replaced.
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	#region Irtclasses interface

	/// <summary>
	/// Temperatur has to calculate with $deg; Celcius, $deg; Fahrenheit and /kelvin, which means
	/// that the calculation to base cannot be just arithmetic
	/// </summary>
	/// <param name="unit">The unit to get the value in</param>
	/// <returns>The valueunit</returns>
	protected override decimal GetScaleToBaseUnit(TemperaturUnits unit)
	{
		// Temperature scales are offsets, not plain factors. Temperature overrides ChangeUnit so
		// that these methods are never called.
		throw new System.NotSupportedException();
	}

	/// <summary>
	/// Temperatur has to calculate with $deg; Celcius, $deg; Fahrenheit and /kelvin, which means
	/// that the calculation from base cannot be just arithmetic
	/// </summary>
	/// <param name="unit">The unit to convert to</param>
	/// <returns>The valueunit</returns>
	protected override decimal GetScaleFromBaseUnit(TemperaturUnits unit)
	{
		throw new System.NotSupportedException();
	}

	/// <summary>
	/// As the scaling method is not valid for temperatur, this method has to override
	/// </summary>
	/// <param name="newUnit">The new unit to convert the value to</param>
	public override void ChangeUnit(TemperaturUnits newUnit)
	{
		//Current unit is the same as the new unit
		if ((int)newUnit == (int)ValueUnit.CurrentUnit) return;
		// A copy of the original value is taken first. Every branch reads this copy, so an earlier
		// branch cannot feed its result into a later one.
		ValueUnit<decimal> tmpVal = new();
		tmpVal.SetValue(ValueUnit.Value, ValueUnit.CurrentUnit);

		//Current unit is fahrenheit and wants celcius
		if (ValueUnit.CurrentUnit == Units.Fahrenheit && newUnit == TemperaturUnits.Celcius)
			ValueUnit.Value = FahrenHeitAsCelcius(tmpVal.Value);

		//Current unit is celcius and wants fahrenheit
		if (ValueUnit.CurrentUnit == Units.Celcius && newUnit == TemperaturUnits.Fahrenheit)
			ValueUnit.Value = CelciusAsFahrenheit(tmpVal.Value);

		//Current unit is Kelvin and wants celcius
		if (ValueUnit.CurrentUnit == Units.Kelvin && newUnit == TemperaturUnits.Celcius)
			ValueUnit.Value = tmpVal.Value - 273.15m;

		//Current unit is Celcius and wants Kelvin
		if (ValueUnit.CurrentUnit == Units.Celcius && newUnit == TemperaturUnits.Kelvin)
			ValueUnit.Value = tmpVal.Value + 273.15m;

		//Current unit is Kelvin and wants fahrenheit
		if (ValueUnit.CurrentUnit == Units.Kelvin && newUnit == TemperaturUnits.Fahrenheit)
			ValueUnit.Value = tmpVal.Value * 1.8m - 459.67m;

		//Current unit is fahrenheit and wants Kelvin
		if (ValueUnit.CurrentUnit == Units.Fahrenheit && newUnit == TemperaturUnits.Kelvin)
			ValueUnit.Value = (tmpVal.Value + 459.67m) / 1.8m;
		// The unit is set after the value has been converted, so the branch tests above see the
		// old unit. Example: 273.15 K becomes 273.15 × 1.8 − 459.67 = 32 °F.
		ValueUnit.CurrentUnit = (Units)newUnit;
	}

	/// <summary>
	/// Converts Fahrenheit to Celcius
	/// </summary>
	/// <param name="fahrenheit">Value in fahrenheit</param>
	/// <returns>Value in Celcius</returns>
	protected decimal FahrenHeitAsCelcius(decimal fahrenheit) => (fahrenheit - 32) * 5 / 9;

	/// <summary>
	/// Converts Celcius to Fahrenheit
	/// </summary>
	/// <param name="celcius">Value in celcius</param>
	/// <returns>Value in fahrenheit</returns>
	protected decimal CelciusAsFahrenheit(decimal celcius) => celcius * 9 / 5 + 32;

	/// <summary>
	/// Gets the standard unit of the Temperatur unit.
	/// </summary>
	/// <returns>Standard unit of the temperature.</returns>
	internal override TemperaturUnits GetDefaultUnit()
	{
		// Celcius is also the unit that the parameterless constructor uses.
		return TemperaturUnits.Celcius;
	}

	#endregion

	#region Compare operators

	/// <summary>
	/// Equality between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>If obj1 = obj2.</returns>
	public static bool operator ==(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.IsEqual(obj1, obj2);

	/// <summary>
	/// Not equal operator between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>If obj1 &ne;obj2.</returns>
	public static bool operator !=(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.IsNotEqual(obj1, obj2);

	/// <summary>
	/// Larger than operator between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>if obj1 &gt; obj2.</returns>
	public static bool operator >(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.LeftIsBiggerThanRight(obj1, obj2);

	/// <summary>
	/// Less than operator between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>If obj1 &lt; obj2.</returns>
	public static bool operator <(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.LeftIsBiggerThanRight(obj2, obj1);

	/// <summary>
	/// Larger or equal opertator between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>If obj1 &gt;= obj2.</returns>
	public static bool operator >=(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.LeftIsBiggerThanRight(obj1, obj2) || IRTParamComparer<Temperature, TemperaturUnits>.IsEqual(obj1, obj2);

	/// <summary>
	/// Less than or equal operator between two temperatures.
	/// </summary>
	/// <param name="obj1">First temperature.</param>
	/// <param name="obj2">Second temperature.</param>
	/// <returns>If obj1 &lt;= obj2.</returns>
	public static bool operator <=(Temperature obj1, Temperature obj2) => IRTParamComparer<Temperature, TemperaturUnits>.LeftIsBiggerThanRight(obj2, obj1) || IRTParamComparer<Temperature, TemperaturUnits>.IsEqual(obj1, obj2);

	/// <summary>
	/// Hashcode for comparing temperatures.
	/// </summary>
	/// <returns>The hashcode.</returns>
	public override int GetHashCode() => base.GetHashCode();

	/// <summary>
	/// Is temperature equal to an object.
	/// </summary>
	/// <param name="obj">Object to compare to.</param>
	/// <returns>Is this temperature the same as the object given?</returns>
	public override bool Equals(object obj) => obj as Temperature != null && this == (Temperature)obj;

	#endregion

	/// <summary>
	/// Starts from a default 0 °C temperature, then replaces the text and value with deep copies of
	/// this one.
	/// </summary>
	public Temperature DeepCopy()
	{
		var x = new Temperature();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary> Contains data regarding one form of liquid. </summary>
/// <remarks>For SUMiT 5 Specific.</remarks>
[System.Serializable]
[System.Runtime.Serialization.DataContract]
public class Liquid : ICopyable<Liquid>
{
	#region Member Variables Copy

	/// <summary>
	/// These fields are serialized by data contract.
	/// </summary>
	[System.Runtime.Serialization.DataMember]
	internal Temperature ITempFluidIn { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Temperature ITempFluidOut { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal FluidTypes IFluidType { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal FluidContent IFluidContent { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Pressure IMaxPressureDrop { get; set; }

	#endregion

	#region Body

	/// <summary>
	/// Liquid parameter initialization with SUMiT default values
	/// </summary>
	public Liquid()
	{
		// Every temperature starts at 0 °C, with the fluid type water.
		ITempFluidIn = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		ITempFluidOut = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		IFluidType = FluidTypes.Water;
		IFluidContent = new FluidContent(0m, FluidContentUnits.procent, new Text(""));
		IMaxPressureDrop = new Pressure(0m, PressureUnits.kPa, new Text(""));
	}

	#region Methods

	public Liquid DeepCopy()
	{
		// MemberwiseClone copies IFluidType by value. Every reference member is then replaced, so
		// the copy shares no parameter objects with the original.
		var X = (Liquid)MemberwiseClone();
		X.IFluidContent = IFluidContent.DeepCopy();
		X.IMaxPressureDrop = IMaxPressureDrop.DeepCopy();
		X.ITempFluidIn = ITempFluidIn.DeepCopy();
		X.ITempFluidOut = ITempFluidOut.DeepCopy();
		return X;
	}

	#endregion

	#endregion
}

/// <summary> Contains data regarding one form of Refrigerant.</summary>
/// <remarks>For SUMiT 5 Specific.</remarks>
[System.Serializable]
[System.Runtime.Serialization.DataContract]
public class Refrigerant : ICopyable<Refrigerant>
{
	#region Member Variables Copy

	[System.Runtime.Serialization.DataMember]
	internal RefrigerantTypes IRefrigerantType { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Temperature IEvaporatingTemp { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Temperature ISuperHeatTemp { get; set; }


	[System.Runtime.Serialization.DataMember]
	internal Temperature ICondensatingTemp { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Temperature ISuperCoolTemp { get; set; }

	#endregion

	#region Body

	/// <summary>
	/// Lowtemp refrigerant parameter initialization with SUMiT default values
	/// </summary>
	public Refrigerant()
	{
		IRefrigerantType = RefrigerantTypes.R404A;
		// The integer 7 is converted to decimal 7 °C. It is the only nonzero default here.
		ISuperHeatTemp = new Temperature(7, TemperaturUnits.Celcius, new Text(""));
		IEvaporatingTemp = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		ICondensatingTemp = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		ISuperCoolTemp = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
	}

	#region Methods

	public Refrigerant DeepCopy()
	{
		// The refrigerant type is an enum and is copied by MemberwiseClone. The four temperatures
		// are replaced with deep copies.
		var X = (Refrigerant)MemberwiseClone();
		X.ICondensatingTemp = ICondensatingTemp.DeepCopy();
		X.IEvaporatingTemp = IEvaporatingTemp.DeepCopy();
		X.ISuperCoolTemp = ISuperCoolTemp.DeepCopy();
		X.ISuperHeatTemp = ISuperHeatTemp.DeepCopy();
		return X;
	}

	#endregion

	#endregion
}

/// <summary>Contains air specific parameters.</summary>
[System.Serializable]
[System.Runtime.Serialization.DataContract]
public class Air : ICopyable<Air>
{
	#region Member Variables Copy

	/// <summary>
	/// These fields are serialized by data contract.
	/// </summary>
	[System.Runtime.Serialization.DataMember]
	internal Temperature TempIn { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Temperature TempOut { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Humidity HumidityIn { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Humidity HumidityOut { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal AirFlow AirFlowIn { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal AirFlow AirFlowOut { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Enthalpy EnthalpyIn { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Enthalpy EnthalpyOut { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Pressure PressureDropAir { get; set; }

	[System.Runtime.Serialization.DataMember]
	internal Velocity FaceVelocity { get; set; }

	#endregion

	#region Body

	/// <summary>
	/// Air parameter initialization with default values.
	/// </summary>
	public Air()
	{
		// The defaults are zero in fixed units; Clear restores these same units.
		TempIn = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		TempOut = new Temperature(0m, TemperaturUnits.Celcius, new Text(""));
		HumidityIn = new Humidity(0m, HumidityUnits.procent, new Text(""));
		HumidityOut = new Humidity(0m, HumidityUnits.procent, new Text(""));
		AirFlowIn = new AirFlow(0m, AirFlowUnits.m3s, new Text(""));
		AirFlowOut = new AirFlow(0m, AirFlowUnits.m3s, new Text(""));
		EnthalpyIn = new Enthalpy(0m, EnthalpyUnits.kJkg, new Text(""));
		EnthalpyOut = new Enthalpy(0m, EnthalpyUnits.kJkg, new Text(""));
		PressureDropAir = new Pressure(0m, PressureUnits.Pa, new Text(""));
		FaceVelocity = new Velocity(0m, VelocityUnits.ms, new Text(""));
	}

	#region Methods

	/// <summary>
	/// Clears all airdata
	/// </summary>
	public void Clear()
	{
		// Clear resets each value and its unit to the constructor defaults in place, so references
		// held elsewhere keep working. Decimals also reset to each unit's default.
		TempIn.SetValue(0, TemperaturUnits.Celcius);
		TempOut.SetValue(0, TemperaturUnits.Celcius);
		HumidityIn.SetValue(0, HumidityUnits.procent);
		HumidityOut.SetValue(0, HumidityUnits.procent);
		AirFlowIn.SetValue(0, AirFlowUnits.m3s);
		AirFlowOut.SetValue(0, AirFlowUnits.m3s);
		EnthalpyIn.SetValue(0, EnthalpyUnits.kJkg);
		EnthalpyOut.SetValue(0, EnthalpyUnits.kJkg);
		PressureDropAir.SetValue(0, PressureUnits.Pa);
		FaceVelocity.SetValue(0, VelocityUnits.ms);
	}

	public Air DeepCopy()
	{
		// The ten parameter objects are all replaced after MemberwiseClone, so the copy shares
		// none of them with the original.
		var X = (Air)MemberwiseClone();
		X.AirFlowIn = AirFlowIn.DeepCopy();
		X.AirFlowOut = AirFlowOut.DeepCopy();
		X.EnthalpyIn = EnthalpyIn.DeepCopy();
		X.EnthalpyOut = EnthalpyOut.DeepCopy();
		X.FaceVelocity = FaceVelocity.DeepCopy();
		X.HumidityIn = HumidityIn.DeepCopy();
		X.HumidityOut = HumidityOut.DeepCopy();
		X.PressureDropAir = PressureDropAir.DeepCopy();
		X.TempIn = TempIn.DeepCopy();
		X.TempOut = TempOut.DeepCopy();
		return X;
	}

	#endregion

	#endregion
}

/// <summary> Dimensions length x width x height in mm. </summary>
[System.Serializable]
[System.Runtime.Serialization.DataContract]
public class Dimensions : IRTParam<decimal>, ICopyable<Dimensions>
{
	#region Member variables

	/// <summary>Width of the deposit</summary>
	[System.Runtime.Serialization.DataMember]
	public Length Width { get; set; }

	/// <summary>Height of the deposit</summary>
	[System.Runtime.Serialization.DataMember]
	public Length Height { get; set; }

	/// <summary>Depth of the deposit</summary>
	[System.Runtime.Serialization.DataMember]
	public Length Depth { get; set; }

	#endregion

	#region Constructors

	/// <summary>Only one constructor as of it being a textual unit with no unit conversation.</summary>
	/// <param name="text">The measurements as text</param>
	public Dimensions(Text text)
	{
		// The three lengths always start at 0 mm, whatever the text says.
		Text = text;
		Width = new Length(0.0m, (LengthUnits.mm), new Text(""));
		Height = new Length(0.0m, LengthUnits.mm, new Text(""));
		Depth = new Length(0.0m, LengthUnits.mm, new Text(""));
	}

	public Dimensions DeepCopy()
	{
		// Width, Height and Depth are deep-copied after MemberwiseClone.
		var X = (Dimensions)MemberwiseClone();
		X.Depth = Depth.DeepCopy();
		X.Height = Height.DeepCopy();
		X.Width = Width.DeepCopy();
		return X;
	}

	#endregion
}

/// <summary>Water Flow parameter class with unit conversion</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class WaterFlow : ConvertableIRTParam<WaterFlowUnits>, ICopyable<WaterFlow>
{
	/// <summary>Waterflow value in 0.0 Liter per seconds.</summary>
	public WaterFlow()
		: this(0.0m, WaterFlowUnits.ls, new Text(""))
	{
	}

	/// <summary>
	/// WaterFlow value.
	/// </summary>
	/// <param name="value">WaterFlow value.</param>
	/// <param name="unit">WaterFlow unit.</param>
	/// <param name="text">Text of default string.</param>
	public WaterFlow(decimal value, WaterFlowUnits unit, Text text)
	{
		// The base constructor has already built ValueUnit. This call fills in the value, unit and
		// decimals.
		ValueUnit.SetValue(value, (Units)unit);

		// The text is stored as given, not copied.
		Text = text;
	}

	/// <summary>
	/// Factor to modify unit definitions to a value of liter per seconds.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<WaterFlowUnits, decimal> factorToModifyUnitToLitersPerSecond = new System.Collections.Generic.Dictionary<WaterFlowUnits, decimal>
	{
		{WaterFlowUnits.ls, 1.0m},
		{WaterFlowUnits.m3s, 1000.0m},
		{WaterFlowUnits.m3h, (1000.0m * 1.0m / 3600.0m)},
		{WaterFlowUnits.kgs, 1m},
		{WaterFlowUnits.km3h, (1000.0m * 1000000000.0m / 3600.0m)}
	};

	/// <summary>
	/// Factor to modify a value of liter per seconds to the unit definitions.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<WaterFlowUnits, decimal> factorToModifyLitrePerSecondToUnit =
		new System.Collections.Generic.Dictionary<WaterFlowUnits, decimal>
	{
		{WaterFlowUnits.ls, 1.0m/factorToModifyUnitToLitersPerSecond[WaterFlowUnits.ls]},
		{WaterFlowUnits.m3s, 1.0m/factorToModifyUnitToLitersPerSecond[WaterFlowUnits.m3s]},
		{WaterFlowUnits.m3h, 3.6m},
		{WaterFlowUnits.kgs, 1.0m/factorToModifyUnitToLitersPerSecond[WaterFlowUnits.kgs]},
		{WaterFlowUnits.km3h, 1.0m/factorToModifyUnitToLitersPerSecond[WaterFlowUnits.km3h]}
	};

	#region CI_Interface

	/// <summary>
	/// Gets the scale factor for the current coefficient to the metric number conversion.
	/// </summary>
	/// <param name="unit">Unit from storage of desimal from current unit inside WaterFlow</param>
	/// <returns>Returns how much conversion factor there should be in current unit back to standard unit.</returns>
	protected override decimal GetScaleToBaseUnit(WaterFlowUnits unit)
	{
		// The dictionary indexer throws KeyNotFoundException for any unit missing from the table.
		return factorToModifyUnitToLitersPerSecond[unit];
	}

	/// <summary>
	/// Gets the scale factor of an metric number to the standard unit.
	/// </summary>
	/// <param name="unit">Unit to be standardized.</param>
	/// <returns>Returns the conversion factor of the desimal number unit value to the proper unit.</returns>
	protected override decimal GetScaleFromBaseUnit(WaterFlowUnits unit)
	{
		// Example: 1 l/s becomes 1 × 1 × 3.6 = 3.6 m³/h. The m³/h entry is written as 3.6 rather
		// than as the inverse of 1000/3600, which gives the same value without the division.
		return factorToModifyLitrePerSecondToUnit[unit];
	}

	/// <summary>
	/// Gets the standard unit of the Waterflow unit.
	/// </summary>
	/// <returns>Standard unit of Waterflow.</returns>
	internal override WaterFlowUnits GetDefaultUnit() => WaterFlowUnits.m3s;

	#endregion

	#region Compare operators

	/// <summary>
	/// Equality between two waterflows.
	/// </summary>
	/// <param name="temp1">First waterflow.</param>
	/// <param name="temp2">Second waterflow</param>
	/// <returns>If obj1 = obj2.</returns>
	public static bool operator ==(WaterFlow temp1, WaterFlow temp2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.IsEqual(temp1, temp2);

	/// <summary>
	/// Not equal operator between two waterflows.
	/// </summary>
	/// <param name="temp1">First waterflow.</param>
	/// <param name="temp2">Second waterflow.</param>
	/// <returns>If obj1 &ne;obj2.</returns>
	public static bool operator !=(WaterFlow temp1, WaterFlow temp2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.IsNotEqual(temp1, temp2);

	/// <summary>
	/// Larger than operator between two waterflows.
	/// </summary>
	/// <param name="obj1">First waterflow.</param>
	/// <param name="obj2">Second waterflow.</param>
	/// <returns>if obj1 &gt; obj2.</returns>
	public static bool operator >(WaterFlow obj1, WaterFlow obj2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.LeftIsBiggerThanRight(obj1, obj2);

	/// <summary>
	/// Less than operator between two waterflows.
	/// </summary>
	/// <param name="obj1">First waterflow.</param>
	/// <param name="obj2">Second waterflow.</param>
	/// <returns>If obj1 &lt; obj2.</returns>
	public static bool operator <(WaterFlow obj1, WaterFlow obj2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.LeftIsBiggerThanRight(obj2, obj1);

	/// <summary>
	/// Larger or equal opertator between two waterflows.
	/// </summary>
	/// <param name="obj1">First waterflow.</param>
	/// <param name="obj2">Second waterflow.</param>
	/// <returns>If obj1 &gt;= obj2.</returns>
	public static bool operator >=(WaterFlow obj1, WaterFlow obj2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.LeftIsBiggerThanRight(obj1, obj2) || IRTParamComparer<WaterFlow, WaterFlowUnits>.IsEqual(obj1, obj2);

	/// <summary>
	/// Less than or equal operator between two waterflows.
	/// </summary>
	/// <param name="obj1">First waterflow.</param>
	/// <param name="obj2">Second waterflow.</param>
	/// <returns>If obj1 &lt;= obj2.</returns>
	public static bool operator <=(WaterFlow obj1, WaterFlow obj2) => IRTParamComparer<WaterFlow, WaterFlowUnits>.LeftIsBiggerThanRight(obj2, obj1) || IRTParamComparer<WaterFlow, WaterFlowUnits>.IsEqual(obj1, obj2);

	/// <summary>
	/// Hashcode for comparing WaterFlow.
	/// </summary>
	/// <returns>The hashcode.</returns>
	public override int GetHashCode() => base.GetHashCode();

	/// <summary>
	/// Is WaterFlow equal to an object.
	/// </summary>
	/// <param name="obj">Object to compare to.</param>
	/// <returns>Is this waterflow the same as the object given?</returns>
	public override bool Equals(object obj) => obj as WaterFlow != null && this == (WaterFlow)obj;

	#endregion

	/// <summary>
	/// Starts from a default 0 l/s flow, then replaces the text and value with deep copies.
	/// </summary>
	public WaterFlow DeepCopy()
	{
		WaterFlow x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}
