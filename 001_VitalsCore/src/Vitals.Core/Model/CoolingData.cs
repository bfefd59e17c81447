namespace Vitals.Core.Model;

/// <summary>GPU thermal-limit and thermal-shutdown state: current limits per GPU, and the recent event history.</summary>
public sealed record CoolingData
{
    /// <summary>
    /// Defaults to 14 days. The event lists are not trimmed here, so keeping them within this
    /// window is up to whoever fills them.
    /// </summary>
    public int         Days            { get; set; } = 14;                       // event history window
    public List<GpuThermal> Gpus          { get; set; } = [];                  // per-GPU limit and throttle flags
    /// <summary>
    /// Defaults to false, so empty event lists cannot by themselves be told apart from a quiet
    /// period.
    /// </summary>
    public bool        EventsAvailable { get; set; }                             // event log queryable
    public List<DatedEvent>   FirmwareLimits   { get; set; } = [];              // firmware thermal-limit events
    public List<DatedEvent>   ThermalShutdowns { get; set; } = [];              // emergency-shutdown events
}
