namespace Vitals.Core.Model;

/// <summary>
/// A startup app that measurably delayed startup.
/// </summary>
/// <param name="Name">The process or package name that was recorded.</param>
/// <param name="FriendlyName">A human-friendly name for display; may equal Name.</param>
/// <param name="TotalMs">Total time the app held things up, in milliseconds.</param>
/// <param name="DegradationMs">The portion of TotalMs attributable to interference with boot.</param>
/// <param name="Time">When the delay was recorded.</param>
public sealed record StartupDelay(
    string Name,
    string FriendlyName,
    int TotalMs,
    int DegradationMs,
    DateTime Time);
