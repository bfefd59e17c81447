using System.Diagnostics;
using Vitals.Core.Space;

namespace Vitals.Core.Remedies;

/// <summary>
/// The engine for remedies of the caches/junk/downloads/logs family: scan → plan with
/// sizes, apply with a receipt, and refuse to "undo" because the deleted files are rebuilt
/// automatically (which is exactly what the user is told before applying).
///
/// A concrete remedy (<see cref="JunkCleanup"/>, <see cref="BrowserCacheCleanup"/>) is only data:
/// its targets. This keeps safety (catalog paths) and behaviour (list → delete) in a single place.
/// Admin is only needed when a selected item asks for it: user caches don't need admin.
/// </summary>
public abstract class FolderCleanupRemedy : IRemedy
{
    private readonly Func<IReadOnlyList<CleanTarget>> _targets;
    private readonly Func<string, bool> _isRunning;

    protected FolderCleanupRemedy(Func<IReadOnlyList<CleanTarget>> targets, Func<string, bool>? isRunning = null)
    {
        _targets = targets;
        _isRunning = isRunning ?? (name => Process.GetProcessesByName(name).Length > 0);
    }

    public abstract string Id { get; }
    public UndoKind Undo => UndoKind.NotNeeded; // caches and the like are rebuilt on their own

    /// <summary>Today's date (tests inject another one to exercise the age filter).</summary>
    protected Func<DateTime> Now { get; init; } = () => DateTime.Now;

    public bool NeedsAdmin(RemedyPlan plan) => plan.ToApply.Any(i => i.NeedsAdmin);

    public virtual RemedyPlan Scan()
    {
        DateTime now = Now();
        var items = new List<RemedyItem>();
        foreach (var t in _targets())
        {
            var (bytes, files) = FileCleaner.Measure(t, now);
            string? locked = t.BlockingProcesses?.FirstOrDefault(_isRunning);
            if (bytes == 0 && locked == null) continue; // nothing to recover here
            items.Add(new RemedyItem
            {
                Id = t.Id,
                Label = t.Label,
                Bytes = bytes,
                NeedsAdmin = t.NeedsAdmin,
                Detail = t.Detail ?? Text.Texts.L($"{files:N0} files"),
                Locked = locked != null,
                LockedReason = locked == null ? null : locked == "msedge"
                    ? Text.Texts.L("Close Microsoft Edge first (it can keep running in the background: check the icons next to the clock)")
                    : Text.Texts.L($"Close {t.Label.Replace(" cache", "")} first"),
                Selected = locked == null // what's running can't be cleaned: it's shown for information
            });
        }
        long freeable = items.Where(i => i.Selected && !i.Locked).Sum(i => i.Bytes);
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = items,
            Summary = freeable > 0
                ? Text.Texts.L($"Frees about {RemedyTexts.Size(freeable)}. Everything here is rebuilt automatically when needed.")
                : Text.Texts.L("Nothing worth cleaning right now.")
        };
    }

    public RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        DateTime now = Now();
        var targets = _targets().ToDictionary(t => t.Id);
        long freed = 0;
        var changed = new List<string>();
        var failed = new List<string>();
        foreach (var item in plan.ToApply)
        {
            if (!targets.TryGetValue(item.Id, out var t)) continue;
            string? locked = t.BlockingProcesses?.FirstOrDefault(_isRunning);
            if (locked != null)
            {
                failed.Add(Text.Texts.L($"{t.Label}: skipped because {locked} is open"));
                continue;
            }
            progress?.Report(t.Label);
            var (bytes, files, skipped) = FileCleaner.Delete(t, now, cancel);
            freed += bytes;
            changed.Add(Text.Texts.L($"{t.Label}: {RemedyTexts.Size(bytes)} ({files:N0} files)")
                + (skipped > 0 ? Text.Texts.L($", {skipped:N0} in use left alone") : ""));
        }
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = failed.Count == 0,
            BytesFreed = freed,
            Changed = changed,
            Failed = failed,
            CanUndo = false, // there's nothing to revert: they rebuild themselves
            Result = freed > 0
                ? Text.Texts.L($"Freed {RemedyTexts.Size(freed)}.")
                : Text.Texts.L("Nothing could be removed (files were in use).")
        };
    }

    /// <summary>The record says the files are rebuilt: reverting cannot bring them back.</summary>
    public RemedyRecord Revert(RemedyRecord record) =>
        throw new NotSupportedException(Text.Texts.L("Removed files are rebuilt automatically; there is nothing to undo."));

    /// <summary>
    /// Builds a target from the catalog. Unless overridden, admin is required when the catalog
    /// entry asks for it or a path lies under the Windows or ProgramData folders.
    /// The optional overrides can adjust the age or admin requirement of a specific catalog entry
    /// (e.g. %TEMP% only accepts things older than a day).
    /// </summary>
    protected static CleanTarget FromCatalog(string cleanableId, string label,
        TimeSpan? minAge = null, bool? needsAdmin = null)
    {
        CleanableLocation loc = Cleanables.Get(cleanableId);
        IReadOnlyList<string> paths = Cleanables.Resolve(loc);
        string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        bool admin = needsAdmin ?? (loc.NeedsAdmin
            || paths.Any(p => p.StartsWith(windows, StringComparison.OrdinalIgnoreCase)
                           || p.StartsWith(programData, StringComparison.OrdinalIgnoreCase)));
        return new CleanTarget(cleanableId, label, paths, admin, minAge, loc.FilePattern);
    }
}
