namespace Vitals.Core.Guardian;

using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;
using static Vitals.Core.Text.Texts;

/// <summary>
/// The quiet watchman between checkups. Each snapshot turns the last two
/// into plain-language alerts; a deadline-driven policy decides which to
/// raise. User-facing text is rendered in the requested language here and
/// stored on the alert.
/// A pure rule: data and time in, text and decisions out.
/// </summary>
public static class Guardian
{
    /// <summary>An alert is raised at most once within this span of days.</summary>
    public static readonly TimeSpan RepeatAfter = TimeSpan.FromDays(7);

    /// <summary>The shortest gap between two notifications.</summary>
    public static readonly TimeSpan MinGapBetweenNotifications = TimeSpan.FromHours(20);

    /// <summary>Only alerts at or above this level become notifications; the rest wait in the list.</summary>
    public const Severity NotifyFrom = Severity.Medium;

    /// <summary>
    /// May the tray be interrupted at all right now.
    /// </summary>
    public static bool CanNotify(GuardianState state, DateTime now)
        => state.LastNotification is not { } last || now - last >= MinGapBetweenNotifications;

    /// <summary>
    /// Reserves the notification slot for one pass and reports whether it was free.
    /// The stamp is taken before anything is shown, so a second caller finds the slot taken.
    /// </summary>
    public static bool TryReserveNotification(GuardianState state, DateTime now)
    {
        // The check and the stamp run without a lock. Two callers on different threads can both
        // pass.
        if (!CanNotify(state, now)) return false;

        state.LastNotification = now;
        return true;
    }

