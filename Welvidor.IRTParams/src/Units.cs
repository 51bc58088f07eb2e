namespace Welvidor.IRTParams;

/// <summary>
/// Every unit a parameter can have. The unit enums of the parameter classes take their numeric values
/// from here, because values are cast between them by number.
/// </summary>
public enum Units
{
	NoUnit, A, a, Celcius, Ch, cm, dB, dBA, DN, Fahrenheit, g, h, Hz, Kelvin, kg, kgkg, kgm3, kgs, kJkg, km3h, kmh, kPa,
	kW, kWh, kWm3s, l, ls, m, m3, m3h, m3s, mh, mm, ms, Pa, procent, rpm, s, V, W
}

public enum TemperaturUnits
{
	Celcius = Units.Celcius, Fahrenheit = Units.Fahrenheit, Kelvin = Units.Kelvin
}

public enum WaterFlowUnits
{
	ls = Units.ls, m3s = Units.m3s, m3h = Units.m3h, kgs = Units.kgs, km3h = Units.km3h
}

public enum LengthUnits
{
	mm = Units.mm, Millimeters = Units.mm, cm = Units.cm, m = Units.m, Meters = Units.m
}

public enum AirFlowUnits
{
	m3s = Units.m3s, ls = Units.ls, LitersPerSecond = Units.ls, m3h = Units.m3h
}

public enum HumidityUnits
{
	procent = Units.procent
}

public enum EnthalpyUnits
{
	kJkg = Units.kJkg
}

public enum PressureUnits
{
	Pa = Units.Pa, kPa = Units.kPa
}

public enum VelocityUnits
{
	ms = Units.ms
}

public enum FluidContentUnits
{
	procent = Units.procent
}

public enum FluidTypes
{
	Water
}

public enum RefrigerantTypes
{
	R404A
}
