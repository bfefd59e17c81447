/*
 * Two rules read the performance snapshot, and each emits at most one finding. MemoryRule flags
 * memory pressure, and CpuThrottleRule flags a CPU held below nominal clock while busy. Message
 * arguments are formatted through ctx.Size or ctx.Culture, while evidence lines use fixed
 * interpolated formats. Each finding passes either a fixed key string or null in the argument slot
 * before the evidence.
 */
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

public sealed class MemoryRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var p = d.Performance;
        // A zero RAM total means the snapshot has no memory data, so the rule stays silent.
        if (p.TotalRamBytes == 0) yield break;
        var ram = ctx.Size(p.TotalRamBytes);

        // Commit is checked first. At 95% commit and 95% load, only memory.commit is raised, not
        // memory.load.
        if (p.CommitPercent >= 90)
        {
            yield return ctx.Make("memory.commit", Area.Performance, Severity.High, Confidence.Medium, Impact.Large,
                [ram, p.CommitPercent.ToString("0", ctx.Culture)], "startup-cleanup",
                Evidence(p));
        }
        else if (p.MemoryLoadPercent >= 90)
        {
            yield return ctx.Make("memory.load", Area.Performance, Severity.Medium, Confidence.Low, Impact.Noticeable,
                [ram, p.MemoryLoadPercent], "startup-cleanup", Evidence(p));
        }
    }

    private static string[] Evidence(PerformanceData p) =>
    [
        $"RAM {p.TotalRamBytes:N0} bytes, in use {p.MemoryLoadPercent}%",
        $"Commit {p.CommitUsedBytes:N0}/{p.CommitLimitBytes:N0} ({p.CommitPercent:0}%)",
    ];
}

/// <summary>CPU held below nominal clock while demanded.</summary>
public sealed class CpuThrottleRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var p = d.Performance;
        // Both readings must be present, and utility under load must be at least 70. A CPU that
        // was not busy says nothing about throttling.
        if (p.CpuPerfUnderLoadPercent is not { } perf ||
            p.CpuUtilityUnderLoadPercent is not { } util || util < 70) yield break;
        // Example: utility 85 with performance 60 raises a finding; performance 70 does not.
        if (perf >= 70) yield break;

        // Matches either an English or a French plan name, case-insensitively. Only a match
        // attaches the "power-plan" key.
        var savingPlan = p.PowerPlan.Contains("saver", StringComparison.OrdinalIgnoreCase) ||
                         p.PowerPlan.Contains("économie", StringComparison.OrdinalIgnoreCase);

        // On battery the finding uses a separate id and lower severity and confidence. An empty
        // plan name is shown as "?".
        yield return ctx.Make(
            p.OnBattery ? "cpu.slow.battery" : "cpu.throttled",
            Area.Performance,
            p.OnBattery ? Severity.Low : Severity.Medium,
            p.OnBattery ? Confidence.Low : Confidence.Medium,
            Impact.Noticeable,
            [perf.ToString("0", ctx.Culture), p.PowerPlan.Length > 0 ? p.PowerPlan : "?"],
            savingPlan ? "power-plan" : null,
            [
                $"Under load: {perf:0}% of nominal clock at {p.CpuUtilityUnderLoadPercent:0}% utility",
                $"On battery: {p.OnBattery}",
                $"Power plan: {p.PowerPlan}",
            ]);
    }
}
