using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Memory dumps from blue screens - the clearest "something below the OS
/// broke" signal there is. The bug-check code usually names the culprit
/// family (page fault, memory corruption, driver, ...).
/// </summary>
public sealed class BlueScreenRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var bsods = d.Stability.BlueScreens;
        // The early exit keeps Max below from throwing on an empty list.
        if (bsods.Count == 0) yield break;

        // Most frequent code comes first. Trim drops the trailing space when Describe gives
        // nothing.
        var codes = bsods.GroupBy(x => x.BugCheckCode)
                         .OrderByDescending(g => g.Count())
                         .Select(g => (g.Key + " " + BugChecks.Describe(g.Key)).Trim())
                         .ToList();

        yield return ctx.Make(
            "stability.bsod", Area.Stability,
            bsods.Count >= 3 ? Severity.Critical : Severity.Medium,
            Confidence.High, Impact.Large,
            new object[] { bsods.Count, d.Stability.Days, string.Join("; ", codes) },
            evidence: bsods.Select(x => $"{x.Time:yyyy-MM-dd HH:mm} {x.BugCheckCode} {x.DumpFile}"))
            with { Latest = bsods.Max(x => x.Time) };
    }
}

/// <summary>
/// Kernel-Power 41 that has no matching blue screen: dirty power cuts.
/// (A 41 paired with a BSOD is just the consequence - reported above.)
/// </summary>
public sealed class UnexpectedShutdownRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        // A Kernel-Power 41 within 30 minutes either side of any blue screen counts as that
        // crash's aftermath and is left out here. Only the unmatched ones remain.
        var dirty = d.Stability.UnexpectedShutdowns.Where(s =>
            !d.Stability.BlueScreens.Any(b => Math.Abs((b.Time - s.Time).TotalMinutes) < 30)).ToList();
        if (dirty.Count == 0) yield break;

        yield return ctx.Make(
            "stability.shutdown", Area.Stability,
            dirty.Count >= 3 ? Severity.Medium : Severity.Low,
            Confidence.Medium, Impact.Large,
            new object[] { dirty.Count, d.Stability.Days },
            evidence: dirty.Select(s => $"{s.Time:yyyy-MM-dd HH:mm} Kernel-Power 41 {s.Detail}"))
            with { Latest = dirty.Max(s => s.Time) };
    }
}

/// <summary>
/// Application crashes / hangs. One crash is noise - a wall of them
/// for one program points at that program or one of its faulting
/// modules, which is the actionable part.
/// </summary>
public sealed class AppCrashRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        // Group by the faulting exe: a given bad build crashes every
        // time it launches, a healthy one never does.
        var apps = d.Stability.AppCrashes.GroupBy(c => c.App, StringComparer.OrdinalIgnoreCase)
            .Select(g => (Name: g.OrderByDescending(c => c.DisplayName.Length).First().DisplayName,
                          Count: g.Count(),
                          Hangs: g.Count(c => c.Hang),
                          Module: TopModule(g),
                          App: g.Key,
                          Latest: g.Max(c => c.Time)))
            .Where(a => a.Count >= 3 && a.Name.Length > 0)
            .OrderByDescending(a => a.Count)
            .ToList();
        // Only programs with at least three crashes or hangs and a non-empty display name get this
        // far.
        if (apps.Count == 0) yield break;

        // The list is sorted by count, so the first entry is the worst. Up to three runners-up go
        // into the text, or "-" when there are none.
        var worst = apps[0];
        var others = apps.Skip(1).Take(3).Select(a => $"{a.Name} ({a.Count})").ToList();
        yield return ctx.Make(
            "stability.app_crash", Area.Stability,
            worst.Count >= 5 ? Severity.Low : Severity.Info,
            Confidence.High, Impact.Noticeable,
            new object[] { worst.Name, worst.Count, d.Stability.Days, worst.Module, others.Count > 0 ? string.Join(", ", others) : "-" },
            evidence: apps.Select(a => $"{a.Name}: {a.Count} ({a.Hangs} hangs), module {a.Module}"))
            with { Subject = worst.App, Latest = worst.Latest };
    }

    /// <summary>
    /// Crashes with an empty module name are skipped. On equal counts, the module seen first wins
    /// because the ordering is stable. Returns "?" when no crash names a module.
    /// </summary>
    private static string TopModule(IEnumerable<AppCrash> crashes) =>
        crashes.Where(c => c.Module.Length > 0).GroupBy(c => c.Module, StringComparer.OrdinalIgnoreCase)
               .OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault() ?? "?";
}
