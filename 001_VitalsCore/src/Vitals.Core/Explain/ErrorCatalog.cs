/*
 * Names and rates known error codes of five kinds: stop codes, live kernel dumps, application
 * exception codes, update HRESULTs and event provider/ID pairs. The prose for each entry comes
 * from Texts at display time. Find turns a raw code into the catalog's spelling for one kind, maps
 * event aliases, and then does a dictionary lookup keyed by kind and upper-cased code. Lookup
 * handles free text typed by a user. It tries an exact name first, then Find for every kind, then
 * a bare event number, and sorts what it finds by kind.
 */
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Core.Explain;

// The single place a cryptic code stops being cryptic. Each entry names the thing and rates it.
//
// The prose for each entry is looked up through Texts (the x.* namespace). Codes and module
// names travel untranslated.

public sealed record ErrorEntry(ErrorKind Kind, string Code, string Name, Severity Severity, bool Harmless = false)
{
    // Keys are stable; the prose is looked up by culture at display time.
    public string Key => Prefix(Kind) + "." + Code;
    /// <summary>
    /// Example key: the stop entry 0xA gives "x.stop.0xA.title".
    /// </summary>
    public string Title(System.Globalization.CultureInfo c) => Texts.Get($"x.{Key}.title", c);
    public string What(System.Globalization.CultureInfo c) => Texts.Get($"x.{Key}.what", c);
    /// <summary>
    /// The fix text holds one step per line. Steps are trimmed, blank lines are dropped, and an
    /// empty text gives an empty list.
    /// </summary>
    public IReadOnlyList<string> Fix(System.Globalization.CultureInfo c) => Texts.Get($"x.{Key}.fix", c).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    // How to write the code for display.
    public string DisplayCode => Kind switch
    {
        ErrorKind.StopCode => Code,
        ErrorKind.LiveKernel => "0x" + Code,
        ErrorKind.AppException => Code.ToLowerInvariant(),
        ErrorKind.Event => Code.Replace('/', ' '),
        _ => Code,
    };

    /// <summary>
    /// Update maps to "wu"; Event and any kind not listed fall to "ev".
    /// </summary>
    internal static string Prefix(ErrorKind k) => k switch
    {
        ErrorKind.StopCode => "stop", ErrorKind.LiveKernel => "lk", ErrorKind.AppException => "app",
        ErrorKind.Update => "wu", _ => "ev",
    };
}

