using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core;

/// <summary>Rolled-up status for a single Area.</summary>
public sealed record AreaSummary(
    Area Area,
    string Name,
    AreaStatus Status,
    string StatusText,
    IReadOnlyList<Measure> Measures,
    IReadOnlyList<Finding> Findings,
    IReadOnlyList<CollectorNote> Notes)
{
    /// <summary>
    /// Not a positional parameter, so set it with an initializer or with-expression; it still
    /// counts in record equality.
    /// </summary>
    public string Line { get; init; } = "";
}

/// <summary>One measured value of an area, with its verdict.</summary>
public sealed record Measure(string Label, string Value, string Verdict, MeasureLevel Level);
