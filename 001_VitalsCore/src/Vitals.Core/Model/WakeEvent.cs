namespace Vitals.Core.Model;

/// <summary>A sleep to wake transition over the retention window.</summary>
public sealed record WakeEvent(DateTime Time, string Source);
