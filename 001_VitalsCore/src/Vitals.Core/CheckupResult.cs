using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core;

/// <summary>A checkup's data and the findings the rules drew from it.</summary>
public sealed record CheckupResult(CheckupData Data, IReadOnlyList<Finding> Findings)
{
    /// <summary>100 less half the findings' scores, never below 0.</summary>
    public int HealthScore => (int)Math.Max(0, Math.Round(100 - Findings.Sum(f => f.Score) / 2));

    /// <summary>What is worth attention: Medium or graver, highest score first, at most five.</summary>
    public IReadOnlyList<Finding> Headline =>
        [.. Findings.Where(f => f.Severity >= Severity.Medium).OrderByDescending(f => f.Score).Take(5)];

    /// <summary>Everything else, highest score first.</summary>
    public IReadOnlyList<Finding> Details
    {
        get
        {
            var headline = Headline;
            return [.. Findings.Where(f => !headline.Contains(f)).OrderByDescending(f => f.Score)];
        }
    }
}
