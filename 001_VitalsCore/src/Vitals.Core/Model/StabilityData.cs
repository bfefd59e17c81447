namespace Vitals.Core.Model;

/// <summary>
/// The event-log crash counts and the reliability index, read over a trailing window of
/// <c>Days</c> (default 14).
/// </summary>
public sealed record StabilityData
{
    /// <summary>Length of the trailing window, in days.</summary>
    public int Days { get; set; } = 14;

    /// <summary>
    /// Reliability index over the window; <c>null</c> when it is not available.
    /// </summary>
    public double? StabilityIndex { get; set; }

    /// <summary>Unexpected (non-clean) shutdown events.</summary>
    public List<DatedEvent> UnexpectedShutdowns { get; set; } = new();

    /// <summary>OS bug checks.</summary>
    public List<BlueScreen> BlueScreens { get; set; } = new();

    /// <summary>Faulting-application events.</summary>
    public List<AppCrash> AppCrashes { get; set; } = new();

    /// <summary>Live kernel events.</summary>
    public List<DatedEvent> LiveKernelEvents { get; set; } = new();

    /// <summary>Windows services recorded as failed.</summary>
    public List<ServiceFailure> ServiceFailures { get; set; } = new();

    /// <summary>System error sources.</summary>
    public List<ErrorSource> SystemErrorSources { get; set; } = new();

    /// <summary>Storage/disk events.</summary>
    public List<SystemEvent> StorageEvents { get; set; } = new();

    /// <summary>Hardware error events.</summary>
    public List<SystemEvent> HardwareErrors { get; set; } = new();
}

/// <summary>OS bug-check event — STOP code, dump file name, and the leading parameters.</summary>
public sealed record BlueScreen(
    DateTime Time,
    string BugCheckCode,
    string? DumpFile = null,
    IReadOnlyList<string>? Parameters = null);

/// <summary>Generic time-stamped event.</summary>
public sealed record DatedEvent(DateTime Time, string Detail);

/// <summary>Generic system-log event for storage/hardware buckets.</summary>
public sealed record SystemEvent(
    DateTime Time,
    string Provider,
    int Id,
    string Detail);
