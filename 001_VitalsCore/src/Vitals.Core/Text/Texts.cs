using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Vitals.Core.Text;

/// <summary>
/// The program's text in each supported language.
///
/// The English below is the source of truth. Every other language is derived
/// from it, and a missing translation falls back to English.
/// </summary>
public static class Texts
{
    public static IEnumerable<string> Languages => Supported.Select(s => s.Code);

    /// <summary>
    /// The culture a language renders numbers and dates in.
    /// </summary>
    public static CultureInfo CultureFor(string code) => CultureInfo.GetCultureInfo(code switch
    {
        "ar" => "ar-MA",
        "pt" => "pt-BR",
        _ when Supported.Any(s => s.Code == code) => code,
        _ => "en",
    });

    /// <summary>
    /// The app's locale.
    /// </summary>
    public static CultureInfo Current { get; set; } = CultureInfo.GetCultureInfo("en");

    public static string DefaultLanguage()
    {
        var lang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        return Supported.Any(s => s.Code == lang) ? lang : "en";
    }

    public static bool IsRightToLeft(string code) => code == "ar";

    /// <summary>
    /// ToDictionary throws on a key defined in two of these tables, so a duplicate fails the first
    /// use of Texts.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> English =
        Vitals.Core.Text.English.Strings
            .Concat(EnglishUi.Strings)
            .Concat(EnglishExplain.Strings)
            .Concat(EnglishSpace.Strings)
            .Concat(EnglishRemedies.Strings)
            .Concat(EnglishGuardian.Strings)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

    public static IReadOnlyList<(string Code, string Name)> Supported { get; } =
    [
        ("en", "English"), ("fr", "Français"), ("es", "Español"), ("de", "Deutsch"),
        ("pt", "Português"), ("it", "Italiano"), ("ar", "العربية"),
    ];

    /// <summary>Resolve a UI string; falls back to English, then to the key.</summary>
    public static string Get(string key, CultureInfo culture, params object[] args)
    {
        var lang = culture.TwoLetterISOLanguageName;
        // Translated catalogs hold keyed strings under "#" + key, apart from free phrases. English
        // skips the catalog.
        var hit = lang == "en" ? null : Catalog(lang).Keys.GetValueOrDefault("#" + key);
        // A key missing everywhere shows as "[key]" rather than as empty text.
        hit ??= English.GetValueOrDefault(key) ?? $"[{key}]";
        // Without arguments the text is returned as is, so literal braces in it never reach
        // string.Format.
        return args.Length == 0 ? hit : string.Format(culture, hit, args);
    }

    public static bool Has(string key) => English.ContainsKey(key);

    public static IEnumerable<string> Keys => English.Keys;

    // ── free text ────────────────────────────────────────────────────────

    /// <summary>
    /// The text in the app's own language.
    /// </summary>
    public static string L(string english) => L(english, Current.TwoLetterISOLanguageName, 0);

    /// <summary>The text followed by its unit, in the app's own language.</summary>
    public static string WithUnit(this string number, string unit) => number + " " + L(unit);

    /// <summary>
    /// A count with its noun in the app's own language.
    /// </summary>
    public static string Plural(long n, string one, string many) =>
        L(string.Format(CultureInfo.InvariantCulture, n == 1 ? one : many, n.ToString("N0", Current)));

