using System;
using System.Collections.Generic;
using System.Linq;
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// Boot speed and slow startup entries. Every message is framed as a factual slowdown
/// with a number.
public sealed class BootRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var boot = d.Boot;
        if (!boot.BootEventsAvailable) yield break;

        // ----- Boot time over the last five boots -----
        var mains = boot.Boots.OrderByDescending(b => b.Time).Take(5).Select(b => b.MainPathMs).Where(ms => ms > 0).OrderBy(ms => ms).ToList();
        // A median needs at least two of the newest five boots with a positive time; zero or
        // negative times are dropped.
        if (mains.Count >= 2)
        {
            // With an even count this takes the upper middle. Example: 40, 55, 62 and 90 s gives
            // 62 s, so Medium.
            var median = mains[mains.Count / 2];
            // 60 s or more is Medium, 120 s or more Critical.
            if (median >= 60_000)
            {
                yield return ctx.Make("boot.slow", Area.Boot, median >= 120_000 ? Severity.Critical : Severity.Medium,
                    Confidence.High, Impact.Large,
                    new object[] { ctx.Seconds(median), mains.Count }, "startup-cleanup",
                    evidence: mains.Select(ms => $"Boot to desktop: {ms} ms"));
            }
        }

        // ----- Slow startup from the last month (per entry) -----
        var since = d.CollectedAt.AddDays(-30);
        // Entries are grouped by name ignoring case and averaged; the first entry's friendly name
        // is shown, or the group key when it is empty.
        var slow = boot.SlowStartupApps
            .Where(a => a.Time >= since)
            .GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => (Name: g.First().FriendlyName.Length > 0 ? g.First().FriendlyName : g.Key, AvgMs: (int)g.Average(a => a.DegradationMs), Count: g.Count()))
            .Where(a => a.AvgMs >= 1000) // only what the user could feel
            .OrderByDescending(a => a.AvgMs)
            .Take(3)
            .ToList();
        if (slow.Count > 0)
        {
            // Severity uses the sum of at most three entries. Example: 6 s plus 5 s is 11 s, so
            // Medium.
            yield return ctx.Make("boot.slow_apps", Area.Boot, slow.Sum(a => a.AvgMs) >= 10_000 ? Severity.Medium : Severity.Low,
                Confidence.High, Impact.Noticeable,
                new object[] { string.Join(", ", slow.Select(a => a.Name + " (+" + ctx.Seconds(a.AvgMs) + ")")), ctx.Seconds(slow.Sum(a => a.AvgMs)) }, "startup-cleanup",
                evidence: slow.Select(a => $"{a.Name}: +{a.AvgMs} ms avg over {a.Count} boot(s)"));
        }
    }
}

/// Startup entries from the Registry/Startup folder when there is no boot event log.
public sealed class StartupRule : IRule
{
    static readonly string[] Essentials = { "SecurityHealth", "WindowsDefender", "RtkAudUService", "Windows Security notification icon" };

    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        // This only runs without the boot event log, so it never overlaps the boot findings.
        if (d.Boot.BootEventsAvailable) yield break;
        var enabled = d.Boot.StartupItems.Where(i => i.Enabled && !IsWindowsEssential(i)).ToList();
        // Fewer than eight non-essential enabled entries give nothing; 15 or more give Medium.
        if (enabled.Count < 8) yield break;
        yield return ctx.Make("startup.many", Area.Boot, enabled.Count >= 15 ? Severity.Medium : Severity.Low, Confidence.Low, Impact.Noticeable,
            new object[] { enabled.Count, string.Join(", ", enabled.Take(6).Select(i => i.Name)) }, "startup-cleanup",
            evidence: enabled.Select(i => $"{i.Source}: {i.Name}"));
    }

    public static bool IsWindowsEssential(StartupItem i) =>
        Essentials.Any(e => i.Name.Equals(e, StringComparison.OrdinalIgnoreCase));
}
