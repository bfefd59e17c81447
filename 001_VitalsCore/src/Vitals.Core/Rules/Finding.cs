namespace Vitals.Core.Rules;

/// <summary>
/// One thing a rule noticed on the computer, and how much it matters, in terms
/// the person reading it can follow. Each line of the report carries one.
/// </summary>
public sealed record Finding
{
    /// <summary>
    /// Identifier of what the rule found.
    /// </summary>
    public required string Id { get; init; }
    /// <summary>
    /// Subsystem the finding belongs to.
    /// </summary>
    public required Area Area { get; init; }
    /// <summary>
    /// How serious it is, a bigger value is worse.
    /// </summary>
    public required Severity Severity { get; init; }
    /// <summary>
    /// How sure the rule is.
    /// </summary>
    public required Confidence Confidence { get; init; }
    /// <summary>
    /// How much the person is likely to feel it.
    /// </summary>
    public required Impact Impact { get; init; }

    /// <summary>
    /// What was noticed.
    /// </summary>
    public required string Title { get; init; }
    /// <summary>
    /// Why it means something.
    /// </summary>
    public required string Explanation { get; init; }
    /// <summary>
    /// What that tends to cost them.
    /// </summary>
    public required string ImpactText { get; init; }
    /// <summary>
    /// Steps to take for it.
    /// </summary>
    public required IReadOnlyList<string> FixSteps { get; init; }
    /// <summary>
    /// A course of action in the wording of a professional (optional).
    /// </summary>
    public string? ProRemedy { get; init; }
    /// <summary>
    /// The figures behind the finding.
    /// </summary>
    public IReadOnlyList<string> Evidence { get; init; } = Array.Empty<string>();
    /// <summary>
    /// What this finding is about (a name, a drive letter, a file path).
    /// </summary>
    public string? Subject { get; init; }
    /// <summary>
    /// When it was last seen (optional).
    /// </summary>
    public DateTime? Latest { get; init; }

    /// <summary>
    /// The stable identity of this finding: the identifier, alongside the subject
    /// when the finding is about something that can be named.
    /// </summary>
    public string Key => Subject is { Length: > 0 } s ? $"{Id}|{s}" : Id;

    /// <summary>
    /// Score for ordering. Confidence and impact only temper the severity.
    /// </summary>
    public double Score =>
        Weight(Severity)
        * Confidence switch { Confidence.High => 1.0, Confidence.Medium => 0.75, _ => 0.5 }
        * Impact switch { Impact.Large => 1.0, Impact.Noticeable => 0.85, _ => 0.7 };

    /// <summary>
    /// Returns the weight.
    /// </summary>
    /// <param name="s">The severity.</param>
    internal static double Weight(Severity s) => s switch
    {
        Severity.Critical => 100,
        Severity.High     => 60,
        Severity.Medium   => 30,
        Severity.Low      => 10,
        _                 => 0,
    };
}
