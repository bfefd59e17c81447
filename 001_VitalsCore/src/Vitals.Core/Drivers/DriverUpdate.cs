/*
 * Immutable record holding one driver update's details; title, class and manufacturer must be set
 * when it is created.
 */
using System;

namespace Vitals.Core.Drivers;

public sealed record DriverUpdate
{
    public required string Title { get; init; }
    public required string Class { get; init; }
    public required string Manufacturer { get; init; }
    public DateTime? Date { get; init; }
    /// <summary>
    /// Unset identifiers and reason default to empty strings, not null.
    /// </summary>
    public string HardwareId { get; init; } = "";
    public string UpdateId { get; init; } = "";
    public DriverAdvice Advice { get; init; }
    public string Reason { get; init; } = "";
}
