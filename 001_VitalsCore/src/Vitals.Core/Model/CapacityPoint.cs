namespace Vitals.Core.Model;

/// <summary>One daily capacity sample, in mWh.</summary>
public sealed record CapacityPoint(DateTime Date, long FullChargeMWh, long DesignMWh);
