using System.Collections.Generic;

namespace Vitals.Core.Model;

public sealed record AppCrash(System.DateTime Time, string App, string Module, string ExceptionCode, bool Hang, string? Product = null)
{
    // "Reporter.exe" reads better as "Axis Manager (Reporter.exe)" than as just the file name.
    public string DisplayName => !string.IsNullOrWhiteSpace(Product) && !Product.Equals(App, System.StringComparison.OrdinalIgnoreCase)
        ? $"{Product} ({App})"
        : App;
}

public sealed record ServiceFailure(System.DateTime Time, int EventId, string Service);

public sealed record ErrorSource(string Provider, int EventId, int Count, System.DateTime Last);

/// <summary>Volatile system state beyond raw RAM: commit charge, speed-shift CPU,
/// and whether we're on battery (which downclocks the CPU).</summary>
public sealed record PerformanceData
{
    public long TotalRamBytes { get; set; }
    public int MemoryLoadPercent { get; set; }
    public long CommitLimitBytes { get; set; }
    public long CommitUsedBytes { get; set; }
    /// <summary>
    /// Returns 0 instead of dividing when the limit is zero or unset, so a missing reading never
    /// yields NaN or Infinity. For example, 12 GB used of a 16 GB limit gives 75.
    /// </summary>
    public double CommitPercent => CommitLimitBytes > 0 ? 100.0 * CommitUsedBytes / CommitLimitBytes : 0;

    /// <summary>0-100% of base clock under load, via CallNtPowerInformation; null off-Windows/ARM.</summary>
    public double? CpuPerfUnderLoadPercent { get; set; }

    /// <summary>0-100% of base clock under load using the modern Processor Utility Rate (``\Processor Information(_Total)\% Processor Utility``).
    /// Preferred over CpuPerfUnderLoadPercent for detecting hardware-based throttling.</summary>
    public double? CpuUtilityUnderLoadPercent { get; set; }

    public bool OnBattery { get; set; }
    /// <summary>
    /// Defaults to an empty string, not null, when no plan is read.
    /// </summary>
    public string PowerPlan { get; set; } = "";
}

/// <summary>Antivirus/Defender health for the Security card.</summary>
public sealed record SecurityData
{
    /// <summary>
    /// Starts as an empty list, so an unpopulated record enumerates as having no products rather
    /// than throwing.
    /// </summary>
    public List<AntivirusProduct> Antivirus { get; set; } = new();
    public bool? DefenderRealTimeOn { get; set; }
    public int? DefenderSignatureAgeDays { get; set; }
}

public sealed record AntivirusProduct(string Name, bool Enabled, bool UpToDate);