    public static string L(string english, string lang, int depth)
    {
        // The depth limit stops template holes from recursing without end.
        if (lang == "en" || string.IsNullOrWhiteSpace(english) || depth > 2) return english;
        var c = Catalog(lang);

        if (c.Phrases.TryGetValue(english, out var whole)) return Keep(english, whole);

        // A whole phrase wrapped in whitespace keeps its whitespace.
        var t = english.Trim();
        if (t.Length != english.Length && c.Phrases.TryGetValue(t, out var inner))
            return english[..english.IndexOf(t[0])] + inner.Trim() + english[(english.LastIndexOf(t[^1]) + 1)..];

        // Long text stays as it is.
        if (english.Length > 600) return english;

        // Depth is part of the key because it decides how deep hole values are translated.
        return c.Cache.GetOrAdd((english, depth), k =>
        {
            // Clearing keeps the cache at about 20000 entries at most.
            if (c.Cache.Count > 20000) c.Cache.Clear();
            var (s, _) = k;
            var trimmed = s.Trim();
            if (trimmed.Length != s.Length && c.Phrases.TryGetValue(trimmed, out var phrase))
                return s.Replace(trimmed, phrase);
            // The longest outer shape owns the message. Substituted inner
            // values are translated eagerly inside their hole and never
            // sequenced for another pass.
            foreach (var tpl in c.Templates)
            {
                // The anchor is a cheap substring test that rules a template out before running
                // its regex.
                if (tpl.Anchor.Length > 0 && !s.Contains(tpl.Anchor, StringComparison.Ordinal)) continue;
                var m = tpl.Pattern.Match(s);
                if (!m.Success) continue;
                // Holes are indexed by placeholder number, so the translation may put them in a
                // different order.
                var holes = new object[tpl.Order.Max() + 1];
                for (var i = 1; i < m.Groups.Count; i++)
                {
                    var v = m.Groups[i].Value;
                    holes[tpl.Order[i - 1]] =
                        v.Any(char.IsLetter) ? L(v, lang, k.Item2 + 1) : v;
                }
                // A translation that names a hole the key lacks throws here, and the English is
                // shown instead.
                try { return string.Format(tpl.Translation, holes); }
                catch (FormatException) { return s; }
            }
            return s;
        });
    }

    /// <summary>Put a catalog phrase back around the whitespace it displaced.</summary>
    private static string Keep(string english, string t)
    {
        var lead = english.Length - english.TrimStart().Length;
        var trail = english.Length - english.TrimEnd().Length;
        return english[..lead] + t.Trim() + english[^trail..];
    }

    private sealed class Lang
    {
        public Dictionary<string, string> Keys { get; } = new();

        public Dictionary<string, string> Phrases { get; } =
            new(StringComparer.Ordinal);

        public List<Template> Templates { get; } = [];

        public ConcurrentDictionary<(string, int), string> Cache { get; } = new();
    }

    private sealed record Template(
        Regex Pattern,
        string Anchor,
        int[] Order,
        string Translation,
        int Literal);

    private static readonly ConcurrentDictionary<string, Lang> Loaded = new();

    private static readonly Regex Hole = new(@"\{(\d+)\}", RegexOptions.Compiled);

    private static Lang Catalog(string lang) => Loaded.GetOrAdd(lang, Load);

    /// <summary>
    /// The language's raw catalog, as embedded in the assembly.
    /// <see cref="Load"/> builds the runnable form from it.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Table(string lang)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"Vitals.Core.Text.Lang.{lang}.json");
        // A language with no embedded catalog loads empty, so all of its text falls back to
        // English.
        return stream is null
            ? new Dictionary<string, string>()
            : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
    }

    private static Lang Load(string lang)
    {
        var l = new Lang();
        foreach (var (k, v) in Table(lang))
        {
            if (k.StartsWith('#')) { l.Keys[k] = v; continue; }
            // A key with no {n} hole is matched only as a whole phrase.
            if (!Hole.IsMatch(k)) { l.Phrases[k] = v; continue; }

            // A message: literal runs anchor it and each hole is a lazy
            // capture. The longest literal run is the anchor that filters
            // candidates; a key with fewer than two literal characters is
            // not used as a template.
            var parts = Hole.Split(k); var pat = "^"; var order = new List<int>(); var literal = 0; var anchor = "";
            for (var i = 0; i < parts.Length; i++)
                if (i % 2 == 0)
                {
                    // "Freed {0} in {1} files" gives "^Freed (.+?) in (.+?) files$", order [0, 1],
                    // literal length 16 and anchor "Freed ". The first longest run wins a tie.
                    pat += Regex.Escape(parts[i]); literal += parts[i].Length;
                    if (parts[i].Length > anchor.Length) anchor = parts[i];
                }
                else
                {
                    pat += "(.+?)"; order.Add(int.Parse(parts[i], CultureInfo.InvariantCulture));
                }
            // A key such as "{0}" would match any text.
            if (literal < 2) continue;
            l.Templates.Add(new(
                new Regex(pat + @"$", RegexOptions.Singleline | RegexOptions.CultureInvariant),
                anchor,
                order.ToArray(),
                v,
                literal));
        }
        // Sorting by literal length puts the most specific template first, and the first match
        // wins. Ties have no defined order.
        l.Templates.Sort((a, b) => b.Literal.CompareTo(a.Literal));
        return l;
    }
}
