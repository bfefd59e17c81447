using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// Stability: Kernel-Power 41 (unexpected shutdown) with the crash record's bugcheck
/// code, WER bluescreen reports, service failures, storage/WHEA errors, live kernel
/// events from WER, application crashes and hangs, and the WMI stability index.
/// </summary>
public sealed class StabilityCollector : ICollector
{
    public string Name => "Stability";
    public Area Area => Area.Stability;
    public bool PrefersAdmin => false;

    // Providers and event IDs read from the System log.
    internal static readonly string[] StorageProviders =
        ["disk", "Ntfs", "Microsoft-Windows-Ntfs", "stornvme", "storahci", "iaStorAVC", "iaStorA"];
    internal static readonly int[] StorageIds = [7, 51, 153, 55, 98, 129];
    internal static readonly int[] WheaIds = [1, 17, 18, 19, 47];
    internal static readonly int[] ServiceFailureIds =
        [7000, 7001, 7009, 7011, 7022, 7023, 7024, 7026, 7031, 7034, 7043];

    // FileVersionInfo lookups touch the disk, so resolve each crashing executable at most once per run.
    static readonly Dictionary<string, string?> ProductNames = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Critical (1), Error (2) and Warning (3) entries count; informational ones (0, 4, 5) don't.
    /// Event 98 only counts when its corruption action state is non-zero.
    /// </summary>
    internal static bool IsStorageProblem(int id, int level, string corruptionActionState)
    {
        bool informational = level is 0 or 4 or 5;
        if (informational) return false;
        // Level 0 is treated as informational. Event 98 with a missing or non-numeric state is not
        // counted.
        return id != 98 || (int.TryParse(corruptionActionState, out int action) && action != 0);
    }

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        StabilityData s = data.Stability;
        s.Days = ctx.Options.StabilityDays;
        TimeSpan since = TimeSpan.FromDays(s.Days);

