namespace Vitals.Core.Model;

/// <summary>A GPU temperature reading (and fan RPM when the laptop exposes one).</summary>
public sealed record GpuThermal(string Name, double TemperatureC, int? FanRpm);