/// <summary>
/// All must stay declared above ByCode: static initializers run in text order, so ByCode reads All
/// after All has been filled.
/// </summary>
public static class ErrorCatalog
{
    /// <summary>
    /// Kind plus upper-cased Code must be unique across entries, or building ByCode throws when the
    /// type initializes.
    /// </summary>
    public static IReadOnlyList<ErrorEntry> All { get; } =
    [
        // ---- stop codes -------------------------------------------------
        new(ErrorKind.StopCode, "0xA", "IRQL_NOT_LESS_OR_EQUAL", Severity.High),
        new(ErrorKind.StopCode, "0x19", "BAD_POOL_HEADER", Severity.High),
        new(ErrorKind.StopCode, "0x1A", "MEMORY_MANAGEMENT", Severity.High),
        new(ErrorKind.StopCode, "0x1E", "KMODE_EXCEPTION_NOT_HANDLED", Severity.High),
        new(ErrorKind.StopCode, "0x3B", "SYSTEM_SERVICE_EXCEPTION", Severity.High),
        new(ErrorKind.StopCode, "0x50", "PAGE_FAULT_IN_NONPAGED_AREA", Severity.High),
        new(ErrorKind.StopCode, "0x7A", "KERNEL_DATA_INPAGE_ERROR", Severity.Critical),
        new(ErrorKind.StopCode, "0x7B", "INACCESSIBLE_BOOT_DEVICE", Severity.Critical),
        new(ErrorKind.StopCode, "0x7E", "SYSTEM_THREAD_EXCEPTION_NOT_HANDLED", Severity.High),
        new(ErrorKind.StopCode, "0x7F", "UNEXPECTED_KERNEL_MODE_TRAP", Severity.High),
        new(ErrorKind.StopCode, "0x9C", "MACHINE_CHECK_EXCEPTION", Severity.Critical),
        new(ErrorKind.StopCode, "0x9F", "DRIVER_POWER_STATE_FAILURE", Severity.High),
        new(ErrorKind.StopCode, "0xA0", "INTERNAL_POWER_ERROR", Severity.High),
        new(ErrorKind.StopCode, "0xC2", "BAD_POOL_CALLER", Severity.High),
        new(ErrorKind.StopCode, "0xD1", "DRIVER_IRQL_NOT_LESS_OR_EQUAL", Severity.High),
        new(ErrorKind.StopCode, "0xEF", "CRITICAL_PROCESS_DIED", Severity.High),
        new(ErrorKind.StopCode, "0xF4", "CRITICAL_OBJECT_TERMINATION", Severity.High),
        new(ErrorKind.StopCode, "0x101", "CLOCK_WATCHDOG_TIMEOUT", Severity.High),
        new(ErrorKind.StopCode, "0x116", "VIDEO_TDR_FAILURE", Severity.High),
        new(ErrorKind.StopCode, "0x119", "VIDEO_SCHEDULER_INTERNAL_ERROR", Severity.High),
        new(ErrorKind.StopCode, "0x124", "WHEA_UNCORRECTABLE_ERROR", Severity.Critical),
        new(ErrorKind.StopCode, "0x133", "DPC_WATCHDOG_VIOLATION", Severity.High),
        new(ErrorKind.StopCode, "0x139", "KERNEL_SECURITY_CHECK_FAILURE", Severity.High),
        new(ErrorKind.StopCode, "0x154", "UNEXPECTED_STORE_EXCEPTION", Severity.Critical),
        new(ErrorKind.StopCode, "0xC000021A", "STATUS_SYSTEM_PROCESS_TERMINATED", Severity.High),
        // ---- live kernel dumps ------------------------------------------
        new(ErrorKind.LiveKernel, "117", "VIDEO_TDR_TIMEOUT_DETECTED", Severity.Low),
        new(ErrorKind.LiveKernel, "141", "VIDEO_ENGINE_TIMEOUT_DETECTED", Severity.Low),
        new(ErrorKind.LiveKernel, "193", "VIDEO_DXGKRNL_LIVEDUMP", Severity.Low),
        new(ErrorKind.LiveKernel, "1B0", "VIDEO_MINIPORT_FAILED_LIVEDUMP", Severity.Low),
        new(ErrorKind.LiveKernel, "144", "BUGCODE_USB3_DRIVER", Severity.Low),
        new(ErrorKind.LiveKernel, "15F", "CONNECTED_STANDBY_WATCHDOG_TIMEOUT_LIVEDUMP", Severity.Low),
        // ---- application crashes (Windows Error Reporting EventID 1000) --
        new(ErrorKind.AppException, "C0000005", "STATUS_ACCESS_VIOLATION", Severity.Low),
        new(ErrorKind.AppException, "C0000409", "STATUS_STACK_BUFFER_OVERRUN (fail fast)", Severity.Low),
        new(ErrorKind.AppException, "C0000374", "STATUS_HEAP_CORRUPTION", Severity.Low),
        new(ErrorKind.AppException, "C00000FD", "STATUS_STACK_OVERFLOW", Severity.Low),
        new(ErrorKind.AppException, "C0000135", "STATUS_DLL_NOT_FOUND", Severity.Low),
        new(ErrorKind.AppException, "C0000142", "STATUS_DLL_INIT_FAILED", Severity.Low),
        new(ErrorKind.AppException, "C000001D", "STATUS_ILLEGAL_INSTRUCTION", Severity.Low),
        new(ErrorKind.AppException, "C0000417", "STATUS_INVALID_CRUNTIME_PARAMETER", Severity.Low),
        new(ErrorKind.AppException, "E0434352", Texts.L(".NET runtime exception"), Severity.Low),
        new(ErrorKind.AppException, "E06D7363", Texts.L("C++ exception"), Severity.Low),
        new(ErrorKind.AppException, "80000003", "STATUS_BREAKPOINT", Severity.Low),
        new(ErrorKind.AppException, "80131623", "COR_E_FAILFAST (.NET)", Severity.Low),
        new(ErrorKind.AppException, "80131506", "COR_E_EXECUTIONENGINE (.NET)", Severity.Low),
        // ---- windows update HRESULTs ------------------------------------
        // Harmless entries are the routine ones.
        new(ErrorKind.Update, "0x80073D02", "ERROR_PACKAGES_IN_USE", Severity.Info, Harmless: true),
        new(ErrorKind.Update, "0x800F0922", "CBS_E_INSTALLERS_FAILED", Severity.Medium),
        new(ErrorKind.Update, "0x80070002", "ERROR_FILE_NOT_FOUND", Severity.Low),
        new(ErrorKind.Update, "0x80070070", "ERROR_DISK_FULL", Severity.Medium),
        new(ErrorKind.Update, "0x80070643", "ERROR_INSTALL_FAILURE", Severity.Medium),
        new(ErrorKind.Update, "0x80073712", "ERROR_SXS_COMPONENT_STORE_CORRUPT", Severity.Medium),
        new(ErrorKind.Update, "0x800F081F", "CBS_E_SOURCE_MISSING", Severity.Medium),
        new(ErrorKind.Update, "0x8024402C", "WU_E_PT_WINHTTP_NAME_NOT_RESOLVED", Severity.Low),
        new(ErrorKind.Update, "0x80244022", "WU_E_PT_HTTP_STATUS_SERVICE_UNAVAIL", Severity.Low, Harmless: true),
        new(ErrorKind.Update, "0x8024001E", "WU_E_SERVICE_STOP", Severity.Low, Harmless: true),
        new(ErrorKind.Update, "0x8007000E", "E_OUTOFMEMORY", Severity.Low),
        // ---- event ids --------------------------------------------------
        new(ErrorKind.Event, "Kernel-Power/41", Texts.L("Kernel-Power 41 (unexpected restart)"), Severity.Medium),
        new(ErrorKind.Event, "Application Hang/1002", Texts.L("Application Hang 1002"), Severity.Low),
        new(ErrorKind.Event, "Service Control Manager/7000", Texts.L("Service failed to start"), Severity.Low),
        new(ErrorKind.Event, "Service Control Manager/7009", Texts.L("Service start timed out"), Severity.Low),
        new(ErrorKind.Event, "Service Control Manager/7031", Texts.L("Service stopped unexpectedly"), Severity.Low),
        new(ErrorKind.Event, "disk/7", Texts.L("Bad block"), Severity.Critical),
        new(ErrorKind.Event, "disk/51", Texts.L("Paging error"), Severity.High),
        new(ErrorKind.Event, "disk/153", "I/O operation retried", Severity.Medium),
        new(ErrorKind.Event, "Ntfs/55", Texts.L("File system corruption"), Severity.High),
        new(ErrorKind.Event, "storport/129", Texts.L("Storage controller reset"), Severity.Medium),
        new(ErrorKind.Event, "WHEA-Logger/18", Texts.L("Fatal hardware error"), Severity.Critical),
        new(ErrorKind.Event, "WHEA-Logger/17", Texts.L("Corrected hardware error"), Severity.Low),
    ];

