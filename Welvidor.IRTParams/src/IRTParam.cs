using System;
using System.Runtime.Serialization;

namespace Welvidor.IRTParams;

[System.Serializable, DataContract]
public class IRTParam<T> : ICopyable<IRTParam<T>>
{
	#region Member variables

	/// <summary>Property for the data</summary>
	[DataMember]
	public ValueUnit<T> ValueUnit { get; set; }

	/// <summary>Used for textual, unconvertable units</summary>
	[DataMember]
	internal Text Text { get; set; }

	#endregion

	/// <summary>Build an object with only text, this should only be used for view purposes in an Interface</summary>
	public IRTParam(Text text)
	{
		ValueUnit = new();
		Text = text;
	}

	/// <summary>
	/// Build an object with value an no unit
	/// </summary>
	/// <param name="value">The value</param>
	public IRTParam(T value)
	{
		ValueUnit = new();
		// A bare value gets NoUnit, so its symbol is the empty string from the table.
		ValueUnit.SetValue(value, Units.NoUnit);
		Text = new Text("", "");
	}

	/// <summary>
	/// For Pressure/ Temperatur etc., where no value nor unit is set for the Value.
	/// Derived classes, given that they dont specify a value or a unit in constructor call.
	/// </summary>
	public IRTParam()
	{
		ValueUnit = new();
		Text = new Text("", "");
	}

	#region Constructors

	/// <summary>
	/// Build an object with value, no unit and text
	/// </summary>
	/// <param name="value">The value</param>
	/// <param name="text">The text</param>
	public IRTParam(T value, Text text)
	{
		ValueUnit = new();
		ValueUnit.SetValue(value, Units.NoUnit);
		Text = text;
	}

	/// <summary>
	/// Build an object with value and unit
	/// </summary>
	/// <param name="value">The value</param>
	/// <param name="unit">The unit</param>
	public IRTParam(T value, Units unit)
	{
		ValueUnit = new();
		ValueUnit.SetValue(value, unit);
		Text = new Text("", "");
	}

	/// <summary>
	/// Build an object with value, unit, and text.
	/// </summary>
	/// <param name="value">The value</param>
	/// <param name="unit">The unit</param>
	/// <param name="text">The text.</param>
	public IRTParam(T value, Units unit, Text text)
	{
		ValueUnit = new();
		ValueUnit.SetValue(value, unit);
		Text = text;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Method to use for isolatet set.
	/// </summary>
	/// <param name="value">Value to set.</param>
	internal virtual void SetValue(T value)
	{
		// Only the number changes here. The unit, symbol and decimal count keep their previous
		// values.
		ValueUnit.Value = value;
	}

	/// <summary>
	/// Gets the current Value.
	/// </summary>
	/// <returns>Value</returns>
	internal virtual T GetValue()
	{
		return ValueUnit.Value;
	}

	/// <summary>
	/// Implicit conversion to a temperature
	/// </summary>
	/// <param name="data">Parameter to convert to a temperature</param>
	/// <returns>The value as a temperature</returns>
	public static implicit operator Temperature(IRTParam<T> data)
	{
		// The unit is cast to TemperaturUnits by its numeric value, so the value must already be
		// in a temperature unit. It must also be convertible to decimal, or Convert.ToDecimal
		// throws.
		return new(Convert.ToDecimal(data.ValueUnit.Value), (TemperaturUnits)data.ValueUnit.CurrentUnit, data.Text);
	}

	/// <summary>
	/// Gets unit text.
	/// </summary>
	/// <returns>Returns unit text.</returns>
	internal Text GetUnitText()
	{
		return new Text(ValueUnit.GetUnitSymbol());
	}

	/// <summary>
	/// Gets value text.
	/// </summary>
	/// <returns>Value text.</returns>
	internal virtual Text GetValueText()
	{
		// Builds a Text with no TextID. ToString is called on the value, not on a Text.
		return new Text(ValueUnit.Value.ToString());
	}

	#endregion

	/// <summary>
	/// Built with the parameterless constructor, then both parts are replaced by their own deep
	/// copies.
	/// </summary>
	public IRTParam<T> DeepCopy() => new() { Text = Text.DeepCopy(), ValueUnit = ValueUnit.DeepCopy() };
}
