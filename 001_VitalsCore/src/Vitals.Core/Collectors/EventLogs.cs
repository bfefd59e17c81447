using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml.Linq;

namespace Vitals.Core.Collectors;

/// <summary>
/// Event log events flattened for easy reading: the rendered data values in order, plus any named properties
/// (System-log templates carry them, e.g. BugcheckCode), whichever shape they arrive in:
/// plain Data elements, one named element under UserData (Application Error/Hang), or nothing (channels
/// whose templates don't fill the event data).
/// </summary>
internal sealed record LogEvent(
    DateTime Time, string Provider, int Id, int Level,
    IReadOnlyList<string> Values,
    IReadOnlyDictionary<string, string> Named)
{
    /// <summary>
    /// Out-of-range and missing lookups yield "" (GetInt yields 0), so callers can read fixed
    /// positions without checks.
    /// </summary>
    public string At(int i) => i < Values.Count ? Values[i] : "";
    public string Get(string name) => Named.TryGetValue(name, out var v) ? v : "";
    public int GetInt(string name) => int.TryParse(Get(name), out var v) ? v : 0;
}

internal static class EventLogs
{
    static readonly XNamespace Ns = "http://schemas.microsoft.com/win/2004/08/events/event";

    /// <summary>Latest-first events for an XPath filter (e.g. "*[System[(EventID=41)]]"). Capped.</summary>
    /// <remarks>Reading is bounded to <paramref name="maxEvents"/> through the underlying reader with a
    /// ReverseDirection query, so a noisy channel can't pull tens of thousands of records into memory
    /// before being trimmed.</remarks>
    public static List<LogEvent> Read(string log, string xpathFilter, int maxEvents = 5000)
    {
        // ReverseDirection yields newest records first, so the cap keeps the latest maxEvents
        // rather than the oldest.
        var query = new EventLogQuery(log, PathType.LogName, xpathFilter) { ReverseDirection = true };
        var output = new List<LogEvent>();
        using var reader = new EventLogReader(query);
        EventRecord? rec = reader.ReadEvent();
        while (rec is not null && output.Count < maxEvents)
        {
            using (rec) output.Add(Convert(rec));
            rec = reader.ReadEvent();
        }
        // When the cap ends the loop, rec holds one record that was read but never converted, so
        // it is disposed here. When the reader runs dry, rec is null.
        rec?.Dispose();
        return output;
    }

    /// <summary>Provider/event-ID/level filter for the last N, as an XPath expression.</summary>
    public static string Filter(TimeSpan since, string? provider = null, int[]? eventIds = null, int[]? levels = null)
        => Filter(since, provider is null ? null : new[] { provider }, eventIds, levels);

    /// <summary>Multi-provider variant ("any of these providers").</summary>
    public static string Filter(TimeSpan since, string[]? providers, int[]? eventIds = null, int[]? levels = null)
    {
        // timediff gives the age in milliseconds, so 7 days becomes "timediff(@SystemTime) <=
        // 604800000".
        var clauses = new List<string> { $"TimeCreated[timediff(@SystemTime) <= {(long)since.TotalMilliseconds}]" };
        // Several providers go inside parentheses so the outer "and" treats them as one clause,
        // e.g. "(Provider[@Name='a'] or Provider[@Name='b'])".
        if (providers is { Length: 1 }) clauses.Add($"Provider[@Name='{providers[0]}']");
        else if (providers is { Length: > 1 })
            clauses.Add("(" + string.Join(" or ", providers.Select(p => $"Provider[@Name='{p}']")) + ")");
        if (eventIds is { Length: > 0 }) clauses.Add("(" + string.Join(" or ", eventIds.Select(i => $"EventID={i}")) + ")");
        if (levels is { Length: > 0 }) clauses.Add("(" + string.Join(" or ", levels.Select(l => $"Level={l}")) + ")");
        return "*[System[" + string.Join(" and ", clauses) + "]]";
    }

    static LogEvent Convert(EventRecord rec)
    {
        var values = new List<string>();
        var named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            XDocument doc = XDocument.Parse(rec.ToXml());
            // EventData/Data wins whenever EventData exists, even with no Data children, because
            // Elements returns an empty sequence rather than null. Only without EventData are the
            // children of UserData's first element used.
            var data = doc.Root?.Element(Ns + "EventData")?.Elements(Ns + "Data")
                       ?? doc.Root?.Element(Ns + "UserData")?.Elements().FirstOrDefault()?.Elements()
                       ?? Array.Empty<XElement>();
            foreach (var d in data)
            {
                values.Add(d.Value);
                var name = d.Attribute("Name")?.Value ?? d.Name.LocalName;
                // Unnamed Data elements fall back to their local name "Data" and are skipped.
                // TryAdd keeps the first of any duplicate name.
                if (name != "Data") named.TryAdd(name, d.Value);
            }
        }
        catch (Exception)
        {
            // If the XML can't be parsed, positional values come from Properties and Named stays
            // empty, so Get returns "".
            foreach (var p in rec.Properties) values.Add(p.Value?.ToString() ?? "");
        }
        return new LogEvent(rec.TimeCreated ?? DateTime.MinValue,
            rec.ProviderName ?? "", rec.Id, rec.Level ?? 0, values, named);
    }
}
