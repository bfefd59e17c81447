using System.Collections.Generic;

namespace Vitals.Core.Model;

/// <summary>
/// The full record of one Vitals checkup - every signal the collector layer
/// could pull off this machine, plus notes about what couldn't be collected and
/// why.
/// </summary>
public sealed record CheckupData
{
    /// <summary>When the snapshot was assembled, local time.</summary>
    public DateTime CollectedAt { get; init; }
    /// <summary>Display name of the computer.</summary>
    public string MachineName { get; init; } = "";
    /// <summary>Model/product label of the computer.</summary>
    public string Model { get; init; } = "";
    /// <summary>True if the tool was running elevated at snapshot time.</summary>
    public bool IsAdmin { get; init; }
    /// <summary>True if a battery was detected (i.e. this is a laptop).</summary>
    public bool IsLaptop { get; init; }

    // Each domain below is populated by its own collector.
    public BootData        Boot        { get; set; } = new();
    /// <summary>
    /// These domains start as empty instances, so a skipped collector leaves defaults rather than
    /// null. They use set rather than init, so they can be assigned after the record is built.
    /// </summary>
    public DiskData        Disk        { get; set; } = new();
    /// <summary>
    /// Unlike its neighbours, Battery has no default and stays null until assigned, so readers must
    /// null-check it rather than rely on an empty instance. IsLaptop is a separate flag and does
    /// not guarantee this is set.
    /// </summary>
    public BatteryData?    Battery     { get; set; }
    public StabilityData   Stability   { get; set; } = new();
    public PerformanceData Performance { get; set; } = new();
    public SecurityData    Security    { get; set; } = new();
    public UpdateData      Updates     { get; set; } = new();
    public DriverData      Drivers     { get; set; } = new();
    public CoolingData     Cooling     { get; set; } = new();
    public SleepData       Sleep       { get; set; } = new();
    public NetworkData     Network     { get; set; } = new();
    public PrivacyData     Privacy     { get; set; } = new();
    /// <summary>Optional; null when battery history is unavailable.</summary>
    public BatteryHistory? BatteryHistory { get; set; }
    /// <summary>One entry per collector that failed or was skipped.</summary>
    public List<CollectorNote> Notes { get; init; } = new();
}

/// <summary>
/// A single note from the collection pass.
/// </summary>
/// <param name="Collector">Which collector the note is about, e.g. "Network".</param>
/// <param name="Message">A short, human-readable reason.</param>
/// <param name="NeedsAdmin">
/// True when more data could be collected by relaunching elevated.
/// </param>
public sealed record CollectorNote(
    string Collector,
    string Message,
    bool NeedsAdmin = false);