    /// <summary>
    /// The alerts found between the previous snapshot and the current one, most severe first.
    /// </summary>
    public static IReadOnlyList<GuardianAlert> Detect(
        CheckupData? previous, CheckupData current,
        CheckupData? monthAgo = null, System.Globalization.CultureInfo? culture = null)
    {
        // Without an earlier snapshot there is nothing to compare against, so no alert can be
        // raised.
        if (previous is null) return [];
        culture ??= Texts.Current;
        var alerts = new List<GuardianAlert>();
        var since = previous.CollectedAt;
        var now = current.CollectedAt;

        // Disk health: the drive itself reporting trouble, and new media errors on one.
        foreach (var disk in current.Disk.PhysicalDisks)
        {
            // Disks are matched on both DeviceId and FriendlyName. A disk that is new or has
            // changed either value is skipped.
            var before = previous.Disk.PhysicalDisks.FirstOrDefault(p => p.DeviceId == disk.DeviceId && p.FriendlyName == disk.FriendlyName);
            if (before is null) continue;

            // Only a change away from exactly "Healthy" alerts, so a disk that stays in Warning is
            // not reported again.
            if (before.Health == "Healthy" && disk.Health is "Warning" or "Unhealthy")
                alerts.Add(new GuardianAlert($"disk-health:{disk.FriendlyName}", Severity.Critical,
                    S("g.disk_health.title", disk.FriendlyName), S("g.disk_health.body", disk.FriendlyName), "details"));

            var errorsBefore = (before.Reliability?.ReadErrorsUncorrected ?? 0) + (before.Reliability?.WriteErrorsUncorrected ?? 0);
            var errorsNow = (disk.Reliability?.ReadErrorsUncorrected ?? 0) + (disk.Reliability?.WriteErrorsUncorrected ?? 0);
            // Both readings must be present. If a missing one were read as 0, a disk whose data
            // first appears would look like a jump. Example: before 2 read + 0 write, now 3 read +
            // 1 write, so the body reports 2 new errors.
            if (disk.Reliability is not null && before.Reliability is not null && errorsNow > errorsBefore)
                alerts.Add(new GuardianAlert($"disk-errors:{disk.FriendlyName}", Severity.Critical,
                    S("g.disk_health.title", disk.FriendlyName), S("g.disk_errors.body", disk.FriendlyName, errorsNow - errorsBefore),
                    "details"));

            // An SSD wearing out or running hot.
            if (disk.Reliability?.WearPercent is { } wear && before.Reliability?.WearPercent is { } wearBefore && wear - wearBefore >= 5)
                alerts.Add(new GuardianAlert($"disk-wear:{disk.FriendlyName}", Severity.High,
                    S("g.disk_wear.title", disk.FriendlyName, wear),
                    S("g.disk_wear.body", disk.FriendlyName, wearBefore, wear), "details"));
            // This fires only when the temperature crosses 70 °C upward. A disk that stays hot
            // raises nothing new.
            if (disk.Reliability?.TemperatureC is { } heat && heat >= 70 && before.Reliability?.TemperatureC is { } heatBefore && heatBefore < 70)
                alerts.Add(new GuardianAlert($"disk-hot:{disk.FriendlyName}", Severity.Medium,
                    S("g.disk_hot.title", disk.FriendlyName, heat), S("g.disk_hot.body", disk.FriendlyName, heat), "details"));
        }

        // Drivers changed in the past week: a display driver followed by repeated resets,
        // a blue screen after the change, or a device reporting a fault.
        foreach (var change in current.Drivers.Changes.Where(c => now - c.Time < TimeSpan.FromDays(7))
                                                      .GroupBy(c => c.DriverName)
                                                      .Select(g => g.OrderByDescending(c => c.Time).First()))
        {
            // A change whose device is no longer listed is skipped. InstanceId is compared
            // ignoring case.
            var device = current.Drivers.Devices.FirstOrDefault(d => d.InstanceId.Equals(change.InstanceId, StringComparison.OrdinalIgnoreCase));
            if (device is null) continue;

            // Resets count only for display devices. They count incidents whose first event falls
            // after both the change and the previous snapshot.
            var resets = device.Class.Equals("Display", StringComparison.OrdinalIgnoreCase)
                ? LiveKernelEventRule.Incidents(current.Stability.LiveKernelEvents).Count(i => i[0].Time > change.Time && i[0].Time > since)
                : 0;
            // Any blue screen after the change counts against it.
            var blames = current.Stability.BlueScreens.Count(b => b.Time > change.Time && b.Time > since);
            var blameDriver = blames > 0;
            var genuinelyFaulty = !DriverRule.NotAProblem.Contains(device.ErrorCode);
            // Any one condition is enough. Severity is High only when a blue screen followed the
            // change.
            if (resets >= 3 || blameDriver || genuinelyFaulty)
                alerts.Add(new GuardianAlert($"new-driver:{change.DriverName}", blames > 0 ? Severity.High : Severity.Medium,
                    S("g.new_driver.title", device.Name),
                    S("g.new_driver.body", device.Name, change.Version, change.Time.ToString("d MMM", culture)), "drivers"));
        }

        // Storage trouble since last time: new protection or I/O events.
        var ioEvents = current.Stability.StorageEvents.Count(e => e.Id is 7 or 51 or 55 && e.Time > since);
        // Only events newer than the previous snapshot count, so old ones are not reported again.
        if (ioEvents > 0)
            alerts.Add(new GuardianAlert("disk-events", Severity.High,
                S("g.disk_events.title"), S("g.disk_events.body", ioEvents), "explain"));

        // A system drive running low.
        foreach (var volume in current.Disk.Volumes.Where(v => v.IsSystem))
        {
            var before = previous.Disk.Volumes.FirstOrDefault(v => v.Name == volume.Name);
            // This alerts only when the volume crosses into Low, and a volume new since last time
            // is skipped.
            if (before is not null && Low(volume) && !Low(before))
                alerts.Add(new GuardianAlert($"disk-full:{volume.Name}",
                    volume.FreeBytes < 5L * 1024 * 1024 * 1024 ? Severity.High : Severity.Medium,
                    S("g.disk_full.title", volume.Name.TrimEnd('\\')),
                    S("g.disk_full.body", volume.Name.TrimEnd('\\'), Gb(volume.FreeBytes, culture)), "space"));
        }

        // A blue screen since last time is significant.
        var blueScreens = current.Stability.BlueScreens.Where(b => b.Time > since).ToList();
        // The key carries the latest crash time to the minute. Each new blue screen therefore gets
        // its own key and is not held back by RepeatAfter.
        if (blueScreens.Count > 0)
            alerts.Add(new GuardianAlert($"bsod:{blueScreens.Max(b => b.Time):yyyyMMddHHmm}",
                Severity.High, S("g.bsod.title"), S("g.bsod.body", blueScreens[0].BugCheckCode), "explain"));

        // Repeated unexpected restarts in the past day.
        var shutdowns = current.Stability.UnexpectedShutdowns
            .Where(s => s.Time > now.AddHours(-24) && !current.Stability.BlueScreens.Any(b => Math.Abs((b.Time - s.Time).TotalMinutes) < 30))
            .ToList();
        // Shutdowns within 30 minutes of a blue screen are left out. At least two are needed in
        // the past 24 h, and at least one must be new since the previous snapshot.
        if (shutdowns.Count >= 2 && shutdowns.Any(s => s.Time > since))
            alerts.Add(new GuardianAlert("shutdowns", Severity.Medium,
                S("g.shutdowns.title", shutdowns.Count), S("g.shutdowns.body", shutdowns.Count), "explain"));

        // An application crashing repeatedly.
        var recentCrashes = current.Stability.AppCrashes.Where(c => c.Time > now.AddHours(-24));
        // App names are grouped ignoring case, so differently cased reports of one program count
        // together.
        foreach (var group in recentCrashes.GroupBy(c => c.App.ToLowerInvariant()))
        {
            if (group.Count() >= 3 && group.Any(c => c.Time > since))
            {
                // The longest display name seen is shown.
                var name = group.Select(c => c.DisplayName).OrderByDescending(n => n.Length).First();
                alerts.Add(new GuardianAlert($"crash:{group.Key}", Severity.Medium,
                    S("g.crash.title", name, group.Count()), S("g.crash.body", name, group.Count()), "explain"));
            }
        }

        // A new enabled autostart entry that is not one of Windows' own. An entry counts as
        // known when its source and key or its source and name were already present.
        var known = previous.Boot.StartupItems.SelectMany(i => new[] { Identity(i), ByName(i) }).ToHashSet();
        // An entry that matches by either identity counts as known, so a renamed key or renamed
        // entry alone is not called new.
        var fresh = current.Boot.StartupItems.Where(i => i.Enabled && !known.Contains(Identity(i)) && !known.Contains(ByName(i)) && !StartupRule.IsWindowsEssential(i)).ToList();
        foreach (var item in fresh)
        {
            // With no match, DefaultIfEmpty yields null, which becomes 0, so Max does not throw on
            // an empty list.
            var slow = current.Boot.SlowStartupApps.Where(a => a.Time > since
                                                               && (a.FriendlyName.Contains(item.Name, StringComparison.OrdinalIgnoreCase)
                                                                   || item.Command.Contains(a.Name, StringComparison.OrdinalIgnoreCase)))
                                           .DefaultIfEmpty()
                                           .Max(a => a?.DegradationMs ?? 0);
            // Above 3000 ms the alert is Medium and the delay is shown in seconds, e.g. 4500 ms
            // gives 4.5.
            alerts.Add(slow > 3000
                ? new GuardianAlert($"startup:{Identity(item)}", Severity.Medium,
                    S("g.startup_slow.title", item.Name, slow / 1000.0), S("g.startup_slow.body", item.Name, slow / 1000.0), "checkup")
                : new GuardianAlert($"startup:{Identity(item)}", Severity.Low,
                    S("g.startup_new.title", item.Name), S("g.startup_new.body", item.Name), "checkup"));
        }

        // Battery wearing down against the snapshot of a month ago.
        if (current.Battery is { } batteryNow && monthAgo?.Battery is { } batteryThen && batteryThen.HealthPercent - batteryNow.HealthPercent >= 5)
            alerts.Add(new GuardianAlert("battery-wear", Severity.Medium,
                S("g.battery.title"), S("g.battery.body", Math.Round(batteryThen.HealthPercent).ToString("0", culture), Math.Round(batteryNow.HealthPercent).ToString("0", culture)),
                "details"));

        // The sort is stable, so alerts of equal severity keep their detection order.
        return alerts.OrderByDescending(a => a.Severity).ToList();

        // This captures culture after the default was applied above.
        string S(string key, params object[] args) => Texts.Get(key, culture, args);

        // Low means under 10 % free or under 10 GiB free.
        static bool Low(VolumeInfo x) => x.FreePercent < 10 || x.FreeBytes < 10L * 1024 * 1024 * 1024;
    }

