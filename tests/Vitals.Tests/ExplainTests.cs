/*
 * Checks the explanation layer: Timeline.Build folds stop codes, shutdowns, update failures and
 * app crashes into incidents, Insights.For adds a trend, per-day counts and facts to one incident,
 * and ErrorCatalog and BugChecks normalize and look up codes. Most assertions compare tuples of
 * fields, pinning severity, counts and wording together.
 */
using Vitals.Core.Explain;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Tests;

public class ExplainTests
{
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    private static CheckupData Data() => new() { CollectedAt = Now };

    [Fact]
    public void Timeline_clusters_codes_pairs_shutdowns_and_clears_updates_that_later_installed()
    {
        var d = Data();
        // The two 0x116 screens merge into one incident counted twice and first seen three days
        // ago; its Technical line uses the parameters of the screen that has them.
        d.Stability.BlueScreens.AddRange([new BlueScreen(Now.AddDays(-3), "0x116", null, ["0x1", "0x0"]),
            new BlueScreen(Now.AddDays(-1), "0x116"), new BlueScreen(Now.AddDays(-2), "0x1A")]);
        // The shutdown five minutes after the 0x116 screen is paired with it and not listed, so
        // only the one five days ago becomes a Kernel-Power 41 incident.
        d.Stability.UnexpectedShutdowns.AddRange([new DatedEvent(Now.AddDays(-1).AddMinutes(5), "0x116"),
            new DatedEvent(Now.AddDays(-5), "")]);
        // The cumulative update failure is marked harmless because the same title installed two
        // days later. The Defender code arrives as a signed decimal, and -2147023293 read as a
        // 32-bit value is 0x80070643.
        d.Updates.Failures.AddRange([new UpdateFailure(Now.AddDays(-4), "2026-11 Cumulative Update (KB5063877)", "0x800F0922"),
            new UpdateFailure(Now.AddDays(-4), "Defender update", "-2147023293")]);
        d.Updates.Installed.Add(new UpdateInstall(Now.AddDays(-2), "2026-11 Cumulative Update (KB5063877)"));

        var incidents = Timeline.Build(d);

        var tdr = incidents.Single(i => i.Code == "0x116");
        Assert.Equal((ErrorKind.StopCode, 2, Now.AddDays(-3), Severity.High), (tdr.Kind, tdr.Count, tdr.First, tdr.Severity));
        Assert.Equal("0x116 · VIDEO_TDR_FAILURE · parameters 0x1, 0x0", tdr.Technical);
        // No square bracket may remain in user-facing text, which shows every placeholder was
        // filled.
        Assert.DoesNotContain("[", tdr.Meaning + tdr.What + string.Join("", tdr.Fix));
        var shutdown = incidents.Single(i => i.Code == "Kernel-Power 41");
        Assert.Equal([Now.AddDays(-5)], shutdown.Times);
        var cumulative = incidents.Single(i => i.Code == "0x800F0922");
        Assert.Equal((true, Severity.Info), (cumulative.Harmless, cumulative.Severity));
        var defender = incidents.Single(i => i.Kind == ErrorKind.Update && !i.Harmless);
        Assert.Equal(("0x80070643", Severity.Medium), (defender.Code, defender.Severity));
        // Incidents come newest first, led by the 0x116 screen a day ago; the five are 0x116,
        // 0x1A, Kernel-Power 41 and the two update failures.
        Assert.Equal(Now.AddDays(-1), incidents[0].Last);
        Assert.Equal(5, incidents.Count);
    }

    [Fact]
    public void Timeline_groups_app_crashes_by_app_and_code()
    {
        var d = Data();
        // The five Game.exe crashes group under c0000005; the game.exe crash with another code and
        // the hang flagged true each form their own incident.
        d.Stability.AppCrashes.AddRange(Enumerable.Range(1, 5).Select(i => new AppCrash(Now.AddHours(-i), "Game.exe", "nvwgf2umx.dll", "0xc0000005", false)));
        d.Stability.AppCrashes.Add(new AppCrash(Now, "game.exe", "x.dll", "e0434352", false));
        d.Stability.AppCrashes.Add(new AppCrash(Now, "game.exe", "", "", true));

        var incidents = Timeline.Build(d);

        var access = incidents.Single(i => i.Code == "c0000005");
        Assert.Equal((5, Severity.Medium, "Game.exe"), (access.Count, access.Severity, access.Subject));
        Assert.EndsWith("in nvwgf2umx.dll", access.Technical);
        Assert.Contains(incidents, i => i.Code == "e0434352" && i.Severity == Severity.Low);
        Assert.Contains(incidents, i => i.Code == "Application Hang 1002" && i.Headline == "game.exe stopped responding");
    }

    private static Insight InsightFor(CheckupData d, params int[] daysAgo)
    {
        // Adds one 0x1A screen at 9:00 on each given day back from today, so Timeline.Build yields
        // a single incident.
        d.Stability.BlueScreens.AddRange(daysAgo.Select(n => new BlueScreen(Now.Date.AddDays(-n).AddHours(9), "0x1A")));
        return Insights.For(Timeline.Build(d).Single(), d);
    }

