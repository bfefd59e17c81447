using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Produces finding "update.stuck" when the same update keeps failing: at least three failures
/// with the same title and no later successful install of that update.
/// </summary>
public sealed class WindowsUpdateRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        UpdateData u = d.Updates;

        // Titles must match exactly. A group clears only if an install of that title is strictly
        // later than its newest failure, so an equal timestamp stays stuck. Sorting by count puts
        // the most frequent failure first.
        List<IGrouping<string, UpdateFailure>> stuck = u.Failures
            .Where(f => !IsBenign(f))
            .GroupBy(f => f.Title)
            .Where(g => g.Count() >= 3)
            .Where(g => !u.Installed.Any(i => i.Title == g.Key && i.Time > g.Max(f => f.Time)))
            .OrderByDescending(g => g.Count())
            .ToList();
        if (stuck.Count == 0)
        {
            yield break;
        }

        IGrouping<string, UpdateFailure> worst = stuck[0];
        // Args are positional for the text keys: title, failure count, days, first listed error
        // code, stuck count.
        yield return ctx.Make("update.stuck", Area.Updates,
            stuck.Count >= 2 || worst.Count() >= 6 ? Severity.Medium : Severity.Low,
            Confidence.High, Impact.Noticeable,
            new object[] { worst.Key, worst.Count(), u.Days, worst.First().ErrorCode, stuck.Count },
            evidence: stuck.Select(g => $"{g.Key}: failed {g.Count()}x, last {g.Max(f => f.Time):yyyy-MM-dd}, codes {string.Join(",", g.Select(f => f.ErrorCode).Distinct())}"));
    }

    /// <summary>
    /// Failures with error code 0x80073D02 are treated as benign and not counted.
    /// </summary>
    internal static bool IsBenign(UpdateFailure f) => f.ErrorCode.Equals("0x80073D02", StringComparison.OrdinalIgnoreCase);
}
