/*
 * Offers, applies and undoes switching hiberfil.sys to its reduced type through powercfg. Scan
 * reads the file's current size and the stored type, and offers one admin-only item only when a
 * file exists and is not yet reduced. Apply measures the file before and after running powercfg,
 * and records "full" as the type that Revert later sets back.
 */
using Microsoft.Win32;
using Vitals.Core.Space;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// Shrinks hiberfil.sys to the reduced type (powercfg /h /type reduced): about half the size,
/// Fast startup keeps working, full hibernation goes. Undo sets the full type back.
/// </summary>
public sealed class HibernationSize(ICommandRunner? runner = null) : IRemedy
{
    public const string RemedyId = "hibernation-size";

    private readonly ICommandRunner _run = runner ?? new ProcessRunner();

    public string Id => RemedyId;
    public UndoKind Undo => UndoKind.Full;

    /// <summary>
    /// Every item Scan makes is marked NeedsAdmin, so any plan with something to apply needs admin.
    /// </summary>
    public bool NeedsAdmin(RemedyPlan plan) => plan.ToApply.Any(i => i.NeedsAdmin);

    public bool UndoNeedsAdmin(RemedyRecord record) => true;

    public RemedyPlan Scan()
    {
        long size = FileSize();
        // Windows keeps the type in the registry: 1 reduced, 2 full. Already reduced: nothing to shrink.
        bool reduced = OperatingSystem.IsWindows()
            && Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power", "HiberFileType", null) is 1;
        // The estimate is half the current size: a 16 GB file is offered as about 8 GB freed. A
        // missing file (size 0) is reported ahead of an already-reduced one.
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = size == 0 || reduced
                ? []
                : [new RemedyItem { Id = "reduced", Label = Texts.L("Shrink the hibernation file"),
                    Bytes = size / 2, NeedsAdmin = true, Detail = Texts.L($"hiberfil.sys is {RemedyTexts.Size(size)}") }],
            Summary = size == 0
                ? Texts.L("There is no hibernation file to shrink.")
                : reduced ? Texts.L("The hibernation file is already reduced.")
                : Texts.L($"Frees about {RemedyTexts.Size(size / 2)}. Fast startup keeps working; full hibernation is turned off."),
        };
    }

    public RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        // Only the first item is used; an empty selection returns success without running
        // anything.
        var item = plan.ToApply.FirstOrDefault();
        if (item is null)
            return new RemedyRecord { RemedyId = Id, Success = true, Result = Texts.L("Nothing was changed.") };
        long before = FileSize();
        progress?.Report(item.Label);
        var r = _run.Run("powercfg.exe", "/h /type reduced", null, cancel);
        bool ok = r.ExitCode == 0;
        // The amount freed is measured, not estimated: 12 GB before and 6 GB after gives 6 GB, and
        // a file that grew or stayed the same gives 0.
        long freed = Math.Max(0, before - FileSize());
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = ok,
            CanUndo = ok,
            BytesFreed = freed,
            UndoData = { ["type"] = "full" },
            Changed = ok ? [Texts.L($"Hibernation file set from full to reduced size: {RemedyTexts.Size(freed)} freed")] : [],
            Failed = ok ? [] : [Texts.L($"{item.Label}: code {r.ExitCode}")],
            Result = ok ? Texts.L($"Freed {RemedyTexts.Size(freed)}.") : Texts.L("The hibernation file could not be shrunk."),
        };
    }

    public RemedyRecord Revert(RemedyRecord record)
    {
        // The type comes from UndoData, which Apply set to full; no cancellation token is passed
        // here.
        var r = _run.Run("powercfg.exe", "/h /type " + record.UndoData["type"]);
        return r.ExitCode == 0
            ? record with { Undone = DateTime.Now, Result = Texts.L("The hibernation file is back to its full size.") }
            : record with { Failed = [Texts.L($"powercfg ended with code {r.ExitCode}")],
                Result = Texts.L("The hibernation file could not be set back.") };
    }

    /// <summary>The size of the hibernation file, 0 when there is none.</summary>
    private static long FileSize() =>
        Cleanables.Resolve(Cleanables.Get("hiberfil")).Where(File.Exists).Sum(p => new FileInfo(p).Length);
}
