using System.Globalization;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// Modern Standby sessions (Kernel-Power 507, written on the way out of standby) with the battery
/// they used, and what woke the machine (Power-Troubleshooter 1). Runs after the battery is read.
/// </summary>
public sealed class SleepCollector : ICollector
{
    public string Name => "Sleep";
    public Area Area => Area.Boot;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        SleepData s = data.Sleep;
        s.Days = ctx.Options.StabilityDays;
        TimeSpan since = TimeSpan.FromDays(s.Days);

        ctx.Try(Name, "Standby sessions", () =>
        {
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, "Microsoft-Windows-Kernel-Power", [507])))
                s.Sessions.Add(Session(e, data.Battery));
        });

        ctx.Try(Name, "Wake sources", () =>
        {
            foreach (LogEvent e in EventLogs.Read("System", EventLogs.Filter(since, "Microsoft-Windows-Power-Troubleshooter", [1])))
                s.Wakes.Add(Wake(e));
        });
    }

    /// <summary>
    /// A 507: how long the machine slept, whether on battery, the energy it used against the
    /// battery's full charge, and the share of the time in deep sleep (DRIPS).
    /// </summary>
    internal static StandbySession Session(LogEvent e, BatteryData? battery)
    {
        double duration = Number(e.Get("DurationInUs"));
        double full = battery?.FullChargeCapacityMWh ?? 0;
        return new StandbySession(
            e.Time,
            duration / 3.6e9,
            e.Get("PowerStateAc").Equals("false", StringComparison.OrdinalIgnoreCase),
            full > 0 ? Number(e.Get("EnergyDrain")) * 100 / full : 0,
            duration > 0 ? Number(e.Get("DripsResidencyInUs")) * 100 / duration : 0);
    }

    /// <summary>A wake at its WakeTime (UTC in the event), with the source Windows names.</summary>
    internal static WakeEvent Wake(LogEvent e) => new(
        DateTime.TryParse(e.Get("WakeTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var t) ? t : e.Time,
        e.Get("WakeSourceText").Trim());

    private static double Number(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
}
