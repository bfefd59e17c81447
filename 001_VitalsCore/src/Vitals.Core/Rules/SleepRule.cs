/*
 * Builds two sleep findings: battery drain while asleep on battery, and repeated night wakes
 * counted by Sleep.NightWakes. Each goes through ctx.Make with up to ten evidence lines and its
 * latest time.
 */
using System.Linq;
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Turns the recorded standby sessions and wake events into findings: how much battery
/// overnight standby cost, and whether the machine keeps waking itself.
/// </summary>
public sealed class SleepRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        SleepData sleep = d.Sleep;
        var away = sleep.Sessions.Where(x => x.OnBattery).ToList();
        double awayHours = away.Sum(x => x.Hours);
        if (awayHours >= 2)
        {
            // Total drain over total hours, not a mean of per-session rates: 3 h using 6% plus 1 h
            // using 0% gives 1.5%/h, just reaching Medium.
            double perHour = away.Sum(x => x.DrainPercent) / awayHours;
            if (perHour >= 1.5)
            {
                // The second argument projects an eight-hour night, so 2.0%/h shows as 16.
                yield return ctx.Make("sleep.drain", Area.Boot,
                    perHour >= 3 ? Severity.High : Severity.Medium,
                    Confidence.High, Impact.Noticeable,
                    [perHour.ToString("0.0", ctx.Culture), (perHour * 8).ToString("0", ctx.Culture),
                    awayHours.ToString("0", ctx.Culture)], null,
                    away.Take(10).Select(x => $"{x.End:yyyy-MM-dd HH:mm} asleep {x.Hours:0.0} h on battery, used {x.DrainPercent:0.0}%, deep sleep {x.DeepPercent:0}%"))
                    with { Latest = away.Max(x => x.End) };
            }
        }

        var wakes = Sleep.NightWakes(sleep);
        if (wakes.Count >= 5)
        {
            // Wakes with an empty source are skipped; if none names a source, the unknown-source
            // finding is used.
            string? worst = wakes.Where(w => w.Source.Length > 0).GroupBy(w => w.Source)
                .OrderByDescending(g => g.Count()).FirstOrDefault()?.Key;
            yield return ctx.Make(worst != null ? "sleep.wakes" : "sleep.wakes_unknown", Area.Boot,
                Severity.Low, Confidence.High, Impact.Small,
                [wakes.Count, sleep.Days, worst ?? ""], null,
                wakes.Take(10).Select(w => $"{w.Time.ToLocalTime():yyyy-MM-dd HH:mm} {w.Source}"))
                with { Latest = wakes.Max(w => w.Time) };
        }
    }
}
