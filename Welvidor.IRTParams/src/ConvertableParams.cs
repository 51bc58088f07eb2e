using System.Collections.Generic;

namespace Welvidor.IRTParams;

/// <summary>Length parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Length : ConvertableIRTParam<LengthUnits>, ICopyable<Length>
{
	/// <summary>Length value in 0.0 millimeters.</summary>
	public Length()
		: this(0.0m, LengthUnits.mm, new Text(""))
	{
	}

	/// <summary>
	/// Length value.
	/// </summary>
	public Length(decimal value, LengthUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>Factor that brings a value in the unit to meters.</summary>
	private static readonly Dictionary<LengthUnits, decimal> factorToBaseUnit = new()
	{
		{LengthUnits.mm, 0.001m},
		{LengthUnits.cm, 0.01m},
		{LengthUnits.m, 1m},
	};

	/// <summary>Factor that brings a value in meters to the unit.</summary>
	private static readonly Dictionary<LengthUnits, decimal> factorFromBaseUnit = new()
	{
		{LengthUnits.mm, 1000m},
		{LengthUnits.cm, 100m},
		{LengthUnits.m, 1m},
	};

	protected override decimal GetScaleToBaseUnit(LengthUnits unit) => factorToBaseUnit[unit];

	protected override decimal GetScaleFromBaseUnit(LengthUnits unit) => factorFromBaseUnit[unit];

	internal override LengthUnits GetDefaultUnit() => LengthUnits.m;

	public Length DeepCopy()
	{
		Length x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>AirFlow parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class AirFlow : ConvertableIRTParam<AirFlowUnits>, ICopyable<AirFlow>
{
	/// <summary>Airflow value in 0.0 cubic meters per second.</summary>
	public AirFlow()
		: this(0.0m, AirFlowUnits.m3s, new Text(""))
	{
	}

	/// <summary>
	/// AirFlow value.
	/// </summary>
	public AirFlow(decimal value, AirFlowUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>Factor that brings a value in the unit to cubic meters per second.</summary>
	private static readonly Dictionary<AirFlowUnits, decimal> factorToBaseUnit = new()
	{
		{AirFlowUnits.m3s, 1m},
		{AirFlowUnits.ls, 0.001m},
		{AirFlowUnits.m3h, 1m / 3600m},
	};

	/// <summary>Factor that brings a value in cubic meters per second to the unit.</summary>
	private static readonly Dictionary<AirFlowUnits, decimal> factorFromBaseUnit = new()
	{
		{AirFlowUnits.m3s, 1m},
		{AirFlowUnits.ls, 1000m},
		{AirFlowUnits.m3h, 3600m},
	};

	protected override decimal GetScaleToBaseUnit(AirFlowUnits unit) => factorToBaseUnit[unit];

	protected override decimal GetScaleFromBaseUnit(AirFlowUnits unit) => factorFromBaseUnit[unit];

	internal override AirFlowUnits GetDefaultUnit() => AirFlowUnits.m3s;

	public AirFlow DeepCopy()
	{
		AirFlow x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>Pressure parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Pressure : ConvertableIRTParam<PressureUnits>, ICopyable<Pressure>
{
	/// <summary>Pressure value in 0.0 pascal.</summary>
	public Pressure()
		: this(0.0m, PressureUnits.Pa, new Text(""))
	{
	}

	/// <summary>
	/// Pressure value.
	/// </summary>
	public Pressure(decimal value, PressureUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>Factor that brings a value in the unit to pascal.</summary>
	private static readonly Dictionary<PressureUnits, decimal> factorToBaseUnit = new()
	{
		{PressureUnits.Pa, 1m},
		{PressureUnits.kPa, 1000m},
	};

	/// <summary>Factor that brings a value in pascal to the unit.</summary>
	private static readonly Dictionary<PressureUnits, decimal> factorFromBaseUnit = new()
	{
		{PressureUnits.Pa, 1m},
		{PressureUnits.kPa, 0.001m},
	};

	protected override decimal GetScaleToBaseUnit(PressureUnits unit) => factorToBaseUnit[unit];

	protected override decimal GetScaleFromBaseUnit(PressureUnits unit) => factorFromBaseUnit[unit];

	internal override PressureUnits GetDefaultUnit() => PressureUnits.Pa;

	public Pressure DeepCopy()
	{
		Pressure x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>Humidity parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Humidity : ConvertableIRTParam<HumidityUnits>, ICopyable<Humidity>
{
	/// <summary>Relative humidity in 0.0 percent.</summary>
	public Humidity()
		: this(0.0m, HumidityUnits.procent, new Text(""))
	{
	}

	/// <summary>
	/// Humidity value.
	/// </summary>
	public Humidity(decimal value, HumidityUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>There is only one unit, so no value is ever scaled.</summary>
	protected override decimal GetScaleToBaseUnit(HumidityUnits unit) => 1m;

	protected override decimal GetScaleFromBaseUnit(HumidityUnits unit) => 1m;

	internal override HumidityUnits GetDefaultUnit() => HumidityUnits.procent;

	public Humidity DeepCopy()
	{
		Humidity x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>Enthalpy parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Enthalpy : ConvertableIRTParam<EnthalpyUnits>, ICopyable<Enthalpy>
{
	/// <summary>Enthalpy in 0.0 kJ/kg.</summary>
	public Enthalpy()
		: this(0.0m, EnthalpyUnits.kJkg, new Text(""))
	{
	}

	/// <summary>
	/// Enthalpy value.
	/// </summary>
	public Enthalpy(decimal value, EnthalpyUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>There is only one unit, so no value is ever scaled.</summary>
	protected override decimal GetScaleToBaseUnit(EnthalpyUnits unit) => 1m;

	protected override decimal GetScaleFromBaseUnit(EnthalpyUnits unit) => 1m;

	internal override EnthalpyUnits GetDefaultUnit() => EnthalpyUnits.kJkg;

	public Enthalpy DeepCopy()
	{
		Enthalpy x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>Velocity parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class Velocity : ConvertableIRTParam<VelocityUnits>, ICopyable<Velocity>
{
	/// <summary>Velocity in 0.0 m/s.</summary>
	public Velocity()
		: this(0.0m, VelocityUnits.ms, new Text(""))
	{
	}

	/// <summary>
	/// Velocity value.
	/// </summary>
	public Velocity(decimal value, VelocityUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>There is only one unit, so no value is ever scaled.</summary>
	protected override decimal GetScaleToBaseUnit(VelocityUnits unit) => 1m;

	protected override decimal GetScaleFromBaseUnit(VelocityUnits unit) => 1m;

	internal override VelocityUnits GetDefaultUnit() => VelocityUnits.ms;

	public Velocity DeepCopy()
	{
		Velocity x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}

/// <summary>FluidContent parameter class with unit conversion.</summary>
[System.Serializable, System.Runtime.Serialization.DataContract]
public class FluidContent : ConvertableIRTParam<FluidContentUnits>, ICopyable<FluidContent>
{
	/// <summary>Fluid content in 0.0 percent.</summary>
	public FluidContent()
		: this(0.0m, FluidContentUnits.procent, new Text(""))
	{
	}

	/// <summary>
	/// FluidContent value.
	/// </summary>
	public FluidContent(decimal value, FluidContentUnits unit, Text text)
	{
		ValueUnit.SetValue(value, (Units)unit);
		Text = text;
	}

	/// <summary>There is only one unit, so no value is ever scaled.</summary>
	protected override decimal GetScaleToBaseUnit(FluidContentUnits unit) => 1m;

	protected override decimal GetScaleFromBaseUnit(FluidContentUnits unit) => 1m;

	internal override FluidContentUnits GetDefaultUnit() => FluidContentUnits.procent;

	public FluidContent DeepCopy()
	{
		FluidContent x = new();
		x.Text = Text.DeepCopy();
		x.ValueUnit = ValueUnit.DeepCopy();
		return x;
	}
}
