namespace Vitals.Core.Model;

/// <summary>Daily capacity points plus runtime-at-now / runtime-at-full estimates.</summary>
public sealed record BatteryHistory
{
    public List<CapacityPoint> Capacity { get; set; } = new();
    /// <summary>
    /// Nullable so a missing estimate stays distinct from a zero runtime.
    /// </summary>
    public TimeSpan? RuntimeNow { get; set; }
    public TimeSpan? RuntimeNew { get; set; }
}
