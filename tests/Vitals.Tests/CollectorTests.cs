/*
 * Checks how the collectors turn raw Windows values into model records: the security product state
 * number, update events 19 and 20, and the sleep collector's standby and wake events. Each test
 * compares whole records, so any field a collector fills differently fails it.
 */
using Vitals.Core.Collectors;
using Vitals.Core.Model;

namespace Vitals.Tests;

/// <summary>The performance, security, update, sleep and network collectors' own reading of what Windows hands them.</summary>
public class CollectorTests
{
    /// <summary>
    /// Builds a LogEvent whose values appear both as an ordered list and keyed by name, so a
    /// collector reading either form sees the same data; a repeated name would make ToDictionary
    /// throw.
    /// </summary>
    private static LogEvent Event(int id, DateTime time, params (string Name, string Value)[] data) =>
        new(time, "test", id, 4, data.Select(d => d.Value).ToList(), data.ToDictionary(d => d.Name, d => d.Value));

    [Fact]
    public void Product_state_says_whether_the_antivirus_is_on_and_up_to_date()
    {
        Assert.Equal(new AntivirusProduct("Defender", true, true), SecurityCollector.Product("Defender", 0x61100));
        Assert.False(SecurityCollector.Product("Other", 0x60100).Enabled);
        Assert.False(SecurityCollector.Product("Other", 0x61110).UpToDate);
    }

    [Fact]
    public void Update_events_become_installs_and_failures_with_their_code()
    {
        var u = new UpdateData();
        var day = new DateTime(2026, 12, 1);
        UpdateCollector.Add(u, Event(19, day, ("updateTitle", "KB5063877")));
        UpdateCollector.Add(u, Event(20, day.AddHours(1), ("errorCode", "0x80073d02"), ("updateTitle", "Store app")));

        Assert.Equal([new UpdateInstall(day, "KB5063877")], u.Installed);
        Assert.Equal([new UpdateFailure(day.AddHours(1), "Store app", "0x80073d02")], u.Failures);
    }

    [Fact]
    public void Standby_on_battery_gives_hours_drain_and_deep_sleep_and_a_wake_its_source()
    {
        var end = new DateTime(2026, 12, 2, 7, 0, 0);
        var e = Event(507, end, ("DurationInUs", "7200000000"), ("EnergyDrain", "1500"),
            ("DripsResidencyInUs", "5400000000"), ("PowerStateAc", "false"));

        // Expected values: 7200000000 µs is 2 hours, 1500 against the battery's 50000 is 3
        // percent, 5400000000 of 7200000000 µs is 75 percent deep sleep, and PowerStateAc false
        // sets the on-battery flag.
        Assert.Equal(new StandbySession(end, 2, true, 3, 75),
            SleepCollector.Session(e, new BatteryData("Battery", 60000, 50000, 100, "wmi")));
        Assert.Equal(0, SleepCollector.Session(e, null).DrainPercent);

        var wake = SleepCollector.Wake(Event(1, end, ("WakeTime", "2026-12-02T03:15:00.0000000Z"),
            ("WakeSourceText", " Timer - Windows Update ")));
        // The source text is trimmed, and the Z suffix keeps the wake time in UTC, which the Kind
        // check confirms.
        Assert.Equal(new WakeEvent(new DateTime(2026, 12, 2, 3, 15, 0, DateTimeKind.Utc), "Timer - Windows Update"), wake);
        Assert.Equal(DateTimeKind.Utc, wake.Time.Kind);
    }
}
