using System.Globalization;
using Vitals.Core.Text;

namespace Vitals.Core.Explain;

/// <summary>Optional highlight textual content beneath the daily errors graph.</summary>
public sealed record Insight
{
    /// <summary>One item per day, from the first day up to today.</summary>
    public required IReadOnlyList<int> PerDay { get; init; }

    /// <summary>Progression between the first and the second half of the window.</summary>
    public required TrendKind Trend { get; init; }

    /// <summary>Short facts: pattern, change, cause.</summary>
    public required IReadOnlyList<string> Facts { get; init; }

    /// <summary>Fix this insight is describing.</summary>
    public string RemedyId { get; init; }
}

/// <summary>Bulit deterministic textual content of insight from an incident.</summary>
public static class Insights
{
    /// <summary>Produces the graph-adjacent notes for an incident.</summary>
    public static Insight For(Incident i, Model.CheckupData d, CultureInfo culture = null)
    {
        culture ??= Texts.Current;

        string F(string key, params object[] args) => Texts.Get(key, culture, args);
        string Date(DateTime t) => t.ToString("d MMM", culture);

        // The window is Stability.Days days ending on the collection date, and is at least one
        // day. Example: Days=7 and collected on the 10th gives days 4 to 10.
        var start = d.CollectedAt.Date.AddDays(-(Math.Max(1, d.Stability.Days) - 1));
        // Only Times feeds the bars. An incident with empty Times gives all-zero days even when
        // Count is large.
        var perDay = Enumerable.Range(0, Math.Max(1, d.Stability.Days))
                               .Select(n => i.Times.Count(t => t.Date == start.AddDays(n)))
                               .ToList();

        // A trend that states "worse" with no errors in the older window isn't a trend — it's a problem that appeared.
        var half = perDay.Count / 2;
        // With an odd day count, the middle day falls in the newer half. Example: 7 days splits
        // into 3 older and 4 newer.
        var olderHalf = perDay.Take(half).Sum();
        var newerHalf = perDay.Skip(half).Sum();
        // New is tested before Worse. Worse needs at least double and at least 3 more. Example: 2
        // then 5 is Worse, but 1 then 3 is Steady.
        var trend = i.Count <= 1
            ? TrendKind.Once
            : i.First.Date > start.AddDays(2) && olderHalf == 0
                ? TrendKind.New
                : newerHalf >= olderHalf * 2 && newerHalf - olderHalf >= 3
                    ? TrendKind.Worse
                    : olderHalf >= newerHalf * 2 && olderHalf - newerHalf >= 3
                        ? TrendKind.Better
                        : TrendKind.Steady;

        var f = new List<string>();

        // Pattern.
        var activeDays = perDay.Count(n => n > 0);
        // Math.Round uses banker's rounding here. Example: 30 errors over 7 days shows 4 per day,
        // and 2.5 shows 2.
        f.Add(i.Count == 1
            ? F("ins.once", [Date(i.Last)])
            : i.Count >= 2 * Math.Max(1, d.Stability.Days)
                ? F("ins.per_day", [Math.Round((double)i.Count / Math.Max(1, d.Stability.Days)), activeDays, Math.Max(1, d.Stability.Days)])
                : F("ins.count", [i.Count, activeDays, Math.Max(1, d.Stability.Days)]));
        // Once maps to an empty string, which the final filter drops.
        f.Add(trend switch
        {
            TrendKind.Worse => F("ins.worse"),
            TrendKind.Better => F("ins.better"),
            TrendKind.New => F("ins.new", [Date(i.First)]),
            TrendKind.Steady => F("ins.steady"),
            _ => ""
        });
        if ((DateTime.Now - i.Last).TotalHours < 24) f.Add(F("ins.recent"));

        // Causal link: only when the timeline supports it.
        if (trend is TrendKind.Worse or TrendKind.New)
        {
            // Only an update installed within the two days up to the first error counts, and the
            // latest one wins.
            var after = d.Updates.Installed
                         .Where(u => u.Time <= i.First && i.First - u.Time < TimeSpan.FromDays(2))
                         .OrderByDescending(u => u.Time)
                         .FirstOrDefault();
            if (after is not null) f.Add(F("ins.after_update", [ShortTitle(after.Title), Date(after.Time)]));
        }

        // Hardware and Kernel: which graphics driver, and when it was installed.
        if (i.Kind == ErrorKind.LiveKernel && d.Drivers.Available)
        {
            var gpu = DriverLinks.Graphics(d.Drivers);
            if (gpu is not null)
            {
                f.Add(F("ins.gpu_driver", [gpu.Name, $"{gpu.DriverProvider} {gpu.DriverVersion}".Trim(),
                                                 gpu.DriverDate?.ToString("MMM yyyy", culture) ?? "?"]));
                // If the driver changed just before the errors began, that is the symptom of the driver.
                var change = DriverLinks.ChangeBefore(d.Drivers, "Display", i.First);
                if (change is not null) f.Add(F("ins.after_driver", [change.Version, Date(change.Time)]));
            }
        }

        // Application Crash in a *driver*: name the component family.
        if (i.Kind == ErrorKind.AppException && i.Technical.Contains(" in ", StringComparison.Ordinal))
        {
            // Taking the text after the last " in " means an earlier " in " in the text is
            // ignored. The 4 is that separator's length.
            var module = i.Technical[(i.Technical.LastIndexOf(" in ", StringComparison.Ordinal) + 4)..].Trim();
            var what = DriverLinks.FamilyOf(module);
            if (what is not null) f.Add(F("ins.in_driver", [module, what]));
        }

        // Different crashing program, same module.
        if (i.Kind == ErrorKind.AppException && i.Technical.Contains(" in ", StringComparison.Ordinal))
        {
            var module = i.Technical[(i.Technical.LastIndexOf(" in ", StringComparison.Ordinal) + 4)..].Trim();
            var progs = d.Stability.AppCrashes
                         .Where(c => string.Equals(c.Module, module, StringComparison.OrdinalIgnoreCase))
                         .Select(c => c.DisplayName).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Programs are counted by distinct display name, ignoring case.
            if (progs >= 3) f.Add(F("ins.shared_module", [module, progs]));
        }
        // Harmless incidents, and kinds other than StopCode and Update, get no remedy.
        return new Insight
        {
            PerDay = perDay,
            Trend = trend,
            Facts = [.. f.Where(f => f.Length > 0)],
            RemedyId = i.Harmless ? null! : i.Kind switch
            {
                ErrorKind.StopCode => "system-repair",
                ErrorKind.Update => "system-repair",
                _ => null!
            }
        };
    }

    // Updates titles could be very long; shortening at the same time extracts any given id such as "KB5063877..." AS its short form.
    private static string ShortTitle(string title)
    {
        var m = System.Text.RegularExpressions.Regex.Match(title, @"KB\d{6,8}");
        // 57 characters plus the ellipsis keeps the result at 60.
        var head = title.Length > 60 ? title[..57] + "…" : title;
        // The id is appended only when truncation cut it off, so it never appears twice.
        return m.Success && !head.Contains(m.Value, StringComparison.Ordinal) ? head + " (" + m.Value + ")" : head;
    }
}