    [Fact]
    public void Insight_trends()
    {
        var once = InsightFor(Data(), 3);
        Assert.Equal(TrendKind.Once, once.Trend);
        Assert.StartsWith("Happened once", once.Facts[0]);
        Assert.Equal(14, once.PerDay.Count);
        // PerDay covers 14 days ending today, so index 10 is three days ago.
        Assert.Equal(1, once.PerDay[10]);
        Assert.Equal("system-repair", once.RemedyId);

        Assert.Equal(TrendKind.New, InsightFor(Data(), 3, 2, 1).Trend);
        // Split between the older and newer seven days, the sets are 0/3 for New, 1/5 for Worse,
        // 5/1 for Better and 2/2 for Steady.
        Assert.Equal(TrendKind.Worse, InsightFor(Data(), 12, 5, 4, 3, 2, 1).Trend);
        Assert.Equal(TrendKind.Better, InsightFor(Data(), 13, 12, 11, 10, 9, 1).Trend);
        var steady = InsightFor(Data(), 13, 10, 4, 1);
        Assert.Equal(TrendKind.Steady, steady.Trend);
        Assert.Contains("4 times, on 4 of the last 14 days.", steady.Facts);
    }

    [Fact]
    public void Insight_names_an_update_just_before_and_a_driver_module()
    {
        var d = Data();
        d.Updates.Installed.Add(new UpdateInstall(Now.Date.AddDays(-4), "2026-11 Cumulative Update for Windows 11 Version 24H2 for x64-based Systems (KB5063877)"));
        // The update installs four days ago and the screens start three days ago, so a fact names
        // the update with its KB number.
        var afterUpdate = InsightFor(d, 3, 2, 1);
        Assert.Contains(afterUpdate.Facts, f => f.StartsWith("It started right after Windows installed") && f.Contains("(KB5063877)"));

        var crashes = Data();
        crashes.Stability.AppCrashes.AddRange(Enumerable.Range(1, 3).Select(i => new AppCrash(Now.AddHours(-i), $"app{i}.exe", "nvwgf2umx.dll", "c0000005", false)));
        // The three crashes are in different apps and form separate incidents, yet a fact counts
        // them together by module.
        var facts = Timeline.Build(crashes).SelectMany(i => Insights.For(i, crashes).Facts).ToList();
        Assert.Contains(facts, f => f.Contains("inside nvwgf2umx.dll") && f.Contains("NVIDIA graphics"));
        Assert.Contains(facts, f => f.StartsWith("3 different apps crashed in nvwgf2umx.dll"));
    }

    /// <summary>
    /// Each row gives a kind, a raw code and its normal form: stop codes lose leading zeros, live
    /// kernel codes lose 0x, exception codes become upper-case bare hex, update codes become 0x hex
    /// from signed decimal or bare hex, and events become Source/Id.
    /// </summary>
    [Theory]
    [InlineData(ErrorKind.StopCode, "0x0000000A", "0xA")]
    [InlineData(ErrorKind.LiveKernel, "0x00000141", "141")]
    [InlineData(ErrorKind.AppException, "0xc0000005", "C0000005")]
    [InlineData(ErrorKind.Update, "-2147009278", "0x80073D02")]
    [InlineData(ErrorKind.Update, "80073d02", "0x80073D02")]
    [InlineData(ErrorKind.Event, "Ntfs 98", "Ntfs/98")]
    [InlineData(ErrorKind.Event, "disk/7", "disk/7")]
    public void Catalog_normalizes_each_code_shape(ErrorKind kind, string raw, string normal) =>
        Assert.Equal(normal, ErrorCatalog.Normalize(kind, raw));

    [Fact]
    public void Catalog_aliases_and_lookup_by_name_hex_and_event_id()
    {
        // Find maps some codes onto another entry, such as the prefixed Ntfs 98 to Ntfs/55 and
        // 7034 to 7031, and gives null for an unknown id.
        Assert.Equal("Ntfs/55", ErrorCatalog.Find(ErrorKind.Event, "Microsoft-Windows-Ntfs/98")!.Code);
        Assert.Equal("Service Control Manager/7031", ErrorCatalog.Find(ErrorKind.Event, "Service Control Manager/7034")!.Code);
        Assert.Null(ErrorCatalog.Find(ErrorKind.Event, "Service Control Manager/7999"));

        // Lookup takes free text: a stop code name in any case, a zero-padded stop code, an
        // HRESULT or an event id phrase; blank or unmatched text gives no result.
        Assert.Equal("0xA", Assert.Single(ErrorCatalog.Lookup("irql not less or equal")).Code);
        Assert.Equal("0x7E", Assert.Single(ErrorCatalog.Lookup("Stop code: 0x0000007E")).Code);
        var hresult = Assert.Single(ErrorCatalog.Lookup("0x80073D02"));
        Assert.Equal((ErrorKind.Update, true), (hresult.Kind, hresult.Harmless));
        Assert.Equal("Kernel-Power/41", Assert.Single(ErrorCatalog.Lookup("event id 41")).Code);
        Assert.Empty(ErrorCatalog.Lookup("  "));
        Assert.Empty(ErrorCatalog.Lookup("hello"));
        Assert.Equal("graphics", BugChecks.LiveKernelComponent("0x141"));
        Assert.Equal("", BugChecks.LiveKernelComponent("144"));
        Assert.Equal("MEMORY_MANAGEMENT", BugChecks.Describe("0x0000001a"));
    }
}
