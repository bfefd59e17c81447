namespace Vitals.Core;

/// <summary>
/// How far back the stability collectors look. Shared so the report header and the collectors
/// can never disagree about the window they describe.
/// </summary>
public sealed record CheckupOptions
{
    /// <summary>
    /// The cooling collector takes both its event window and the Days it reports from this value.
    /// </summary>
    public int StabilityDays { get; init; } = 14;
    public int UpdateDays { get; init; } = 30;
    public bool CpuLoadTest { get; init; } = true;
}
