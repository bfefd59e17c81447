/*
 * Turns off chosen startup entries and keeps enough data to turn each one back on. Scan reads
 * startup items, drops disabled, keyless and Windows-essential ones, and offers the rest
 * unselected, with a hint for names that match common optional apps. Apply walks the selected
 * items: logon tasks are switched off through the task switch, and the rest get a disabled flag
 * under the StartupApproved subkey of the user or machine hive. Every item id carries its source,
 * subkey and value name, so Revert needs only the undo data keys to restore the earlier state.
 * Access, IO and COM failures are collected per item instead of stopping the run.
 */
using Microsoft.Win32;
using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;
namespace Vitals.Core.Remedies;

/// <summary>
/// Takes selected autorun entries out of Windows startup: the Run-key and
/// Startup-folder ones by the standard StartupApproved technique (prefix
/// byte <c>03</c>, nothing deleted — the same mechanism Task Manager's
/// Startup tab uses), scheduled logon tasks by disabling them.
/// Failures are reported per item.
/// </summary>
public sealed class StartupCleanup(
    Func<IReadOnlyList<StartupItem>>? source = null,
    RegistryKey? userHive = null, RegistryKey? machineHive = null,
    string approvedPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\",
    ITaskSwitch? tasks = null) : IRemedy
{
    public const string RemedyId = "startup-cleanup";

    /// <summary>
    /// When hives or a task switch are passed in, they replace the current-user hive, the
    /// local-machine hive and the real task scheduler.
    /// </summary>
    private readonly RegistryKey _user = userHive ?? Registry.CurrentUser;
    private readonly RegistryKey _machine = machineHive ?? Registry.LocalMachine;
    private readonly ITaskSwitch _tasks = tasks ?? new TaskSchedulerSwitch();

    /// <summary>
    /// Stored as the undo value when an entry had no StartupApproved value before, so Revert
    /// deletes the value instead of writing bytes back.
    /// </summary>
    private const string NoValue = "<none>";

    public string Id => RemedyId;
    public UndoKind Undo => UndoKind.Full;

    public bool NeedsAdmin(RemedyPlan plan) => plan.ToApply.Any(i => i.NeedsAdmin);

    /// <summary>
    /// Undo data keys begin with the source name and a bar (see ItemId), so only user Run-key and
    /// user Startup-folder entries can be undone without admin; machine entries and logon tasks
    /// need it.
    /// </summary>
    public bool UndoNeedsAdmin(RemedyRecord record) =>
        record.UndoData.Keys.Any(k => !k.StartsWith("RunKeyUser|")
            && !k.StartsWith("StartupFolderUser|"));

    public RemedyPlan Scan()
    {
        // A supplied source delegate replaces the real startup collector.
        IReadOnlyList<StartupItem> all = (source
            ?? (Func<IReadOnlyList<StartupItem>>)(() => Collectors.StartupItems.Read(new CollectorContext(new CheckupOptions()), "Startup")))();
        // Bool ordering puts false first, so items with a hint sort before those without, then by
        // label ignoring case.
        var items = all
            .Where(i => i.Enabled && i.Key.Length > 0 && !StartupRule.IsWindowsEssential(i))
            .Select(i => new RemedyItem
            {
                Id = ItemId(i),
                Label = i.Name,
                Detail = Describe(i),
                Selected = false,
                NeedsAdmin = i.Source is StartupSource.RunKeyMachine or StartupSource.StartupFolderCommon
                    or StartupSource.LogonTask,
                Hint = UsuallyOptional.Any(w => i.Name.Contains(w, StringComparison.OrdinalIgnoreCase))
                    ? Texts.L("Usually fine to turn off") : null,
            })
            .OrderBy(i => i.Hint is null) // usually optional ones first
            .ThenBy(i => i.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = items,
            Summary = items.Count == 0
                ? Texts.L("No startup apps to turn off.")
                : Texts.L($"{items.Count} apps start with Windows. Choose the ones you don't need right away; you can turn them back on any time."),
        };
    }

    public RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null,
        CancellationToken cancel = default)
    {
        var undo = new Dictionary<string, string>();
        var changed = new List<string>();
        var failed = new List<string>();
        foreach (var item in plan.ToApply)
        {
            cancel.ThrowIfCancellationRequested();
            progress?.Report(item.Label);
            try
            {
                var (source, sub, key) = Parse(item.Id);
                if (source == StartupSource.LogonTask)
                {
                    // The task's current state is saved before it is disabled, so Revert puts back
                    // an already disabled task as disabled.
                    undo[item.Id] = _tasks.IsEnabled(key) ? "enabled" : "disabled";
                    _tasks.SetEnabled(key, false);
                }
                else
                {
                    using var flags = HiveFor(source)
                        .CreateSubKey(approvedPath + sub, writable: true)!;
                    // The old binary value is kept as Base64 so it fits the string dictionary; a
                    // missing or non-binary value is saved as the no-value marker.
                    undo[item.Id] = flags.GetValue(key) is byte[] old
                        ? Convert.ToBase64String(old) : NoValue;
                    flags.SetValue(key, DisabledFlag(DateTime.UtcNow), RegistryValueKind.Binary);
                }
                changed.Add(item.Label);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException
                or IOException or System.Runtime.InteropServices.COMException)
                { failed.Add($"{item.Label}: {ex.Message}"); }
        }
        // Success only when no item failed; undo is offered once at least one item changed.
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = failed.Count == 0,
            CanUndo = changed.Count > 0,
            UndoData = undo,
            Changed = changed,
            Failed = failed,
            Result = changed.Count == 0 ? Texts.L("Nothing was changed.")
                : changed.Count == 1
                    ? Texts.L("1 startup app turned off. It takes effect at the next restart.")
                    : Texts.L($"{changed.Count} startup apps turned off. They take effect at the next restart."),
        };
    }

    public RemedyRecord Revert(RemedyRecord record)
    {
        var failed = new List<string>();
        foreach (var (itemId, before) in record.UndoData)
        {
            try
            {
                var (source, sub, key) = Parse(itemId);
                if (source == StartupSource.LogonTask)
                {
                    // Only the saved text "enabled" turns the task back on; any other saved value
                    // leaves it off.
                    _tasks.SetEnabled(key, before == "enabled");
                    continue;
                }
                using var flags = HiveFor(source).CreateSubKey(approvedPath + sub, writable: true)!;
                // Deleting an absent value does not throw, so an entry whose value is already gone
                // counts as restored.
                if (before == NoValue) flags.DeleteValue(key, throwOnMissingValue: false);
                else flags.SetValue(key, Convert.FromBase64String(before), RegistryValueKind.Binary);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException
                or IOException or System.Runtime.InteropServices.COMException)
                { failed.Add($"{itemId}: {ex.Message}"); }
        }
        // The revert result replaces Failed with this run's failures and stamps Undone in local
        // time, while the flag's timestamp uses UTC.
        return record with
        {
            Undone = DateTime.Now,
            Failed = failed,
            Result = failed.Count == 0 ? Texts.L("Startup apps turned back on.")
                : Texts.L("Some startup apps could not be turned back on."),
        };
    }

    /// <summary>
    /// The 12-byte StartupApproved value for "disabled": first byte 03, three
    /// zero bytes, then the FILETIME of the moment of disabling.
    /// </summary>
    internal static byte[] DisabledFlag(DateTime utc)
    {
        var data = new byte[12];
        data[0] = 0x03;
        // ToFileTimeUtc gives 100-nanosecond ticks since 1601 UTC; its eight bytes, in the
        // machine's byte order, fill bytes 4 to 11, leaving bytes 1 to 3 zero, so the result is 03
        // 00 00 00 followed by the time.
        BitConverter.GetBytes(utc.ToFileTimeUtc()).CopyTo(data, 4);
        return data;
    }

    /// <summary>Machine-wide entries live in the machine hive, the rest in the user's.</summary>
    private RegistryKey HiveFor(StartupSource s) => s is StartupSource.RunKeyMachine
        or StartupSource.StartupFolderCommon ? _machine : _user;

    /// <summary>
    /// The id joins source, subkey and value name with bars, for example "RunKeyUser|Run|App";
    /// Parse relies on this exact shape.
    /// </summary>
    internal static string ItemId(StartupItem i) => $"{i.Source}|{i.ApprovedSub}|{i.Key}";

    private static (StartupSource Source, string Sub, string Key) Parse(string id)
    {
        // Splitting into at most three parts keeps any bar inside the value name, though a bar in
        // the subkey would shift the fields.
        var parts = id.Split('|', 3);
        return (Enum.Parse<StartupSource>(parts[0]), parts[1], parts[2]);
    }

    private static string Describe(StartupItem i) => i.Source switch
    {
        StartupSource.StartupFolderUser or StartupSource.StartupFolderCommon => Texts.L("Startup folder"),
        StartupSource.LogonTask => Texts.L("Scheduled task at sign-in"),
        _ => Shorten(i.Command),
    };

    /// <summary>What actually launches: the first token up to its .exe.</summary>
    private static string Shorten(string command)
    {
        // Trim only removes quotes at either end, so "\"C:\\A\\app.exe\" -min" becomes
        // C:\A\app.exe" -min; the cut below then yields C:\A\app.exe.
        var t = command.Trim().Trim('"');
        var at = t.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        // When ".exe" is missing or starts the text, the whole trimmed command is returned.
        return at > 0 ? t[..(at + 4)] : t;
    }

    /// <summary>Never pre-selected, but listed as usually safe to switch off.</summary>
    private static readonly string[] UsuallyOptional =
    [
        "update", "updater", "autolaunch", "steam", "epic", "discord", "spotify",
        "teams", "skype", "zoom", "dropbox", "lists", "launcher", "helper",
    ];
}
