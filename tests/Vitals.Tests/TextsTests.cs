/*
 * Checks the text helpers and the collectors' static string parsers against fixed inputs. Text
 * tests pin key lookup and its fallbacks, plural and unit formatting, and how language codes map
 * to cultures. Battery tests parse one embedded report twice: once for capacity, once for history
 * and runtime estimates.
 */
using System.Globalization;
using Vitals.Core.Collectors;
using Vitals.Core.Text;

namespace Vitals.Tests;

public class TextsTests
{
    [Fact]
    public void Get_formats_falls_back_to_english_then_to_the_key()
    {
        Assert.Equal("3 times, on 2 of the last 14 days.", Texts.Get("ins.count", Texts.CultureFor("en"), 3, 2, 14));
        // A key found in no language comes back wrapped in brackets instead of failing.
        Assert.Equal("[no.such.key]", Texts.Get("no.such.key", Texts.Current));
        Assert.Equal(Texts.Get("remedy.power-plan.title", CultureInfo.GetCultureInfo("en")),
            Texts.Get("remedy.power-plan.title", CultureInfo.GetCultureInfo("fr")));
        Assert.Equal("Nothing was changed.", Texts.L("Nothing was changed.", "de", 0));
        Assert.True(Texts.Has("battery.worn.title"));
        // Has matches whole keys only, so a prefix of an existing key does not count.
        Assert.False(Texts.Has("battery.worn"));
    }

    [Fact]
    public void Plurals_units_and_cultures()
    {
        Assert.Equal("1 file", Texts.Plural(1, "{0} file", "{0} files"));
        // The count is formatted with a thousands separator before it fills the template, so 1234
        // becomes 1,234.
        Assert.Equal("1,234 files", Texts.Plural(1234, "{0} file", "{0} files"));
        Assert.Equal("2.5 GB", "2.5".WithUnit("GB"));
        // A bare code maps to a listed regional culture or stays as it is, and an unknown code
        // falls back to English.
        Assert.Equal("ar-MA", Texts.CultureFor("ar").Name);
        Assert.Equal("pt-BR", Texts.CultureFor("pt").Name);
        Assert.Equal("de", Texts.CultureFor("de").Name);
        Assert.Equal("en", Texts.CultureFor("xx").Name);
        Assert.True(Texts.IsRightToLeft("ar") && !Texts.IsRightToLeft("fr"));
        Assert.Contains(Texts.DefaultLanguage(), Texts.Languages);
    }

    /// <summary>
    /// One battery, two dated history entries plus one with an unreadable date, and runtime
    /// estimates written as ISO 8601 durations.
    /// </summary>
    private const string Report = """
        <?xml version="1.0" encoding="utf-8"?>
        <BatteryReport xmlns="http://schemas.microsoft.com/battery/2012">
          <Batteries>
            <Battery><Id>DELL 7FJ92</Id><DesignCapacity>54000</DesignCapacity><FullChargeCapacity>40500</FullChargeCapacity><CycleCount>312</CycleCount></Battery>
          </Batteries>
          <History>
            <HistoryEntry LocalStartDate="2026-10-01T00:00:00" FullChargeCapacity="42000" DesignCapacity="54000" />
            <HistoryEntry LocalStartDate="2026-11-01T00:00:00" FullChargeCapacity="40500" DesignCapacity="54000" />
            <HistoryEntry LocalStartDate="garbage" FullChargeCapacity="1" DesignCapacity="1" />
          </History>
          <RuntimeEstimates>
            <FullChargeCapacity><ActiveRuntime>PT5H30M</ActiveRuntime></FullChargeCapacity>
            <DesignCapacity><ActiveRuntime>PT7H20M</ActiveRuntime></DesignCapacity>
          </RuntimeEstimates>
        </BatteryReport>
        """;

    [Fact]
    public void Battery_report_capacity_and_history()
    {
        var battery = BatteryCollector.ParseReport(Report)!;
        Assert.Equal(("DELL 7FJ92", 54000L, 40500L, (int?)312, "powercfg"),
            (battery.Name, battery.DesignCapacityMWh, battery.FullChargeCapacityMWh, battery.CycleCount, battery.Source));
        // Health is full-charge over design capacity: 40500 / 54000 = 0.75, giving 75.
        Assert.Equal(75, battery.HealthPercent);
        // A design capacity of 0 makes the parser return null rather than a health figure.
        Assert.Null(BatteryCollector.ParseReport("<BatteryReport><Batteries><Battery><DesignCapacity>0</DesignCapacity></Battery></Batteries></BatteryReport>"));

        var history = BatteryCollector.ParseHistory(Report);
        // The history entry with an unparsable date is dropped.
        Assert.Equal([42000L, 40500L], history.Capacity.Select(p => p.FullChargeMWh));
        // PT5H30M is 330 minutes for the current runtime, and PT7H20M is 440 minutes for when new.
        Assert.Equal((TimeSpan.FromMinutes(330), TimeSpan.FromMinutes(440)), (history.RuntimeNow, history.RuntimeNew));
    }

    [Fact]
    public void Stability_event_parsers()
    {
        // Leading zeros are stripped and the parenthesised parameters are ignored, so 0x0000000B
        // gives 0xB.
        Assert.Equal("0xB", StabilityCollector.BugCheckCode("0x0000000B (0x00000000, 0x7FF80D7F4737)"));
        Assert.Equal("0x116", StabilityCollector.BugCheckCode("0x00000116"));
        // Each parameter is trimmed of leading zeros and upper-cased, so 0x00000000 becomes 0x0.
        Assert.Equal(["0x0", "0x7FF80D7F4737", "0xFFFFF76F"],
            StabilityCollector.BugCheckParameters("0x0000000B (0x00000000, 0x00007FF80D7F4737, 0xfffff76f)"));
        Assert.Empty(StabilityCollector.BugCheckParameters("0x0000000B"));

        Assert.True(StabilityCollector.IsStorageProblem(7, 2, ""));
        Assert.False(StabilityCollector.IsStorageProblem(7, 4, ""));
        Assert.False(StabilityCollector.IsStorageProblem(98, 2, "0"));
        Assert.True(StabilityCollector.IsStorageProblem(98, 3, "1"));

        // A path inside a packaged-app folder yields a readable name, and an ordinary install path
        // yields null.
        Assert.Equal("Quick Assist", StabilityCollector.PackageDisplayName(
            @"C:\Program Files\WindowsApps\MicrosoftCorporationII.QuickAssist_2.0.32.0_x64__8wekyb3d8bbwe\QuickAssist.exe"));
        Assert.Null(StabilityCollector.PackageDisplayName(@"C:\Program Files\App\app.exe"));
    }
}
