namespace Vitals.Core.Rules;

/// <summary>
/// A finding the person told checkup to stay quiet about, remembered by its
/// <see cref="Key"/>, which is the rule identifier joined to whatever the
/// finding is about, so the same rule on another subject still gets through.
/// </summary>
public sealed record IgnoredFinding(string Key, string Title, DateTime IgnoredAt, Severity Severity, DateTime? Latest);

/// <summary>
/// Which of a day's findings still wants to be seen. Separated from the
/// command line that does the reading and writing so what counts as a repeat
/// can be looked at on its own.
/// </summary>
public static class Ignoring
{
    /// <summary>
    /// Splits what was found into what is shown and what is held back, and says
    /// which of the held ones came back. A repeat means it is now worse than it
    /// was, or that it happened after it was last recorded.
    /// </summary>
    public static (IReadOnlyList<Finding> Shown, IReadOnlyList<Finding> Hidden, IReadOnlyList<string> Returned)
        Apply(IEnumerable<Finding> findings, IEnumerable<IgnoredFinding> ignored)
    {
        // When a key is stored more than once, the last entry in input order wins.
        var map   = ignored.GroupBy(i => i.Key).ToDictionary(g => g.Key, g => g.Last());
        var shown = new List<Finding>();
        var hid   = new List<Finding>();
        var back  = new List<string>();

        foreach (var f in findings)
        {
            // A finding never ignored is always shown and never counted as returned.
            if (!map.TryGetValue(f.Key, out var i)) { shown.Add(f); continue; }

            if (HappenedAgain(f, i)) { shown.Add(f); back.Add(f.Key); }
            else hid.Add(f);
        }

        return (shown, hid, back);
    }

    /// <summary>
    /// Whether a held finding came back. It has when it is graver than it was,
    /// or when it was seen again after it was last recorded, since what was set
    /// down was the position on that day.
    /// </summary>
    public static bool HappenedAgain(Finding f, IgnoredFinding i)
    {
        // Only a strictly higher severity counts. The same or a lower one stays hidden.
        if (f.Severity > i.Severity)
            return true;

        // A finding without a time never returns on time alone. It is compared with the recorded
        // time, or with when it was ignored if none was kept.
        return f.Latest is { } latest && latest > (i.Latest ?? i.IgnoredAt);
    }
}