    /// <summary>
    /// Decides what the tray may show: the neediest new alert, or the monthly report, or
    /// quiet. <paramref name="reportDue"/> comes from <see cref="ReportDue"/>; the report
    /// is booked here when it goes out.
    /// </summary>
    public static GuardianDecision Decide(IReadOnlyList<GuardianAlert> alerts, GuardianState state, DateTime now, bool reportDue = false)
    {
        // Alerts already raised within RepeatAfter are left out; the new ones are recorded.
        var fresh = alerts.Where(a => !state.Raised.TryGetValue(a.Key, out var then) || now - then >= RepeatAfter).ToList();
        foreach (var alert in fresh)
        {
            // Stamps are recorded even when the quiet gap stops the notification. A suppressed
            // alert stays in Pending but will not notify again until RepeatAfter passes.
            state.Raised[alert.Key] = now;
            state.Pending.Add(new PendingAlert(now, alert));
        }
        // Only the 20 most recent pending alerts are kept, newest first.
        state.Pending = state.Pending.OrderByDescending(p => p.Time).Take(20).ToList();
        // Forget keys raised more than 60 days ago.
        foreach (var key in state.Raised.Where(kv => now - kv.Value > TimeSpan.FromDays(60)).Select(kv => kv.Key).ToList())
            state.Raised.Remove(key);

        // Within the quiet gap nothing is shown; the alerts still wait in the list.
        var quiet = !CanNotify(state, now);
        // Medium matches NotifyFrom, and only alerts new in this pass can notify.
        var worst = fresh.Where(a => a.Severity >= Severity.Medium).OrderByDescending(a => a.Severity).FirstOrDefault();
        if (worst is not null && !quiet)
        {
            state.LastNotification = now;
            return new GuardianDecision(worst, false, fresh, $"notify {worst.Key}");
        }
        // An alert takes precedence over the report. A due report waits for a pass with no
        // notifiable alert.
        if (reportDue && !quiet)
        {
            state.LastNotification = now;
            // The report is booked only when it is actually shown.
            state.LastReportNotice = now;
            return new GuardianDecision(null, true, fresh, "notify monthly report");
        }
        var why = fresh.Count == 0 ? "nothing new"
            : worst is null ? $"{fresh.Count} minor change(s) listed, below notification level"
            : $"{fresh.Count} listed; already notified in the last 20 h";
        return new GuardianDecision(null, false, fresh, why);
    }

    /// <summary>
    /// Whether the once-a-month report is due to go out.
    /// </summary>
    public static bool ReportDue(GuardianState state, DateTime firstSnapshot, DateTime now)
    {
        // No report goes out in the first 25 days after the first snapshot. After that, one goes
        // out every 30 days.
        if (now - firstSnapshot < TimeSpan.FromDays(25)) return false;
        return state.LastReportNotice is not { } monthly || now - monthly >= TimeSpan.FromDays(30);
    }

    // An autostart entry known by where it lives, or by its source and displayed name.
    private static string Identity(StartupItem i) => $"{i.Source}|{i.Key}";
    private static string ByName(StartupItem i) => $"{i.Source}|name:{i.Name}";

    /// <summary>
    /// The base is 1024 with one decimal, e.g. 5368709120 bytes gives 5.0.
    /// </summary>
    private static string Gb(long bytes, System.Globalization.CultureInfo c) => (bytes / 1024.0 / 1024 / 1024).ToString("0.0", c).WithUnit("GB");
}
