using System.Collections.Generic;

namespace Vitals.Core.Model;

/// <summary>
/// Boot path data.
/// </summary>
public sealed record BootData
{
    /// <summary>
    /// True when boot timing could be read.
    /// </summary>
    public bool BootEventsAvailable { get; set; }

    /// <summary>Recent boots with total, main-path, and post-boot timings.</summary>
    public List<BootRecord> Boots { get; set; } = new();

    /// <summary>Recent startup apps that delayed startup.</summary>
    public List<StartupDelay> SlowStartupApps { get; set; } = new();

    /// <summary>Startup entries.</summary>
    public List<StartupItem> StartupItems { get; set; } = new();
}

/// <summary>
/// Timing for one boot.
/// </summary>
public sealed record BootRecord(
    DateTime Time,
    int BootMs,
    int MainPathMs,
    int PostBootMs);
