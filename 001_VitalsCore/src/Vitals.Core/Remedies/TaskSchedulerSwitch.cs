using System.Xml.Linq;

namespace Vitals.Core.Remedies;

/// <summary>Scheduled tasks switched on and off through schtasks.exe.</summary>
public sealed class TaskSchedulerSwitch(ICommandRunner? runner = null) : ITaskSwitch
{
    private readonly ICommandRunner _run = runner ?? new ProcessRunner();

    public bool IsEnabled(string path) =>
        Enabled(XDocument.Parse(Schtasks(_run, $"/Query /TN \"{path}\" /XML")).Root!);

    public void SetEnabled(string path, bool enabled) =>
        Schtasks(_run, $"/Change /TN \"{path}\" /{(enabled ? "ENABLE" : "DISABLE")}");

    /// <summary>A task's Settings/Enabled; a task that doesn't say is enabled.</summary>
    internal static bool Enabled(XElement task) =>
        !string.Equals(task.Elements().FirstOrDefault(e => e.Name.LocalName == "Settings")?
            .Elements().FirstOrDefault(e => e.Name.LocalName == "Enabled")?.Value.Trim(),
            "false", StringComparison.OrdinalIgnoreCase);

    /// <summary>What schtasks.exe printed; a failing call throws with its output.</summary>
    internal static string Schtasks(ICommandRunner run, string arguments)
    {
        var r = run.Run("schtasks.exe", arguments);
        return r.ExitCode == 0 ? r.Output : throw new IOException(r.Output.Trim());
    }
}
