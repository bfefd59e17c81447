using System.Text.RegularExpressions;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>
/// A remedy that changes Windows through its own commands and is undone through the restore
/// point <see cref="RemedyEngine.Apply"/> makes before it runs.
/// </summary>
public abstract class RestorePointRemedy : IRemedy
{
    protected RestorePointRemedy(ICommandRunner? runner = null) => Runner = runner ?? new ProcessRunner();

    protected ICommandRunner Runner { get; }

    public abstract string Id { get; }
    public UndoKind Undo => UndoKind.RestorePoint;

    public bool NeedsAdmin(RemedyPlan plan) => plan.ToApply.Any(i => i.NeedsAdmin);

    public abstract RemedyPlan Scan();

    public abstract RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null,
        CancellationToken cancel = default);

    public RemedyRecord Revert(RemedyRecord record) =>
        throw new NotSupportedException(Texts.L("To undo this, use the restore point made before it (Control Panel > Recovery > Open System Restore)."));
}

/// <summary>Whether a restore point was made: its description, or why not.</summary>
public sealed record RestorePointResult(bool Created, string Message);

/// <summary>System restore points through PowerShell's Checkpoint-Computer.</summary>
public sealed class SystemRestore(ICommandRunner? runner = null) : IRestorePoints
{
    private readonly ICommandRunner _run = runner ?? new ProcessRunner();

    public RestorePointResult Create(string description)
    {
        var r = _run.Run("powershell.exe",
            $"-NoProfile -NonInteractive -Command \"Checkpoint-Computer -Description '{Quoted(description)}' -RestorePointType MODIFY_SETTINGS\"");
        return r.ExitCode == 0 ? new(true, description) : new(false, r.Output.Trim());
    }

    /// <summary>The text inside a PowerShell single-quoted string: each single quote (' ‘ ’ ‚ ‛) doubled.</summary>
    private static string Quoted(string text) => Regex.Replace(text, "['\u2018-\u201B]", "$0$0");
}