    // What Microsoft's channels actually call the events, mapped onto the catalog's names.
    private static readonly Dictionary<string, string> EventAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Service Control Manager/7001"] = "Service Control Manager/7000",
        ["Service Control Manager/7026"] = "Service Control Manager/7000",
        ["Service Control Manager/7011"] = "Service Control Manager/7009",
        ["Service Control Manager/7022"] = "Service Control Manager/7009",
        ["Service Control Manager/7023"] = "Service Control Manager/7031",
        ["Service Control Manager/7024"] = "Service Control Manager/7031",
        ["Service Control Manager/7034"] = "Service Control Manager/7031",
        ["Service Control Manager/7043"] = "Service Control Manager/7009",
        ["Microsoft-Windows-Ntfs/55"] = "Ntfs/55",
        ["Ntfs/98"] = "Ntfs/55",
        ["Microsoft-Windows-Ntfs/98"] = "Ntfs/55",
        ["stornvme/129"] = "storport/129",
        ["storahci/129"] = "storport/129",
        ["iaStorAVC/129"] = "storport/129",
        ["iaStorA/129"] = "storport/129",
        ["Microsoft-Windows-WHEA-Logger/1"] = "WHEA-Logger/18",
        ["Microsoft-Windows-WHEA-Logger/18"] = "WHEA-Logger/18",
        ["Microsoft-Windows-WHEA-Logger/17"] = "WHEA-Logger/17",
        ["Microsoft-Windows-WHEA-Logger/19"] = "WHEA-Logger/17",
        ["Microsoft-Windows-WHEA-Logger/47"] = "WHEA-Logger/17",
        ["Microsoft-Windows-Kernel-Power/41"] = "Kernel-Power/41",
    };

    /// <summary>
    /// Keys are upper-cased so that Find can match any casing. For example, "0xA" is stored under
    /// (StopCode, "0XA").
    /// </summary>
    private static readonly Dictionary<(ErrorKind, string), ErrorEntry> ByCode =
        All.ToDictionary(e => (e.Kind, e.Code.ToUpperInvariant()));

    /// <summary>
    /// Returns null when nothing matches.
    /// </summary>
    public static ErrorEntry? Find(ErrorKind kind, string rawCode)
    {
        var code = Normalize(kind, rawCode);
        // Aliases apply only to events and match without regard to case. Example: "Ntfs 98"
        // normalizes to "Ntfs/98", which maps to "Ntfs/55".
        if (kind == ErrorKind.Event && EventAliases.TryGetValue(code, out var alias)) code = alias;
        return ByCode.GetValueOrDefault((kind, code.ToUpperInvariant()));
    }

    // Sources write the same code in several ways: 0xA7, A7, 0x0000000A, -1073740760, "Ntfs 98".
    public static string Normalize(ErrorKind kind, string raw)
    {
        // Each kind's rules below rebuild the exact spelling used in All, so a code written in any
        // accepted form finds the same entry.
        var s = raw.Trim();
        switch (kind)
        {
            case ErrorKind.StopCode:
                // Digits are always read as hex, so "50" means 0x50. "0x0000000A" and "a" both
                // become "0xA". Input that is not hex is only upper-cased.
                return TryHex(s, out var h) ? "0x" + h.ToString("X") : s.ToUpperInvariant();
            case ErrorKind.LiveKernel:
                // Live kernel codes carry no prefix: "0x117" becomes "117", and "1b0" becomes
                // "1B0".
                return TryHex(s, out var l) ? l.ToString("X") : s.ToUpperInvariant();
            case ErrorKind.AppException:
                // Padded to eight digits: "c0000005" and "0xC0000005" both give "C0000005".
                return TryHex(s, out var x) ? x.ToString("X8") : s.ToUpperInvariant();
            case ErrorKind.Update:
                // A negative decimal is the signed form of the HRESULT. -2147024894 cast to uint
                // is 0x80070002. Non-negative input falls through to the hex parse.
                if (long.TryParse(s, out var signed) && signed < 0) return "0x" + ((uint)signed).ToString("X8");
                return TryHex(s, out var hr) ? "0x" + hr.ToString("X8") : s.ToUpperInvariant();
            default:
                // A code with a slash is passed on unchanged; upper-casing happens later in Find.
                if (s.Contains('/')) return s;
                var i = s.LastIndexOf(' ');
                // The last space splits provider from ID: "Service Control Manager 7000" gives
                // "Service Control Manager/7000". A string with no inner space is returned as it
                // is.
                return i > 0 ? s[..i] + "/" + s[(i + 1)..] : s;
        }
    }

    private static bool TryHex(string s, out ulong value)
    {
        // The "0x" prefix is stripped first because the hex parse accepts digits only. Values that
        // need more than 16 hex digits fail the parse.
        var t = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s[2..] : s;
        return ulong.TryParse(t, System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture, out value) && t.Length > 0;
    }

    // The lookup that a user types: name, hex, or event id.
    // Event ids only when unique - "7" alone is not an answer.
    public static IReadOnlyList<ErrorEntry> Lookup(string query)
    {
        // Surrounding quotes, periods and commas are removed, and so is any "Stop code:" label.
        // "Stop code: CRITICAL_PROCESS_DIED." becomes "CRITICAL_PROCESS_DIED".
        var q = query.Trim().Trim('"', '\'', '.', ',').Replace("Stop code:", "", StringComparison.OrdinalIgnoreCase).Trim();
        // A query that is empty after cleanup matches nothing.
        if (q.Length == 0) return [];

        // named first, and exactly.
        var byName = All.Where(e => e.Name.Replace(" (fail fast)", "")
            .Equals(q.Replace(' ', '_'), StringComparison.OrdinalIgnoreCase)).ToList();
        // Spaces in the query count as underscores, so "critical process died" matches. A name
        // match returns at once, without the kind ordering below.
        if (byName.Count > 0) return byName;

        var hits = new List<ErrorEntry>();
        // The same text is tried as every kind. "0xA" hits only the stop code, because as an
        // update code it becomes "0x0000000A", which is not listed.
        foreach (ErrorKind kind in Enum.GetValues<ErrorKind>())
        {
            var e = Find(kind, q);
            if (e is not null && !hits.Contains(e)) hits.Add(e);
        }

        // Only reached when nothing has matched yet. The words "event" and "id" are removed
        // anywhere in the text: "Event ID 41" becomes "41".
        var digits = q.Replace("event", "", StringComparison.OrdinalIgnoreCase).Replace("id", "", StringComparison.OrdinalIgnoreCase).Trim();
        if (hits.Count == 0 && int.TryParse(digits, out var id))
        {
            // Matches event codes ending in "/41", such as Kernel-Power/41. When two or more
            // events share the number, nothing is added.
            var byId = All.Where(e => e.Kind == ErrorKind.Event && e.Code.EndsWith("/" + id)).ToList();
            if (byId.Count == 1) hits.AddRange(byId); // never guess between two different worlds
        }
        // Order: update, application, stop, live kernel, then event. OrderBy keeps the original
        // order among entries of the same kind.
        return hits.OrderBy(e => e.Kind switch { ErrorKind.Update => 0, ErrorKind.AppException => 1, ErrorKind.StopCode => 2, ErrorKind.LiveKernel => 3, _ => 4 }).ToList();
    }
}
