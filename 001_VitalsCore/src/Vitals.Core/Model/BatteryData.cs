namespace Vitals.Core.Model;

/// <summary>
/// A single battery's identity and capacity. Both capacities are mWh. Full charge as a
/// percentage of design is the wear indicator, with <c>Source</c> naming where the number
/// came from.
/// </summary>
public sealed record BatteryData(
    string Name,
    long DesignCapacityMWh,
    long FullChargeCapacityMWh,
    int? CycleCount,
    string Source)
{
    /// <summary>
    /// 100.0 first keeps the math in double; 45000 of 50000 mWh gives 90. Zero design yields 0.
    /// </summary>
    public double HealthPercent =>
        DesignCapacityMWh > 0
            ? 100.0 * FullChargeCapacityMWh / DesignCapacityMWh
            : 0.0;
}
