using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// Windows Update's installs and failed installs from the System log (WindowsUpdateClient 19 and 20).
/// </summary>
public sealed class UpdateCollector : ICollector
{
    public string Name => "Updates";
    public Area Area => Area.Updates;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        UpdateData u = data.Updates;
        u.Days = ctx.Options.UpdateDays;

        ctx.Try(Name, "Windows Update history", () =>
        {
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(
                         TimeSpan.FromDays(u.Days), "Microsoft-Windows-WindowsUpdateClient", [19, 20])))
                Add(u, e);
            u.Available = true;
        });
    }

    /// <summary>19 is an installed update, 20 a failed one with its error code as written (0x80073d02).</summary>
    internal static void Add(UpdateData u, LogEvent e)
    {
        if (e.Id == 19) u.Installed.Add(new UpdateInstall(e.Time, e.Get("updateTitle")));
        else if (e.Id == 20) u.Failures.Add(new UpdateFailure(e.Time, e.Get("updateTitle"), e.Get("errorCode")));
    }
}
