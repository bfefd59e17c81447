/*
 * Checks the guardian that compares checkups and decides what to tell the user. Detect turns
 * differences between a previous and a current CheckupData, plus an older one for battery wear,
 * into keyed alerts. Decide picks which alert to notify from a GuardianState it updates, keeping a
 * quiet gap and holding repeats; ReportDue and TryReserveNotification read the same state.
 */
using Vitals.Core.Guardian;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Tests;

public class GuardianTests
{
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    private static PhysicalDiskInfo Disk(string health, int wear, int temp, long readErrors) => new()
    {
        DeviceId = "1", FriendlyName = "SSD", MediaType = "SSD", Health = health,
        Reliability = new ReliabilityCounters(wear, temp, null, 100, readErrors, 0, null),
    };

    /// <summary>
    /// Two matching snapshots a day apart, each with the same SSD, a 256 GiB C: volume with 50 GiB
    /// free and one startup item, so Detect finds nothing until the test changes current.
    /// </summary>
    private static (CheckupData Previous, CheckupData Current) Snapshots()
    {
        var previous = new CheckupData { CollectedAt = Now.AddDays(-1) };
        previous.Disk.PhysicalDisks.Add(Disk("Healthy", 10, 50, 0));
        previous.Disk.Volumes.Add(new VolumeInfo(@"C:\", "", 256L << 30, 50L << 30, true));
        previous.Boot.StartupItems.Add(new StartupItem("Known", "known.exe", StartupSource.RunKeyUser, true, "Known"));
        var current = new CheckupData { CollectedAt = Now, Battery = new BatteryData("B", 100, 80, null, "WMI") };
        current.Disk.PhysicalDisks.Add(Disk("Healthy", 10, 50, 0));
        current.Disk.Volumes.Add(new VolumeInfo(@"C:\", "", 256L << 30, 50L << 30, true));
        current.Boot.StartupItems.Add(new StartupItem("Known", "known.exe", StartupSource.RunKeyUser, true, "Known"));
        return (previous, current);
    }

    [Fact]
    public void Detect_raises_an_alert_for_each_change_since_the_previous_checkup()
    {
        var (previous, current) = Snapshots();
        var monthAgo = new CheckupData { Battery = new BatteryData("B", 100, 90, null, "WMI") };
        Assert.Empty(Guardian.Detect(null, current));
        // Current battery reads 80: from 90 a month ago the drop raises battery-wear, from 84 it
        // does not.
        Assert.Empty(Guardian.Detect(previous, current, monthAgo with { Battery = new BatteryData("B", 100, 84, null, "WMI") }));

        // Against the previous day, health turns Warning, read errors go from 0 to 2, wear from 10
        // to 15, temperature to 72, and C: falls to 3 GiB free.
        current.Disk.PhysicalDisks[0] = Disk("Warning", 15, 72, 2);
        current.Disk.Volumes[0] = new VolumeInfo(@"C:\", "", 256L << 30, 3L << 30, true);
        current.Stability.BlueScreens.Add(new BlueScreen(Now.AddHours(-2), "0x116"));
        // Two shutdowns fall in the last day and one 30 hours back; together they give one
        // shutdowns alert.
        current.Stability.UnexpectedShutdowns.AddRange([new DatedEvent(Now.AddHours(-5), ""), new DatedEvent(Now.AddHours(-30), ""),
            new DatedEvent(Now.AddHours(-6), "")]);
        current.Stability.AppCrashes.AddRange(Enumerable.Range(1, 3).Select(i => new AppCrash(Now.AddHours(-i), "App.exe", "", "", false)));
        current.Stability.StorageEvents.Add(new SystemEvent(Now.AddHours(-1), "disk", 7, ""));
        current.Boot.StartupItems.Add(new StartupItem("Slowpoke", "slowpoke.exe", StartupSource.RunKeyUser, true, "Slowpoke"));
        current.Boot.StartupItems.Add(new StartupItem("Quiet", "quiet.exe", StartupSource.RunKeyUser, true, "Quiet"));
        // SecurityHealth is new as well but raises no alert; Slowpoke is Medium because it also
        // appears among slow startup apps, Quiet only Low.
        current.Boot.StartupItems.Add(new StartupItem("SecurityHealth", "s.exe", StartupSource.RunKeyMachine, true, "SecurityHealth"));
        current.Boot.SlowStartupApps.Add(new StartupDelay("slowpoke.exe", "Slowpoke", 6000, 5000, Now.AddHours(-3)));
        current.Drivers.Devices.Add(new DeviceInfo { Name = "GPU", Class = "Display", InstanceId = "PCI\\GPU" });
        current.Drivers.Changes.Add(new DriverChange(Now.AddDays(-3), "PCI\\GPU", "nv.inf", "NVIDIA", "32.0"));

        // Keys carry the subject: the bsod key holds the screen's time, 10:00 that day, as
        // yyyyMMddHHmm, and the crash key the app name in lower case.
        var alerts = Guardian.Detect(previous, current, monthAgo);
        var keys = alerts.ToDictionary(a => a.Key, a => a.Severity);

        Assert.Equal(new Dictionary<string, Severity>
        {
            ["disk-health:SSD"] = Severity.Critical, ["disk-errors:SSD"] = Severity.Critical,
            ["disk-wear:SSD"] = Severity.High, ["disk-hot:SSD"] = Severity.Medium,
            ["new-driver:nv.inf"] = Severity.High, ["disk-events"] = Severity.High,
            [@"disk-full:C:\"] = Severity.High, ["bsod:202612011000"] = Severity.High,
            ["shutdowns"] = Severity.Medium, ["crash:app.exe"] = Severity.Medium,
            ["startup:RunKeyUser|Slowpoke"] = Severity.Medium, ["startup:RunKeyUser|Quiet"] = Severity.Low,
            ["battery-wear"] = Severity.Medium,
        }, keys);
        // Alerts come sorted from most to least severe.
        Assert.Equal(alerts.Select(a => a.Severity).OrderDescending(), alerts.Select(a => a.Severity));
        Assert.All(alerts, a => Assert.DoesNotContain("[", a.Title + a.Body));
    }

    private static GuardianAlert Alert(string key, Severity severity) => new(key, severity, key, key, "details");

    [Fact]
    public void Decide_holds_repeats_keeps_the_quiet_gap_and_lists_minor_alerts()
    {
        // One state object carries across every Decide call here, so each result depends on the
        // earlier ones.
        var state = new GuardianState();

        var first = Guardian.Decide([Alert("a", Severity.Medium), Alert("b", Severity.Low)], state, Now);
        Assert.Equal("a", first.Notify!.Key);
        Assert.Equal(2, first.Listed.Count);

        var repeat = Guardian.Decide([Alert("a", Severity.Medium)], state, Now.AddHours(1));
        Assert.Equal((null, "nothing new"), (repeat.Notify, repeat.Reason));

        // A new High alert two hours after the first notice is only listed, since the quiet gap
        // has not passed.
        var gap = Guardian.Decide([Alert("c", Severity.High)], state, Now.AddHours(2));
        Assert.Null(gap.Notify);
        Assert.Equal("c", Assert.Single(gap.Listed).Key);
        Assert.Contains("already notified", gap.Reason);

        // At 21 hours the gap is over, but a Low alert is still not notified.
        var minor = Guardian.Decide([Alert("d", Severity.Low)], state, Now.AddHours(21));
        Assert.Null(minor.Notify);
        Assert.Contains("below notification level", minor.Reason);

        // Eight days on, alert a is notified again; Pending then holds a, b, c and the second a.
        Assert.Equal("a", Guardian.Decide([Alert("a", Severity.Medium)], state, Now.AddDays(8)).Notify!.Key);
        Assert.Equal(4, state.Pending.Count(p => p.Alert.Key is "a" or "b" or "c"));
    }

    [Fact]
    public void The_monthly_report_goes_out_when_due_and_the_slot_is_free()
    {
        var state = new GuardianState();
        Assert.False(Guardian.ReportDue(state, Now.AddDays(-10), Now));
        Assert.True(Guardian.ReportDue(state, Now.AddDays(-26), Now));

        var report = Guardian.Decide([], state, Now, reportDue: true);
        Assert.True(report.NotifyReport);
        Assert.Equal(Now, state.LastReportNotice);
        // After the report notice at Now, the next is due 30 days on, not at 29.
        Assert.False(Guardian.ReportDue(state, Now.AddDays(-26), Now.AddDays(29)));
        Assert.True(Guardian.ReportDue(state, Now.AddDays(-26), Now.AddDays(30)));
        // A notification an hour earlier holds the slot, so a due report is not notified.
        Assert.False(Guardian.Decide([], new GuardianState { LastNotification = Now }, Now.AddHours(1), reportDue: true).NotifyReport);
    }

    [Fact]
    public void Notification_slot_is_reserved_once_per_gap()
    {
        var state = new GuardianState();
        // A reservation 19 hours later is refused, one at 20 hours is granted.
        Assert.True(Guardian.TryReserveNotification(state, Now));
        Assert.False(Guardian.TryReserveNotification(state, Now.AddHours(19)));
        Assert.True(Guardian.TryReserveNotification(state, Now.AddHours(20)));
    }
}
