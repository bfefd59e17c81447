/*
 * Records for a storage snapshot: DiskData groups volume and physical-disk lists, and each
 * physical disk may carry reliability counters.
 */
namespace Vitals.Core.Model;

public sealed record DiskData
{
    public List<VolumeInfo> Volumes { get; set; } = new();
    public List<PhysicalDiskInfo> PhysicalDisks { get; set; } = new();
}

public sealed record VolumeInfo(string Name, string Label, long TotalBytes, long FreeBytes, bool IsSystem)
{
    /// <summary>
    /// Yields 0 when TotalBytes is zero or negative, avoiding division by zero; for example, 25
    /// free of 100 total gives 25.0.
    /// </summary>
    public double FreePercent => TotalBytes > 0 ? 100.0 * FreeBytes / TotalBytes : 0;
}

public sealed record PhysicalDiskInfo
{
    public string DeviceId { get; init; } = "";
    public string FriendlyName { get; init; } = "";
    public string MediaType { get; init; } = "";
    public string BusType { get; init; } = "";
    public long SizeBytes { get; init; }
    public string Health { get; init; } = "";
    public List<string> OperationalStatus { get; init; } = new();
    public ReliabilityCounters? Reliability { get; init; }
}

/// <summary>
/// Every counter is nullable, so a missing value can stay null instead of reading as zero.
/// </summary>
public sealed record ReliabilityCounters(
    int? WearPercent,
    int? TemperatureC,
    int? TemperatureMaxC,
    long? PowerOnHours,
    long? ReadErrorsUncorrected,
    long? WriteErrorsUncorrected,
    long? StartStopCycles);
