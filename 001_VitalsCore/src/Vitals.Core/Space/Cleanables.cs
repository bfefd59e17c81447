using System.Text.RegularExpressions;

namespace Vitals.Core.Space;

/// <summary>
/// The catalog of places that fill up and may be emptied, as Windows paths with environment
/// variables; <c>*</c> stands for every folder at that level (browser profiles). The
/// <c>space.&lt;id&gt;.*</c> texts describe each. NeedsAdmin marks the ones wholly under Windows or
/// ProgramData; for a mixed one the cleaning remedy judges each path.
/// </summary>
public static partial class Cleanables
{
    private static readonly Dictionary<string, CleanableLocation> Catalog = new CleanableLocation[]
    {
        new("temp.user", Safety.Safe, [@"%TEMP%"], ProRemedy: "junk-cleanup"),
        new("temp.windows", Safety.Safe, [@"%WINDIR%\Temp"], NeedsAdmin: true, ProRemedy: "junk-cleanup"),
        new("wu.download", Safety.Safe, [@"%WINDIR%\SoftwareDistribution\Download"], NeedsAdmin: true, ProRemedy: "junk-cleanup"),
        new("wer", Safety.Safe, [@"%LOCALAPPDATA%\Microsoft\Windows\WER", @"%ProgramData%\Microsoft\Windows\WER"],
            ProRemedy: "junk-cleanup"),
        new("crashdumps", Safety.Safe, [@"%LOCALAPPDATA%\CrashDumps", @"%WINDIR%\Minidump"], "*.dmp",
            ProRemedy: "junk-cleanup"),
        new("browser.chrome", Safety.Safe, [@"%LOCALAPPDATA%\Google\Chrome\User Data\*\Cache"], ProRemedy: "browser-cache"),
        new("browser.edge", Safety.Safe, [@"%LOCALAPPDATA%\Microsoft\Edge\User Data\*\Cache"], ProRemedy: "browser-cache"),
        new("browser.firefox", Safety.Safe, [@"%LOCALAPPDATA%\Mozilla\Firefox\Profiles\*\cache2"], ProRemedy: "browser-cache"),
        new("do.cache", Safety.Safe, [@"%WINDIR%\SoftwareDistribution\DeliveryOptimization"],
            NeedsAdmin: true, ProRemedy: "delivery-optimization"),
        new("hiberfil", Safety.Reduce, [@"%SystemDrive%\hiberfil.sys"], NeedsAdmin: true, ProRemedy: "hibernation-size"),
    }.ToDictionary(l => l.Id);

    public static CleanableLocation Get(string id) => Catalog[id];

    /// <summary>
    /// The location's paths on this machine that exist: variables expanded, <c>*</c> expanded to
    /// each folder. A path whose variable is not set resolves to nothing.
    /// </summary>
    public static IReadOnlyList<string> Resolve(CleanableLocation location)
    {
        var found = new List<string>();
        foreach (string path in location.Paths)
        {
            bool unset = false;
            string expanded = Variable().Replace(path, m =>
            {
                string? value = Environment.GetEnvironmentVariable(m.Groups[1].Value);
                unset |= string.IsNullOrEmpty(value);
                return value ?? "";
            }).Replace('\\', Path.DirectorySeparatorChar);
            if (!unset) found.AddRange(Expand(expanded).Where(p => Directory.Exists(p) || File.Exists(p)));
        }
        return found;
    }

    private static IEnumerable<string> Expand(string path)
    {
        int star = path.IndexOf('*');
        if (star < 1) return [path];
        string parent = path[..(star - 1)];
        return Directory.Exists(parent)
            ? Directory.GetDirectories(parent).SelectMany(d => Expand(d + path[(star + 1)..]))
            : [];
    }

    [GeneratedRegex("%([^%]+)%")]
    private static partial Regex Variable();
}
