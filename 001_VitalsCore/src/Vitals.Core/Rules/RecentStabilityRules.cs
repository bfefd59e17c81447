/*
 * Three stability rules read CheckupData.Stability, and each yields at most one Finding built by
 * ctx.Make, then sets extra fields such as Latest with a with-expression. Live kernel events are
 * clustered by time into incidents, and a finding is raised once two or more incidents exist,
 * pointing to graphics when at least half of them involve it. Service failures are grouped per
 * service name, and system error sources are filtered by count and against a list of benign
 * providers.
 */
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>Repeated live kernel events, grouped into incidents; when most involve graphics, the GPU is the likely cause.</summary>

public sealed class LiveKernelEventRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var incidents = Incidents(d.Stability.LiveKernelEvents);
        if (incidents.Count < 2) yield break;
        // Integer form of "at least half": with 4 incidents of which 2 touch graphics, 2*2 >= 4,
        // so the GPU variant is chosen.
        var gpu = incidents.Count(i => i.Any(e => BugChecks.LiveKernelComponent(e.Detail) == "graphics")) * 2 >= incidents.Count;
        yield return ctx.Make(gpu ? "stability.live_kernel.gpu" : "stability.live_kernel", Area.Stability,
                       incidents.Count >= 5 ? Severity.Medium : Severity.Low,
                       gpu ? Confidence.Medium : Confidence.High, Impact.Noticeable,
                       [incidents.Count, d.Stability.Days], null,
                       incidents.Take(10).Select(i => $"{i[0].Time:yyyy-MM-dd HH:mm} codes {string.Join(",", i.Select(e => e.Detail).Distinct())}"))
               with
               {
                   // Events are sorted before grouping, so the last event of the last incident is
                   // the newest one.
                   Latest = incidents[^1][^1].Time
               };
    }

    /// <summary>Group events that happen within two minutes of each other.</summary>
    internal static List<List<DatedEvent>> Incidents(IEnumerable<DatedEvent> events)
    {
        var incidents = new List<List<DatedEvent>>();
        // Sorting is required, because each event is compared only with the newest event of the
        // current incident. Gaps are chained, so 0:00, 0:01:30 and 0:03 form one incident. Empty
        // input yields an empty list.
        foreach (var e in events.OrderBy(x => x.Time))
        {
            if (incidents.Count > 0 && (e.Time - incidents[^1][^1].Time).TotalMinutes < 2) incidents[^1].Add(e);
            else incidents.Add([e]);
        }
        return incidents;
    }
}

/// <summary>Services that keep failing or dying.</summary>

public sealed class ServiceFailureRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        // Names are matched case-insensitively. Only services with three or more failures and a
        // non-empty name are kept, most frequent first.
        var repeated = d.Stability.ServiceFailures.GroupBy(f => f.Service, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() >= 3 && g.Key.Length > 0).OrderByDescending(g => g.Count()).ToList();
        if (repeated.Count == 0) yield break;
        yield return ctx.Make("stability.service", Area.Stability, Severity.Low, Confidence.Medium, Impact.Small,
                       [string.Join(", ", repeated.Take(3).Select(g => $"{g.Key} ({g.Count()})")), d.Stability.Days], null,
                       repeated.Select(g => $"{g.Key}: events {string.Join(",", g.Select(f => f.EventId).Distinct())} x{g.Count()}"))
               with
               {
                   // Takes the newest failure across all kept services, not only the three named
                   // in the message.
                   Latest = repeated.SelectMany(g => g).Max(f => f.Time)
               };
    }
}

/// <summary>A noisy error provider that is not on the known-benign list — a weak signal.</summary>

public sealed class NoisyDriverRule : IRule
{
    /// <summary>Providers that log errors constantly on a perfectly healthy machine.</summary>
    internal static readonly HashSet<string> KnownNoise = new(StringComparer.OrdinalIgnoreCase)
    { "Microsoft-Windows-DistributedCOM", "Microsoft-Windows-Time-Service", "EventLog",
      "Microsoft-Windows-WindowsUpdateClient", "Microsoft-Windows-WER-SystemErrorReporting",
      "Microsoft-Windows-DeviceAssociationService", "Microsoft-Windows-WLAN-AutoConfig", "Microsoft-Windows-Kernel-Boot" };

    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var noisiest = d.Stability.SystemErrorSources.Where(s => s.Count >= 20 && !KnownNoise.Contains(s.Provider)).ToList();
        if (noisiest.Count == 0) yield break;
        // Takes the first qualifying source in the order SystemErrorSources supplies, and no
        // sorting by count happens here. The evidence still lists every qualifying source.
        var s = noisiest[0];
        yield return ctx.Make("stability.noisy", Area.Stability, Severity.Low, Confidence.Low, Impact.Small,
                       [s.Provider, s.Count, d.Stability.Days], null,
                       noisiest.Select(x => $"{x.Provider} event {x.EventId}: {x.Count}x"))
               with
               {
                   Subject = s.Provider, Latest = s.Last
               };
    }
}
