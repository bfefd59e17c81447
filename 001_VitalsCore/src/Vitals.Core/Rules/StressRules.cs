/*
 * Two rules scan event lists gathered over the stability window, and each raises at most one
 * finding. Each rule splits events by Id into a serious group and a milder group. The serious
 * group wins whenever it has events. The milder group reports only past a count threshold.
 * Findings carry the event count and the window length in days as arguments, plus evidence lines.
 * They also get a Latest timestamp, set by a `with` expression on the result of ctx.Make.
 */
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>Storage hangs, timeouts and controller resets.</summary>
public sealed class StorageErrorRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var events = d.Stability.StorageEvents;

        // Events are classified on Id alone, whatever their provider.
        var hardErrors = events.Where(e => e.Id is 7 or 51 or 55 or 98).ToList();
        var retries = events.Where(e => e.Id is 129 or 153).ToList();

        if (hardErrors.Count > 0)
        {
            // Any event with Id 7 among the hard errors makes the whole finding Critical;
            // otherwise it is High.
            yield return ctx.Make("disk.errors", Area.Disk,
                    hardErrors.Any(e => e.Id == 7) ? Severity.Critical : Severity.High,
                    Confidence.High, Impact.Large,
                    [hardErrors.Count, d.Stability.Days], null, Evidence(hardErrors))
                with { Latest = hardErrors.Max(e => e.Time) };
        }
        else if (retries.Count >= 5)
        {
            // Reached only when there are no hard errors. Fewer than 5 retries are ignored, 5 to
            // 49 give Low, and 50 or more give Medium.
            yield return ctx.Make("disk.retries", Area.Disk,
                    retries.Count >= 50 ? Severity.Medium : Severity.Low,
                    Confidence.Medium, Impact.Noticeable,
                    [retries.Count, d.Stability.Days], null, Evidence(retries))
                with { Latest = retries.Max(e => e.Time) };
        }
    }

    /// <summary>
    /// Produces one line per (provider, Id) pair. For example, three 153 events from one provider
    /// become "… 153: 3x, last &lt;date&gt;, &lt;detail&gt;". The detail comes from the first event
    /// of that group in list order.
    /// </summary>
    private static IEnumerable<string> Evidence(List<SystemEvent> ev) =>
        ev.GroupBy(e => (e.Provider, e.Id)).Select(g =>
            $"{g.Key.Provider} {g.Key.Id}: {g.Count()}x, last {g.Max(e => e.Time):yyyy-MM-dd}, {g.First().Detail}");
}

/// <summary>Fatal and corrected hardware faults.</summary>
public sealed class HardwareErrorRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var hw = d.Stability.HardwareErrors;
        // Fatal events suppress the corrected-error finding entirely, regardless of how many
        // corrected events exist.
        var fatal = hw.Where(e => e.Id is 1 or 18).ToList();
        var corrected = hw.Where(e => e.Id is 17 or 19 or 47).ToList();

        if (fatal.Count > 0)
        {
            yield return ctx.Make("hardware.fatal", Area.Stability, Severity.High, Confidence.High, Impact.Large,
                    [fatal.Count, d.Stability.Days], null,
                    fatal.Select(e => $"{e.Time:yyyy-MM-dd HH:mm} WHEA {e.Id} {e.Detail}"))
                with { Latest = fatal.Max(e => e.Time) };
        }
        else if (corrected.Count >= 50)
        {
            // Evidence groups by Detail text and shows the Id of the group's first event.
            // Identical details under different Ids therefore merge into one line.
            yield return ctx.Make("hardware.corrected", Area.Stability, Severity.Low, Confidence.Medium, Impact.Small,
                    [corrected.Count, d.Stability.Days], null,
                    corrected.GroupBy(e => e.Detail).Select(g => $"WHEA {g.First().Id} {g.Key}: {g.Count()}x"))
                with { Latest = corrected.Max(e => e.Time) };
        }
    }
}
