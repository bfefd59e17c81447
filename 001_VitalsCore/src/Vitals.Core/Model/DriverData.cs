namespace Vitals.Core.Model;

/// <summary>Device and driver state: devices in an error state now, and drivers that changed recently.</summary>
public sealed record DriverData
{
    public bool         Available { get; set; }                           // device enumeration queryable
    public List<DeviceInfo>     Devices { get; set; } = [];               // devices currently in an error state
    public List<DriverChange>   Changes { get; set; } = [];               // driver changes
}

/// <summary>A single driver change on a device.</summary>
public sealed record DriverChange(DateTime Time, string InstanceId, string DriverName, string Provider, string Version);

/// <summary>A device currently reporting an error state.</summary>
public sealed record DeviceInfo
{
    /// <summary>
    /// The string members default to empty rather than null, and init makes each record fixed once
    /// built.
    /// </summary>
    public string  Name           { get; init; } = "";                    // friendly name
    public string  Class          { get; init; } = "";                    // device class
    public string  Manufacturer   { get; init; } = "";                    // driver manufacturer
    /// <summary>
    /// DriverChange carries an InstanceId too, so changes can be matched to an error device through
    /// this key.
    /// </summary>
    public string  InstanceId     { get; init; } = "";                    // PnP instance id
    public int     ErrorCode      { get; init; }                          // CONFIGMGR error code
    public string  DriverProvider { get; init; } = "";                    // driver provider
    public string  DriverVersion  { get; init; } = "";                    // driver version
    /// <summary>
    /// Nullable, unlike the strings: null means no driver date was set.
    /// </summary>
    public DateTime? DriverDate   { get; init; }                          // driver date
}
