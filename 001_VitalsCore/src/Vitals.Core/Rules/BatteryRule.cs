/*
 * Grades a reported battery's health percentage into one finding, or yields nothing when capacity
 * data is missing.
 */
using System;
using System.Collections.Generic;
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// Battery health. This rule uses only data and emits only plain findings.
public sealed class BatteryRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var b = d.Battery;
        // Both capacities must be positive, so unreported or zero values yield no finding.
        if (b is null || b.DesignCapacityMWh <= 0 || b.FullChargeCapacityMWh <= 0)
            yield break; // no battery / not reported — say nothing

        double h = b.HealthPercent;
        // For example, health 65 is Medium, giving "battery.worn" with large impact, while 85 is
        // Info, giving "battery.ok".
        var sev = h < 50 ? Severity.Critical : h < 70 ? Severity.Medium : h < 80 ? Severity.Low : Severity.Info;
        // Capacities are passed in Wh, and an unknown cycle count shows as "?".
        yield return ctx.Make(sev == Severity.Info ? "battery.ok" : "battery.worn", Area.Battery, sev, Confidence.High, sev >= Severity.Medium ? Impact.Large : Impact.Small,
            new object[] { Math.Round(h).ToString("0", ctx.Culture), b.CycleCount?.ToString(ctx.Culture) ?? "?", b.FullChargeCapacityMWh / 1000d, b.DesignCapacityMWh / 1000d },
            evidence: new[] { $"Design {b.DesignCapacityMWh} mWh, full charge {b.FullChargeCapacityMWh} mWh, cycles {b.CycleCount?.ToString(ctx.Culture) ?? "?"} ({b.Source})" });
    }
}
