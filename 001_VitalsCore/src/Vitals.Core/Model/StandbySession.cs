namespace Vitals.Core.Model;

/// <summary>A continuous time spent asleep, with the battery percent burned.</summary>
public sealed record StandbySession(
    DateTime End, double Hours, bool OnBattery, double DrainPercent, double DeepPercent);
