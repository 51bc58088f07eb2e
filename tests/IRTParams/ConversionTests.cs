/*
 * Checks the Welvidor.IRTParams quantities, each built from a number, a unit and a Text. GetValue
 * converts to any unit of the same kind without changing the stored value. Temperatures convert by
 * offsets; flows, lengths and pressure convert by factors. ValueUnit formats its number with a
 * count of decimals taken from the call, the value or the unit, in that order.
 */
using System.Collections.Generic;
using Welvidor.IRTParams;
using Xunit;

namespace Plugins.Tests.IRTParams;

public class ConversionTests
{
	[Fact]
	public void TemperatureConvertsByOffsetsAndGetValueLeavesItUnchanged()
	{
		var kelvin = new Temperature(273.15m, TemperaturUnits.Kelvin, new Text());
		// 273.15 K less 273.15 gives 0 °C, and 0 × 9/5 + 32 gives 32 °F.
		Assert.Equal(32m, kelvin.GetValue(TemperaturUnits.Fahrenheit));
		Assert.Equal(0m, kelvin.GetValue(TemperaturUnits.Celcius));
		Assert.Equal(273.15m, kelvin.GetValue(TemperaturUnits.Kelvin));

		var celcius = new Temperature(100m, TemperaturUnits.Celcius, new Text());
		// After ChangeUnit the value still reads 100 °C and 212 °F, so the number is converted
		// along with the unit rather than relabelled.
		celcius.ChangeUnit(TemperaturUnits.Fahrenheit);
		Assert.Equal(212m, celcius.GetValue(TemperaturUnits.Fahrenheit));
		Assert.Equal(100m, celcius.GetValue(TemperaturUnits.Celcius));
	}

	[Fact]
	public void WaterFlowConvertsThroughLitersPerSecond()
	{
		var flow = new WaterFlow(3.6m, WaterFlowUnits.m3h, new Text());
		// 3.6 m³/h ÷ 3.6 is 1 l/s, and 1 l/s is 0.001 m³/s; rounding to 20 places makes the check
		// ignore digits the conversion arithmetic may leave beyond that.
		Assert.Equal(1m, decimal.Round(flow.GetValue(WaterFlowUnits.ls), 20));
		Assert.Equal(0.001m, decimal.Round(flow.GetValue(WaterFlowUnits.m3s), 20));
		Assert.Equal(3.6m, new WaterFlow(1m, WaterFlowUnits.ls, new Text()).GetValue(WaterFlowUnits.m3h));
	}

	[Fact]
	public void LengthAndAirFlowConvertWithTheirFactors()
	{
		var length = new Length(1500m, LengthUnits.Millimeters, new Text());
		Assert.Equal(1.5m, length.GetValue(LengthUnits.Meters));
		Assert.Equal(150m, length.GetValue(LengthUnits.cm));

		var airflow = new AirFlow(250m, AirFlowUnits.LitersPerSecond, new Text());
		Assert.Equal(0.25m, airflow.GetValue(AirFlowUnits.m3s));
		// 250 l/s is 0.25 m³/s, and 0.25 × 3600 gives 900 m³/h.
		Assert.Equal(900m, airflow.GetValue(AirFlowUnits.m3h));
		Assert.Equal(2.5m, new Pressure(2500m, PressureUnits.Pa, new Text()).GetValue(PressureUnits.kPa));
	}

	[Fact]
	public void ValueStringRoundsToTheUnitsDecimals()
	{
		var value = new ValueUnit<decimal>();
		value.SetValue(2.345m, Units.Celcius);
		// Celsius shows one decimal by default, so 2.345 gives 2.3; to two places it gives 2.34,
		// so the midpoint goes to the even digit.
		Assert.Equal(2.3m.ToString(), value.GetValueString());
		Assert.Equal(2.34m.ToString(), value.GetValueString(2));
		Assert.Equal(2.345m.ToString(), value.GetValueString(20));
		Assert.Equal("°C", value.GetUnitSymbol());
		Assert.Equal(Units.ls, ValueUnit<decimal>.GetUnitBySymbol("l/s"));

		// A unit without its own count keeps 3 decimals whatever other values were set to; a
		// value given its decimals keeps them.
		var length = new ValueUnit<decimal>();
		length.SetValue(1.23456m, Units.mm);
		Assert.Equal(1.235m.ToString(), length.GetValueString());
		// The count given with SetValue replaces the unit's own count, so 2.346 prints as 2.35.
		value.SetValue(2.346m, Units.Celcius, 2);
		Assert.Equal(2.35m.ToString(), value.GetValueString());
	}

	[Fact]
	public void UnknownUnitHasNoFactor()
	{
		var flow = new WaterFlow(1m, WaterFlowUnits.ls, new Text());
		// Casting Units.Pa to WaterFlowUnits gives a unit with no water-flow factor, so the lookup
		// throws.
		Assert.Throws<KeyNotFoundException>(() => flow.GetValue((WaterFlowUnits)Units.Pa));
	}
}
