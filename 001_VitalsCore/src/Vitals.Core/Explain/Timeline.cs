/*
 * Turns the stability and update records in the checkup data into a sorted list of incidents.
 * Build groups each record category into clusters and hands every cluster to the local FromCode
 * helper, which looks the code up in ErrorCatalog and fills in text for the chosen culture.
 * PrimaryLiveKernelCode reduces each live kernel incident to one code, and ShortUpdateTitle
 * shortens update titles for headlines. The result is ordered by when each incident was last seen,
 * newest first.
 */
using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Core.Explain;

/// <summary>
/// Picks the incidents out of the collected data and uses the error catalog to turn
/// each one into a plain-language card.
///
/// Clustering: the same code is one incident with a count and its first and last time.
/// An update that failed and later installed successfully is marked as harmless.
/// </summary>
public static class Timeline
{
    public static IReadOnlyList<Incident> Build(CheckupData d, System.Globalization.CultureInfo? culture = null)
    {
        // Uses the caller's culture if one is given, otherwise Texts.Current, so every text key
        // below is resolved in the same culture.
        culture ??= Texts.Current;
        string T(string key, params object[] a) => Texts.Get(key, culture, a);

        // The times collection must not be empty, because Min and Max throw on an empty sequence.
        // Each call passes the members of a grouping, or the unexplained list, which is checked
        // first.
        Incident FromCode(ErrorKind kind, string rawCode, string headline, string subject,
            IReadOnlyCollection<DateTime> times, Severity? severity = null, string? extra = null)
        {
            var entry = ErrorCatalog.Find(kind, rawCode);
            // When the catalog has no entry, the displayed code is the normalized raw code and the
            // text keys fall back to per-kind "unknown" keys.
            string code = entry?.DisplayCode ?? ErrorCatalog.Normalize(kind, rawCode);
            string Part(string part) => entry is not null
                ? T("x." + entry.Key + "." + part)
                : T($"x.unknown.{kind}.{part}");
            return new Incident
            {
                Kind = kind,
                Entry = entry,
                Code = code,
                Subject = subject,
                Headline = headline,
                Meaning = Part("title"),
                What = Part("what"),
                Fix = Part("fix").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                Severity = severity ?? entry?.Severity ?? Severity.Low,
                Harmless = entry?.Harmless ?? false,
                Count = times.Count,
                First = times.Min(),
                Last = times.Max(),
                Times = times.OrderBy(t => t).ToList(),
                Technical = string.Join(" · ", new[] { code, entry?.Name, extra }.Where(x => !string.IsNullOrWhiteSpace(x))),
            };
        }

        var incidents = new List<Incident>();
        var s = d.Stability;

        // Blue screens: same code = one incident
        foreach (var g in s.BlueScreens.GroupBy(b => b.BugCheckCode))
        {
            // Only the first blue screen in the group supplies parameters, even when later ones
            // differ.
            var p = g.First().Parameters;
            string? detail = p is not null && p.Count > 0 ? "parameters " + string.Join(", ", p) : null;
            incidents.Add(FromCode(ErrorKind.StopCode, g.Key, T("x.head.bsod"), "",
                times: g.Select(b => b.Time).ToList(), extra: detail));
        }

        // Unexpected shutdowns (kernel-power 41 without a blue screen nearby)
        var unexplained = s.UnexpectedShutdowns
            .Where(x => !s.BlueScreens.Any(b => Math.Abs((b.Time - x.Time).TotalMinutes) < 30))
            .ToList();
        // Needed because FromCode's Min and Max would throw if every shutdown had a blue screen
        // within 30 minutes.
        if (unexplained.Count > 0)
            incidents.Add(FromCode(ErrorKind.Event, "Kernel-Power/41", T("x.head.shutdown"), "",
                times: unexplained.Select(x => x.Time).ToList()));

        // App crashes: same app + same exception = one incident
        foreach (var g in s.AppCrashes.Where(c => !c.Hang)
            .GroupBy(c => (App: c.App.ToLowerInvariant(), Code: ErrorCatalog.Normalize(ErrorKind.AppException, c.ExceptionCode))))
        {
            // Picks the longest display name in the cluster. On a tie, the stable descending sort
            // keeps the one met first.
            string app = g.Select(c => c.DisplayName).OrderByDescending(n => n.Length).First();
            // Picks the most frequent module. An empty module name turns off the "in" detail
            // below.
            string module = g.GroupBy(c => c.Module).OrderByDescending(m => m.Count()).First().Key;
            // The severity passed here replaces the catalog's value: five or more crashes of one
            // app and exception give Medium, fewer give Low.
            incidents.Add(FromCode(ErrorKind.AppException, g.Key.Code, T("x.head.crash", app), app,
                times: g.Select(c => c.Time).ToList(),
                severity: g.Count() >= 5 ? Severity.Medium : Severity.Low,
                extra: module.Length > 0 ? "in " + module : null));
        }

        // App hangs
        foreach (var g in s.AppCrashes.Where(c => c.Hang).GroupBy(c => c.App.ToLowerInvariant()))
        {
            string app = g.OrderByDescending(n => n.DisplayName.Length).Select(c => c.DisplayName).First();
            incidents.Add(FromCode(ErrorKind.Event, "Application Hang/1002",
                T("x.head.hang", app), subject: app,
                times: g.Select(c => c.Time).ToList()));
        }

        // Live kernel events: same code = one incident
        foreach (var g in LiveKernelEventRule.Incidents(s.LiveKernelEvents)
            .Select(i => (i[0].Time, Code: PrimaryLiveKernelCode(i.Select(e => e.Detail))))
            .GroupBy(i => i.Code))
            incidents.Add(FromCode(ErrorKind.LiveKernel, g.Key,
                T("x.head.livekernel"), "",
                times: g.Select(i => i.Time).ToList()));

        // Services that failed to start
        foreach (var g in s.ServiceFailures.GroupBy(f => (f.Service, f.EventId)))
            incidents.Add(FromCode(ErrorKind.Event, $"Service Control Manager/{g.Key.EventId}",
                T("x.head.service", g.Key.Service), subject: g.Key.Service,
                times: g.Select(f => f.Time).ToList()));

        // Storage problems
        foreach (var g in s.StorageEvents.GroupBy(e => (e.Provider, e.Id)))
        {
            // Uses the first non-empty detail as the subject, or an empty string if none has one.
            string detail = g.Select(e => e.Detail).FirstOrDefault(x => x.Length > 0) ?? "";
            // Event 153 with fewer than five occurrences is forced to Low. Otherwise null lets the
            // catalog entry's severity apply.
            incidents.Add(FromCode(ErrorKind.Event, $"{g.Key.Provider}/{g.Key.Id}", T("x.head.storage"), detail,
                times: g.Select(e => e.Time).ToList(),
                severity: g.Key.Id == 153 && g.Count() < 5 ? Severity.Low : null));
        }

        // Hardware errors
        foreach (var g in s.HardwareErrors.GroupBy(e => (e.Provider, e.Id)))
            incidents.Add(FromCode(ErrorKind.Event, $"{g.Key.Provider}/{g.Key.Id}",
                T("x.head.hardware"), "",
                times: g.Select(e => e.Time).ToList(),
                severity: g.Key.Id is 17 or 19 or 47 && g.Count() >= 50 ? Severity.Medium : null));

        // Installations that keep failing
        foreach (var g in d.Updates.Failures.GroupBy(f => (f.Title, f.ErrorCode)))
        {
            // Counts as fixed only if an installation with exactly the same title is later than
            // the newest failure in this cluster.
            bool laterSucceeded = d.Updates.Installed.Any(i =>
                i.Title == g.Key.Title && i.Time > g.Max(f => f.Time));
            var incident = FromCode(ErrorKind.Update, g.Key.ErrorCode,
                T("x.head.update", ShortUpdateTitle(g.Key.Title)),
                subject: g.Key.Title, times: g.Select(f => f.Time).ToList());
            // An update that failed and then installed successfully is healthy now.
            incidents.Add(laterSucceeded ? incident with { Harmless = true, Severity = Severity.Info } : incident);
        }

        // Sorting by Last puts an incident that happened once recently above one that happened
        // many times but stopped earlier.
        return incidents.OrderByDescending(i => i.Last).ToList();
    }

    /// <summary>
    /// Generic driver codes win. For example, codes normalizing to "1a8" and "141" give "141".
    /// Otherwise the first code known to the catalog wins, else the first code.
    /// </summary>
    private static string PrimaryLiveKernelCode(IEnumerable<string> codes)
    {
        var normalized = codes.Select(c => ErrorCatalog.Normalize(ErrorKind.LiveKernel, c))
                             .Distinct().ToList();
        // Distinct keeps the first-seen order, so "first" means first in the incident's event
        // order.
        string? genericDriver = normalized.FirstOrDefault(c => c is "141" or "117");
        return genericDriver ?? normalized.FirstOrDefault(c => ErrorCatalog.Find(ErrorKind.LiveKernel, c) is not null)
            ?? normalized[0];
    }

    internal static string ShortUpdateTitle(string title)
    {
        // The IndexOf check comes first, so titles shorter than 13 characters never reach the
        // slice. For "ABCDEF123456-Some title" the result is "Some title". A title that ends right
        // after the dash gives an empty string.
        if (title.IndexOf('-') == 12 && title[..12].All(char.IsLetterOrDigit))
            return title[13..];
        return title;
    }
}
