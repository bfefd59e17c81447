/*
 * Runs the component-store repair and then the system-file check as external commands, each only
 * if its item id is among the plan's selected items. Apply runs dism before sfc, and a failed step
 * does not stop the next one. Report turns each tool's percentage output into progress messages,
 * and the outcomes are collected into the returned record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// Runs the two Windows self-tests in order: DISM repairs the component store first,
/// then SFC uses that store to repair the system files.
/// </summary>
public sealed class SystemFileRepair : RestorePointRemedy
{
    public const string RemedyId = "system-repair";

    public SystemFileRepair(ICommandRunner? runner = null) : base(runner) { }

    public override string Id => RemedyId;

    public override RemedyPlan Scan()
    {
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = new[]
            {
                new RemedyItem { Id = "dism", Label = Texts.L("Repair the Windows component store (DISM)"), NeedsAdmin = true, Detail = Texts.L("Downloads clean copies from Windows Update if needed") },
                new RemedyItem { Id = "sfc", Label = Texts.L("Check and repair system files (SFC)"), NeedsAdmin = true, Detail = Texts.L("Replaces damaged Windows files") },
            },
            Summary = Texts.L("Windows checks its own files and repairs damaged ones. It takes 10 to 30 minutes; you can keep using the PC."),
            Warning = Texts.L("Keep the PC plugged in and connected to the internet until it finishes."),
        };
    }

    public override RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, System.Threading.CancellationToken cancel = default)
    {
        // Only the ids matter here. Because the checks below are in a fixed order, the order of
        // ToApply has no effect, and unknown ids are ignored.
        var ids = plan.ToApply.Select(i => i.Id).ToList();
        var changed = new List<string>();
        var failed = new List<string>();

        if (ids.Contains("dism"))
        {
            // Report gives the runner a per-line callback, so progress updates come from the
            // tool's own output rather than once per step.
            var r = Runner.Run("dism.exe", "/Online /Cleanup-Image /RestoreHealth", Report(Texts.L("Repairing the component store"), progress), cancel);
            (r.ExitCode == 0 ? changed : failed).Add(r.ExitCode == 0 ? Texts.L("Component store checked and repaired") : Texts.L($"DISM ended with code {r.ExitCode}"));
        }
        if (ids.Contains("sfc"))
        {
            // Lines from which ProcessRunner.Percent gets no number are dropped. A line giving
            // 42.6 is reported as the step name followed by 43%.
            var r = Runner.Run("sfc.exe", "/scannow", Report(Texts.L("Checking system files"), progress), cancel);
            (r.ExitCode == 0 ? changed : failed).Add(r.ExitCode == 0 ? Texts.L("System files checked") : Texts.L($"SFC ended with code {r.ExitCode}"));
        }

        // Unlike the network remedy, this one requests a restart only when nothing failed, which
        // includes the case where no step was selected.
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = failed.Count == 0,
            Changed = changed,
            Failed = failed,
            Result = failed.Count == 0
                ? Texts.L("Windows checked its files and repaired what was damaged. Restart the PC to finish.")
                : "The repair did not complete. Details are in C:\\Windows\\Logs\\CBS\\CBS.log.",
            NeedsReboot = failed.Count == 0,
        };
    }

    /// <summary>
    /// Turns percentage output lines into progress reports for the given step.
    /// </summary>
    private static Action<string> Report(string step, IProgress<string>? progress)
        => line => { var pct = ProcessRunner.Percent(line); if (pct is double p) progress?.Report($"{step}: {p:0}%"); };
}
