using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// How the machine starts up: how long boot takes, which applications slow it down,
/// and what is set to run at startup.
/// </summary>
public sealed class BootCollector : ICollector
{
    private const string PerfLog = "Microsoft-Windows-Diagnostics-Performance/Operational";

    public string Name => "Boot";
    public Area Area => Area.Boot;
    public bool PrefersAdmin => true;   // boot timings live in a log regular users can't read

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        var boot = data.Boot;

        // ---- How long the last boots took, and what held them up.

        try
        {
            var events = EventLogs.Read(PerfLog,
                EventLogs.Filter(TimeSpan.FromDays(90), eventIds: [100, 101]), maxEvents: 400);
            // Set only after the read returns, so a failed read leaves the flag as it was.
            boot.BootEventsAvailable = true;

            foreach (var e in events)
            {
                // The filter asks only for IDs 100 and 101, so anything else here is a 101
                // startup-app delay.
                if (e.Id == 100)
                {
                    boot.Boots.Add(new BootRecord(e.Time,
                        e.GetInt("BootTime"), e.GetInt("MainPathBootTime"), e.GetInt("BootPostBootTime")));
                }
                else
                {
                    boot.SlowStartupApps.Add(new StartupDelay(
                        e.Get("Name"), e.Get("FriendlyName"),
                        e.GetInt("TotalTime"), e.GetInt("DegradationTime"), e.Time));
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Caught ahead of the general handler so missing rights are reported as needing admin,
            // not as unreadable.
            ctx.Note(Name, "Boot timings need admin; listing startup apps instead.", needsAdmin: true);
        }
        catch (Exception ex)
        {
            ctx.Note(Name, "Boot events unreadable: " + ex.Message);
        }

        // ---- What runs at startup.

        try { boot.StartupItems = StartupItems.Read(ctx, Name); }
        catch (Exception ex) { ctx.Note(Name, "Startup items unreadable: " + ex.Message); }
    }
}