        Try(ctx, "System log", () =>
        {
            // Unexpected restarts, newest first, with the bugcheck code when the crash record is intact.
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, "Microsoft-Windows-Kernel-Power", [41])))
                s.UnexpectedShutdowns.Add(new DatedEvent(e.Time, Hex(e.Get("BugcheckCode"))));
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, "Microsoft-Windows-WER-SystemErrorReporting", [1001])))
                s.BlueScreens.Add(new BlueScreen(e.Time, BugCheckCode(e.At(0)), NullIfEmpty(e.At(1)), BugCheckParameters(e.At(0))));
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(
                         since, "Service Control Manager", ServiceFailureIds)))
                s.ServiceFailures.Add(new ServiceFailure(e.Time, e.Id,
                    e.At(e.Id is 7009 or 7011 ? 1 : 0)));
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, StorageProviders, StorageIds)))
                if (IsStorageProblem(e.Id, e.Level, e.Get("CorruptionActionState")))
                    s.StorageEvents.Add(new SystemEvent(e.Time, e.Provider, e.Id,
                        e.Get("DriveName") is { Length: > 0 } drive ? drive : e.At(0)));
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, ["Microsoft-Windows-WHEA-Logger"], WheaIds)))
                s.HardwareErrors.Add(new SystemEvent(e.Time, e.Provider, e.Id,
                    e.Get("ErrorSource") is { Length: > 0 } src ? src : e.At(0)));
            // Remaining critical and error entries, grouped by provider and event ID, busiest first.
            s.SystemErrorSources = EventLogs.Read("System", EventLogs.Filter(since, levels: [1, 2]))
                .Where(e => e.Provider != "Service Control Manager" && e.Provider != "Microsoft-Windows-Kernel-Power"
                            && !StorageProviders.Contains(e.Provider)
                            && e.Provider != "Microsoft-Windows-WHEA-Logger")
                .GroupBy(e => (e.Provider, e.Id)).Select(g => new ErrorSource(g.Key.Provider, g.Key.Id, g.Count(), g.Max(e => e.Time)))
                .OrderByDescending(g => g.Count).ToList();
        });

        // This runs after the System log block so that the 30-minute BlueScreen de-duplication
        // below can see reports already taken from the System log.
        Try(ctx, "Application log", () =>
        {
            // 1000: 0 app name, 3 module, 6 exception code, 10 exe path (product name when available).
            foreach (LogEvent e in EventLogs.Read("Application", EventLogs.Filter(since, "Application Error", [1000])))
                s.AppCrashes.Add(new AppCrash(e.Time, e.At(0), e.At(3), e.At(6), false, ProductName(e.At(10))));
            foreach (LogEvent e in EventLogs.Read("Application", EventLogs.Filter(since, "Application Hang", [1002])))
                s.AppCrashes.Add(new AppCrash(e.Time, e.At(0), "", "", true, ProductName(e.At(5))));
            foreach (LogEvent e in EventLogs.Read("Application", EventLogs.Filter(since, "Windows Error Reporting", [1001])))
            {
                string type = e.At(2);
                // A WER BlueScreen code is reformatted like BugCheckCode, e.g. "0000007e" becomes
                // "0x7E".
                if (type.Equals("LiveKernelEvent", StringComparison.OrdinalIgnoreCase))
                    s.LiveKernelEvents.Add(new DatedEvent(e.Time, e.At(5)));
                else if (type.Equals("BlueScreen", StringComparison.OrdinalIgnoreCase)
                         && !s.BlueScreens.Any(b => Math.Abs((b.Time - e.Time).TotalMinutes) < 30))
                    s.BlueScreens.Add(new BlueScreen(e.Time, "0x" + e.At(5).TrimStart('0').ToUpperInvariant()));
            }
        });

        // Latest reliability index from the last three days.
        try
        {
            // DMTF strings begin with yyyyMMddHHmmss, so ordering TimeGenerated as text orders by
            // time. With no rows, the index stays null.
            string sinceDmtf = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now.AddDays(-3));
            s.StabilityIndex = Wmi.Query(@"root\cimv2",
                    "SELECT SystemStabilityIndex, TimeGenerated FROM Win32_ReliabilityStabilityMetrics " +
                    $"WHERE TimeGenerated > '{sinceDmtf}'")
                .OrderByDescending(m => m.Get<string>("TimeGenerated"))
                .Select(m => (double?)m.Get<double>("SystemStabilityIndex"))
                .FirstOrDefault();
        }
        catch (Exception) { /* no reliability data */ }
    }

    /// <summary>
    /// Each log section fails on its own: an access denial is noted as needing admin, and any other
    /// error is noted with its message. Either way, the next section still runs.
    /// </summary>
    void Try(CollectorContext ctx, string what, Action action)
    {
        try { action(); }
        catch (UnauthorizedAccessException) { ctx.Note(Name, $"{what} needs admin.", true); }
        catch (Exception ex) { ctx.Note(Name, $"{what} unreadable: {ex.Message}"); }
    }

    // The (0x..., 0x..., ...) source string's values, in order, so consumers don't each parse the rendered
    // text ("0x0000000B (0x00000000, 0x7FF80D7F4737, 0xFFFFF76F, 0xFFFFF76F)"), normalised case and padding.
    internal static IReadOnlyList<string> BugCheckParameters(string text)
    {
        // The ')' is searched for from the '(' onward, so a stray ')' earlier in the text is
        // ignored.
        int open = text.IndexOf('(');
        int close = text.IndexOf(')', Math.Max(open, 0));
        if (open < 0 || close < 0) return Array.Empty<string>();
        // "0x0000000B (0x00000000, 0x7FF80D7F4737)" gives ["0x0", "0x7FF80D7F4737"]. Trimming an
        // all-zero value leaves "0x", which is mapped to "0x0".
        return text[(open + 1)..close].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "0x" + p[2..].TrimStart('0').ToUpperInvariant() : p)
            .Select(p => p == "0x" ? "0x0" : p).ToList();
    }

    internal static string BugCheckCode(string text)
    {
        // "0x0000000B (0x....., ...)" - hex code only.
        string code = text.Trim().Split(' ', '(')[0];
        // "0x0000000B (...)" gives "0xB". Text without a 0x prefix, or a bare "0x", is returned as
        // split.
        return code.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && code.Length > 2
            ? "0x" + code[2..].TrimStart('0').ToUpperInvariant()
            : code;
    }

    /// <summary>The exe's file description (or product name), or null if unreadable.</summary>
    internal static string? ProductName(string? exePath)
    {
        if (string.IsNullOrWhiteSpace(exePath)) return null;
        // The cache is static and shared, hence the lock. Null results are cached too, so an
        // unreadable exe is probed only once.
        lock (ProductNames)
        {
            if (ProductNames.TryGetValue(exePath, out string? cached)) return cached;
            string? name = null;
            try
            {
                // FileVersionInfo returns the on-disk string table. A missing/absent exe leaves this null.
                if (File.Exists(exePath))
                {
                    var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
                    name = (string.IsNullOrEmpty(fvi.FileDescription) ? fvi.ProductName : fvi.FileDescription)?.Trim();
                }
            }
            catch (System.Exception) { }

            // MSIX package runtime names: raw internal name (e.g. "MicrosoftCorporationII.QuickAssist.exe"); its folder carries a real DisplayName.
            if (name is null || name.Equals(Path.GetFileName(exePath), StringComparison.OrdinalIgnoreCase))
                name = PackageDisplayName(exePath) ?? name;

            return ProductNames[exePath] = string.IsNullOrWhiteSpace(name) ? null : name;
        }
    }

    // Pull the DisplayName from the package folder: ...\WindowsApps\MicrosoftCorporationII.QuickAssist_<version>_x64__<pubid>\...
    internal static string? PackageDisplayName(string exePath)
    {
        string[] parts = exePath.Split('\\');
        int wa = Array.FindIndex(parts, p => p.Equals("WindowsApps", StringComparison.OrdinalIgnoreCase));
        if (wa < 0 || wa + 1 >= parts.Length) return null;
        string pkgName = parts[wa + 1].Split('_')[0]; // drop _version_arch__pubid
        string app = pkgName[(pkgName.LastIndexOf('.') + 1)..]; // last segment (main app part)
        // "...\WindowsApps\Pub.PhotoEditor_1.0_x64__abc\app.exe" yields "PhotoEditor", which
        // becomes "Photo Editor" by splitting at lower-to-upper case changes.
        return app.Length == 0 ? null : Regex.Replace(app, @"(?<=[a-z])(?=[A-Z])", " ");
    }

    /// <summary>
    /// Decimal to hex, e.g. "126" becomes "0x7E". Zero or non-numeric input gives "".
    /// </summary>
    static string Hex(string dec) => long.TryParse(dec, out long v) && v != 0 ? $"0x{v:X}" : "";
    static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
}
