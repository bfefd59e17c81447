using System.Globalization;
using Vitals.Core.Text;

namespace Vitals.Core.Rules;

/// <summary>
/// Helper for building Findings: localized texts by key and culture formatting for human scale.
/// </summary>
public sealed class RuleContext
{
    public RuleContext(CultureInfo culture) => Culture = culture;

    /// <summary>
    /// Drives both localized text lookup and number formatting.
    /// </summary>
    public CultureInfo Culture { get; }

    /// <summary>Localized text by key, inserts args.</summary>
    public string T(string key, params object[] args) => Texts.Get(key, Culture, args);

    /// <summary>
    /// Reads four texts keyed by id: .title, .why, .impact and .fix, all filled with the same args.
    /// The fix text becomes one step per line, with blank lines dropped and each step trimmed. Null
    /// evidence gives an empty list.
    /// </summary>
    public Finding Make(string id, Area area, Severity severity, Confidence confidence, Impact impact,
        object[] args, string? proRemedy = null, IEnumerable<string>? evidence = null) =>
        new()
        {
            Id = id, Area = area, Severity = severity, Confidence = confidence, Impact = impact,
            Title = T(id + ".title", args),
            Explanation = T(id + ".why", args),
            ImpactText = T(id + ".impact", args),
            FixSteps = T(id + ".fix", args).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
            ProRemedy = proRemedy,
            Evidence = evidence is null ? new List<string>() : evidence.ToList(),
        };

    /// <summary>Bytes -> human string, culture separator.</summary>
    public string Size(long bytes) =>
        bytes < 1L << 30
            ? Texts.WithUnit((bytes / (double)(1L << 20)).ToString("0", Culture), "MB")
            : Texts.WithUnit((bytes / (double)(1L << 30)).ToString(bytes >= 100L << 30 ? "0" : "0.0", Culture), "GB");

    /// <summary>Milliseconds -> seconds (one decimal place when below 10 s).</summary>
    public string Seconds(int ms) => (ms / 1000.0).ToString(ms >= 10000 ? "0" : "0.0", Culture) + " s";
}
