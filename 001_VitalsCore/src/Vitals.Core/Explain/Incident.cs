namespace Vitals.Core.Explain;

/// <summary>An incident identified by the name.</summary>
public sealed record Incident
{
    public required ErrorKind Kind { get; init; }

    /// <summary>The first error combining this incident. Undefined incidents are null.</summary>
    public ErrorEntry Entry { get; init; }

    /// <summary>Match to the incident catalog.</summary>
    public required string Code { get; init; }

    /// <summary>The specific thing a grouped incident is about. Required in-text, otherwise it'll be empty.</summary>
    public string Subject { get; init; } = "";
    public required string Headline { get; init; }
    public required string Meaning { get; init; }
    public required string What { get; init; }
    public required IReadOnlyList<string> Fix { get; init; }
    public required Rules.Severity Severity { get; init; }

    /// <summary>Harmless incidents just add to the count.</summary>
    public bool Harmless { get; init; }
    /// <summary>
    /// Total occurrences. A value of 1 or less makes the insight trend Once, whatever Times holds.
    /// </summary>
    public required int Count { get; init; }
    public required DateTime First { get; init; }
    /// <summary>
    /// Compared with DateTime.Now for the last-24-hours note, so it should be on the same local
    /// clock.
    /// </summary>
    public required DateTime Last { get; init; }

    /// <summary>For grouped incidents — see <see cref="Subject"/>.</summary>
    public IReadOnlyList<DateTime> Times { get; init; } = [];

    /// <summary>The original text in English — for those who want to search the web.</summary>
    public required string Technical { get; init; }
}
