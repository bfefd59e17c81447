/*
 * Builds a fixed three-step plan (flush the DNS cache, reset Winsock, reset TCP/IP) and runs
 * whichever steps the plan selects. Scan describes the steps. Apply maps each selected item id to
 * an external command, runs it through the inherited Runner, and sorts the outcomes into changed
 * and failed lists for the returned record.
 */
using System;
using System.Collections.Generic;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// Resets the parts of Windows that can get into a state where nothing connects: the DNS cache,
/// Winsock, and the TCP/IP stack.
/// </summary>
public sealed class NetworkReset : RestorePointRemedy
{
    public const string RemedyId = "network-reset";

    public NetworkReset(ICommandRunner? runner = null) : base(runner) { }

    public override string Id => RemedyId;

    public override RemedyPlan Scan()
    {
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = new[]
            {
                new RemedyItem { Id = "dns", Label = Texts.L("Clear the DNS cache"), NeedsAdmin = true },
                new RemedyItem { Id = "winsock", Label = Texts.L("Reset Winsock"), NeedsAdmin = true },
                new RemedyItem { Id = "ip", Label = "Reset TCP/IP settings", NeedsAdmin = true },
            },
            Summary = Texts.L("Resets the parts of Windows that handle network connections. Wi-Fi passwords are kept."),
            Warning = Texts.L("A restart is needed. Some VPN or firewall software may need to be reinstalled afterwards."),
            NeedsReboot = true,
        };
    }

    public override RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, System.Threading.CancellationToken cancel = default)
    {
        // Keys must match the item ids that Scan produces, and an item whose id has no entry here
        // is skipped silently. Each tuple holds the program, its arguments and the text recorded
        // when the step succeeds.
        var commands = new Dictionary<string, (string File, string Args, string Done)>
        {
            ["dns"] = ("ipconfig.exe", "/flushdns", "DNS cache cleared"),
            ["winsock"] = ("netsh.exe", "winsock reset", "Winsock reset"),
            ["ip"] = ("netsh.exe", "int ip reset", "TCP/IP reset"),
        };

        var changed = new List<string>();
        var failed = new List<string>();
        foreach (var item in plan.ToApply)
        {
            if (!commands.TryGetValue(item.Id, out var cmd)) continue;
            progress?.Report(item.Label);
            var r = Runner.Run(cmd.File, cmd.Args, null, cancel);
            // Exit code 0 counts as success. Any other code, for example 1, adds a failure entry
            // made from the item label and that code.
            if (r.ExitCode == 0) changed.Add(cmd.Done);
            else failed.Add(Texts.L($"{item.Label}: code {r.ExitCode}"));
        }

        // A restart is requested whenever at least one step succeeded, even if others failed. An
        // empty selection gives Success true with no restart.
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = failed.Count == 0,
            Changed = changed,
            Failed = failed,
            NeedsReboot = changed.Count > 0,
            Result = failed.Count == 0
                ? Texts.L("Network settings reset. Restart the PC to finish.")
                : Texts.L("Part of the reset failed."),
        };
    }
}
