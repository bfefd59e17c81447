using Vitals.Core;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Tests;

public class CheckupTests
{
    /// <summary>
    /// A fixed clock makes the day offsets of the events below deterministic.
    /// </summary>
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    [Fact]
    public void Checkup_puts_the_findings_in_the_report_by_severity()
    {
        var data = new CheckupData { CollectedAt = Now, MachineName = "PC-1" };
        // 2 GiB free of 256 GiB is under 1% free on the system drive.
        data.Disk.Volumes.Add(new VolumeInfo(@"C:\", "", 256L << 30, 2L << 30, true));
        data.Stability.BlueScreens.Add(new BlueScreen(Now.AddDays(-2), "0x116"));
        data.Stability.BlueScreens.Add(new BlueScreen(Now.AddDays(-1), "0x116"));
        // 22,500 of a 50,000 mWh design is 45% of design, at 400 cycles.
        data.Battery = new BatteryData("Pack", 50_000, 22_500, 400, "WMI");

        var result = Checkup.Evaluate(data);
        var report = TextReport.Render(result, verbose: true);

        // All three findings land in the headline, in this order, and none in details.
        Assert.Equal(["battery.worn", "disk.space.system", "stability.bsod"], result.Headline.Select(f => f.Id));
        Assert.Empty(result.Details);
        Assert.InRange(result.HealthScore, 0, 99);
        Assert.Contains($"Health score: {result.HealthScore}/100", report);
        Assert.Contains("3 THING(S) WORTH YOUR ATTENTION", report);
        foreach (var f in result.Findings) Assert.Contains(f.Title, report);
        // Code 0x116 is named through the error catalog in the explanation.
        Assert.Contains("0x116 VIDEO_TDR_FAILURE", result.Headline[2].Explanation);
    }

    [Fact]
    public void Empty_data_is_a_healthy_pc()
    {
        // No data at all means no findings and no notes, so the score is 100 and the NOT MEASURED
        // section is absent.
        var result = Checkup.Evaluate(new CheckupData { CollectedAt = Now });
        var report = TextReport.Render(result);

        Assert.Equal(100, result.HealthScore);
        Assert.Contains("Your PC looks healthy", report);
        Assert.DoesNotContain("NOT MEASURED", report);
    }

    [Fact]
    public void Collect_notes_what_this_machine_cannot_read_and_still_lists_the_drives()
    {
        // This reads the real machine. Off Windows, each listed collector must leave a note
        // instead of failing.
        var data = Checkup.Collect(new CheckupOptions());
        var report = TextReport.Render(Checkup.Evaluate(data));

        Assert.Equal(Environment.MachineName, data.MachineName);
        Assert.NotEmpty(data.Disk.Volumes);
        if (!OperatingSystem.IsWindows())
        {
            foreach (var name in new[] { "Stability", "Performance", "Security", "Updates", "Sleep", "Network" })
                Assert.Contains(data.Notes, n => n.Collector == name);
            Assert.Contains("NOT MEASURED", report);
        }
    }

    [Fact]
    public void Score_headline_and_details_follow_severity_and_score()
    {
        Finding F(string id, Severity s) => new RuleContext(Vitals.Core.Text.Texts.Current)
            .Make(id, Area.Disk, s, Confidence.High, Impact.Large, []);
        // One Critical plus four High fill the five headline slots, and Medium then Low go to
        // details. Seven findings drive the score to 0, while a single Low costs 5 points.
        var findings = new[] { F("a", Severity.Low), F("b", Severity.Critical), F("c", Severity.Medium),
            F("d", Severity.High), F("e", Severity.High), F("f", Severity.High), F("g", Severity.High) };

        var result = new CheckupResult(new CheckupData(), findings);

        Assert.Equal(["b", "d", "e", "f", "g"], result.Headline.Select(f => f.Id));
        Assert.Equal(["c", "a"], result.Details.Select(f => f.Id));
        Assert.Equal(0, result.HealthScore);
        Assert.Equal(95, new CheckupResult(new CheckupData(), [F("a", Severity.Low)]).HealthScore);
    }
}
