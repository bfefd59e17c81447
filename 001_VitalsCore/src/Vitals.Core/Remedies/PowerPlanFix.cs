/*
 * Moves the active power scheme from Power saver to Balanced and back, all through powercfg. Scan
 * offers an item only when the active scheme is Power saver. Apply first reads the current scheme,
 * then activates the GUID carried in the item's Id and saves the previous GUID so Revert can
 * reactivate it. Active also gives PerformanceCollector the plan name, and throws when powercfg
 * fails or prints nothing it can parse.
 */
using System.Text.RegularExpressions;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// "Power saver" holds the processor back even when the PC is plugged in. This switches it to
/// "Balanced" through powercfg.exe and keeps the previous scheme so Undo can put it back.
/// </summary>
public sealed partial class PowerPlanFix(ICommandRunner? runner = null) : IRemedy
{
    public const string RemedyId = "power-plan";
    internal const string PowerSaver = "a1841308-3541-4fab-bc81-f71556f20b4a";
    internal const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";

    private readonly ICommandRunner _run = runner ?? new ProcessRunner();

    public string Id => RemedyId;
    public UndoKind Undo => UndoKind.Full;

    public bool NeedsAdmin(RemedyPlan plan) => plan.ToApply.Any(i => i.NeedsAdmin);

    public RemedyPlan Scan()
    {
        // Active returns the GUID lower-cased, so this matches the lower-case constant whatever
        // case powercfg printed.
        bool saver = Active().Guid == PowerSaver;
        return new RemedyPlan
        {
            RemedyId = Id,
            Items = saver
                ? [new RemedyItem { Id = Balanced, Label = Texts.L("Switch from Power saver to Balanced"),
                    Detail = Texts.L("Full speed when the PC needs it, power saving when it is idle") }]
                : [],
            Summary = saver
                ? Texts.L("Power saver is holding the processor back. Balanced gives it full speed when needed.")
                : Texts.L("The power plan doesn't need changing."),
        };
    }

    public RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        var item = plan.ToApply.FirstOrDefault();
        if (item is null)
            return new RemedyRecord { RemedyId = Id, Success = true, Result = Texts.L("Nothing was changed.") };
        // This is read before switching because it is the scheme Revert restores, and its name
        // goes into the change message.
        var previous = Active();
        progress?.Report(item.Label);
        // item.Id is the Balanced GUID that Scan put there.
        var r = _run.Run("powercfg.exe", "/setactive " + item.Id, null, cancel);
        bool ok = r.ExitCode == 0;
        return new RemedyRecord
        {
            RemedyId = Id,
            Success = ok,
            CanUndo = ok,
            UndoData = { ["scheme"] = previous.Guid },
            Changed = ok ? [Texts.L($"Power plan changed from {previous.Name} to Balanced")] : [],
            Failed = ok ? [] : [Texts.L($"{item.Label}: code {r.ExitCode}")],
            Result = ok ? Texts.L("The power plan is now Balanced.") : Texts.L("The power plan could not be changed."),
        };
    }

    public RemedyRecord Revert(RemedyRecord record)
    {
        var r = _run.Run("powercfg.exe", "/setactive " + record.UndoData["scheme"]);
        return r.ExitCode == 0
            ? record with { Undone = DateTime.Now, Result = Texts.L("The previous power plan is back.") }
            : record with { Failed = [Texts.L($"powercfg ended with code {r.ExitCode}")],
                Result = Texts.L("The previous power plan could not be put back.") };
    }

    /// <summary>The active scheme, from <c>powercfg /getactivescheme</c>: "GUID: &lt;guid&gt;  (&lt;name&gt;)".</summary>
    internal (string Guid, string Name) Active()
    {
        var r = _run.Run("powercfg.exe", "/getactivescheme");
        var m = Scheme().Match(r.Output);
        // For example, "Power Scheme GUID: 381b4222-f694-41f0-9685-ff5bb260df2e  (Balanced)" gives
        // that GUID and "Balanced". A non-zero exit, or no GUID in the output, throws with the
        // output appended.
        return r.ExitCode == 0 && m.Success
            ? (m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value)
            : throw new InvalidOperationException(Texts.L("The power plan could not be read. ") + r.Output.Trim());
    }

    /// <summary>
    /// The opening parenthesis is optional and the name stops at a closing parenthesis or line end,
    /// so a line with no name yields an empty name.
    /// </summary>
    [GeneratedRegex(@"([0-9a-fA-F]{8}-(?:[0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12})\s*\(?([^)\r\n]*)")]
    private static partial Regex Scheme();
}
