namespace Vitals.Core.Model;

/// <summary>Standby drain sessions and timer wakes over the retention window.</summary>
public sealed record SleepData
{
    public bool Available { get; set; }
    /// <summary>
    /// Retention window in days; defaults to 14, the same as NetworkData.Days.
    /// </summary>
    public int Days { get; set; } = 14;
    public List<StandbySession> Sessions { get; set; } = new();
    public List<WakeEvent> Wakes { get; set; } = new();
}
