using Vitals.Core.Drivers;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// Offers the driver updates Windows Update has for this PC and installs the
/// ones the user picks: a driver the app never asked for, outdated firmware
/// on a new motherboard, or a vendor installer refusing to run. Now there's a
/// button for that.
///
/// This goes through the documented Microsoft.Update COM interfaces, so it
/// only installs what Windows Update itself offers.
///
/// The COM objects are driven through `dynamic`: the runtime binder does the
/// interop marshaling, so no hand-written interface definitions are needed.
/// Trade-off: progress is coarse (one line per phase), which for a download
/// of any size is honest anyway.
/// </summary>
public sealed class DriverUpdateFix : IRemedy
{
    public const string RemedyId = "driver-update";
    private readonly ICommandRunner _run;

    public DriverUpdateFix(ICommandRunner? runner = null) => _run = runner ?? new ProcessRunner();

    public string Id => RemedyId;
    public UndoKind Undo => UndoKind.RestorePoint;

    /// <summary>Downloading and installing drivers always needs administrator
    /// rights.</summary>
    public bool NeedsAdmin(RemedyPlan plan) => true;

    /// <summary>Where pnputil's export of the previous drivers lands. A
    /// restore point backs up the files too, but the old INFs stay reachable
    /// by hand: pnputil /add-driver "&lt;folder&gt;" /install puts one back.</summary>
    public static string BackupRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "PC Vitals", "DriverBackup");

    public RemedyPlan Scan()
    {
        var updates = DriverUpdates.Search(null);
        var items = updates.Select(u => new RemedyItem
        {
            Id = u.UpdateId,
            Label = u.Title,
            // An installer is the one remedy never pre-ticked: "driver" sells
            // itself as obviously safe, and the whole point of the list is
            // that it isn't.
            Selected = false,
            NeedsAdmin = true,
            Detail = $"{u.Manufacturer} · {u.Class}" + (u.Date is { } d ? $" · {d:d MMM yyyy}" : ""),
            Hint = Texts.L("Official, from Windows Update"),
        }).ToList();

        return new RemedyPlan
        {
            RemedyId = Id,
            Items = items,
            Summary = updates.Count == 0
                ? Texts.L("Windows Update has no driver updates for this PC. Nothing to do.")
                : (updates.Count == 1 ? Texts.L("1 official driver update from Windows Update.") : Texts.L($"{updates.Count} official driver updates from Windows Update."))
                  + " " + Texts.L("Tick the ones you want: a restore point and a backup of your current drivers are made first."),
            NeedsReboot = updates.Count > 0,
        };
    }

    public RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        var want = plan.ToApply.Select(i => i.Id).ToHashSet();
        // An empty selection returns before any backup or Windows Update call.
        if (want.Count == 0)
            return new RemedyRecord { RemedyId = Id, Success = true, Result = Texts.L("Nothing was changed.") };

        // Two safety nets: an export of the installed third-party drivers (so
        // the previous ones are still on disk), and the restore point taken
        // before the remedy runs.
        progress?.Report(Texts.L("Backing up your current drivers"));
        // The folder name only goes down to the minute, so two runs in the same minute share one
        // folder. CreateDirectory does not fail if it already exists.
        var backupDir = Path.Combine(BackupRoot, DateTime.Now.ToString("yyyy-MM-dd_HHmm"));
        Directory.CreateDirectory(backupDir);
        // A failed export does not stop the install. It only switches the message and leaves the
        // "backup" undo entry as an empty string.
        bool backedUp = _run.Run("pnputil.exe", $"/export-driver * \"{backupDir}\"", null, cancel).ExitCode == 0;

        progress?.Report(Texts.L("Downloading from Windows Update"));
        dynamic session = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.Session")
            ?? throw new InvalidOperationException(Texts.L("Windows Update is not available.")))!;
        // Identifies this app to Windows Update.
        session.ClientApplicationID = "PC Vitals";
        dynamic searcher = session.CreateUpdateSearcher();
        // The search runs again because the plan carries only update IDs, not the COM objects Scan
        // saw. An ID no longer offered simply finds no match.
        dynamic result = searcher.Search("IsInstalled=0 and Type='Driver' and IsHidden=0");

        dynamic coll = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.UpdateColl")!)!;
        var titles = new List<string>();
        for (int i = 0; i < (int)result.Updates.Count; i++)
        {
            dynamic u = result.Updates.Item(i);
            // These IDs must be the same ones Scan put into the plan items, or nothing is ever
            // selected.
            if (!want.Contains((string)u.Identity.UpdateID)) continue;
            // Ticking the item is taken as the user's consent to the licence.
            if (!(bool)u.EulaAccepted) u.AcceptEula();
            coll.Add(u);
            titles.Add((string)u.Title);
        }
        // This is reached when every ticked update has disappeared from the offer since Scan.
        // Nothing is downloaded or installed then.
        if ((int)coll.Count == 0)
            return new RemedyRecord { RemedyId = Id, Success = false,
                Result = Texts.L("These updates are no longer offered by Windows Update; nothing was changed.") };

        dynamic down = session.CreateUpdateDownloader();
        down.Updates = coll;
        down.Download();

        progress?.Report(Texts.L("Installing"));
        dynamic ins = session.CreateUpdateInstaller();
        ins.Updates = coll;
        dynamic install = ins.Install();

        // ResultCode 2 is "succeeded", 3 is "succeeded with errors"; anything
        // else counts as a failure.
        var done = new List<string>();
        var failed = new List<string>();
        // GetUpdateResult(i) indexes the installed collection, so this relies on titles and coll
        // being filled together in the same order. Adding to one without the other would pin each
        // result on the wrong driver.
        for (int i = 0; i < titles.Count; i++)
        {
            int rc = (int)install.GetUpdateResult(i).ResultCode;
            (rc == 2 || rc == 3 ? done : failed).Add(titles[i]);
        }
        // This comes from the installer's real result. Scan's NeedsReboot is only a guess made
        // from the number of updates.
        bool reboot = (bool)install.RebootRequired;

        return new RemedyRecord
        {
            RemedyId = Id,
            Success = failed.Count == 0,
            Changed = done,
            Failed = failed,
            NeedsReboot = reboot,
            UndoData = { ["backup"] = backedUp ? backupDir : "" },
            Result = (done.Count == 1 ? Texts.L("1 driver installed.") : Texts.L($"{done.Count} drivers installed."))
                     + (failed.Count > 0 ? " " + Texts.L($"Failed: {failed.Count}.") : "")
                     + " " + (backedUp ? Texts.L("Your previous drivers are saved in " + backupDir + ".") : Texts.L("The previous drivers could not be backed up; the restore point still covers them."))
                     + (reboot ? " " + Texts.L("Restart to finish.") : ""),
        };
    }

    /// <summary>Not automatic: the restore point puts the driver store back,
    /// and the backup folder holds the previous drivers for a manual
    /// reinstall.</summary>
    public RemedyRecord Revert(RemedyRecord record)
        => throw new NotSupportedException(Texts.L("Use the restore point, or Device Manager > Roll back driver."));
}
