using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// Health of the laptop battery.
///
/// One contract: a battery may be present or empty. On a desktop there is no
/// Win32_Battery class at all, and the collector contributes nothing—never an
/// error, never a zero that reads as "your battery has no capacity".
///
/// Two sources, in order of preference. Both answer "what can the battery
/// still hold", which is the only number that means anything:
///   • WMI  — BatteryStaticData (designed) and BatteryFullChargedCapacity
///            (actual), both in mWh.
///   • powercfg /batteryreport — when WMI's drivers are absent. Its
///            "Install" and "Full Charge" rows are the designed and actual
///            capacities, and it also prints the wear history.
/// </summary>
public sealed class BatteryCollector : ICollector
{
    public string Name => "Battery";
    public Area Area => Area.Battery;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        // "Is there any battery" and "is the data worth reporting" are different
        // questions. Win32_Battery only lists physical batteries, so a row here
        // is a real battery and everything below applies.
        if (!HasBattery()) return;

        var report = PowercfgReport(ctx);
        data.Battery = FromWmi() ?? (report is null ? null : ParseReport(report));

        if (data.Battery is null)
            ctx.Note(Name, "A battery is present but its capacity could not be read.");

        if (report is not null)
        {
            try { data.BatteryHistory = ParseHistory(report); }
            catch (Exception ex) { ctx.Note(Name, "Battery history unreadable: " + ex.Message); }
        }
    }

    /// <summary>
    /// The wear curve for the report's chart.
    ///
    /// Two different things are read, and keeping them apart is the point:
    /// <list type="bullet">
    ///   <item>The curve is the report's history of full-charge capacity
    ///         against design capacity, one point per history entry.</item>
    ///   <item>The runtime lines reprint the active runtimes the report
    ///         estimated. They are quoted, not estimated here.</item>
    /// </list>
    /// </summary>
    internal static BatteryHistory ParseHistory(string xml)
    {
        var doc = XDocument.Parse(xml);
        var h   = new BatteryHistory();

        foreach (var e in doc.Descendants().Where(e => e.Name.LocalName == "HistoryEntry"))
        {
            string A(string n) => e.Attribute(n)?.Value ?? "";

            if (DateTime.TryParse(A("LocalStartDate"), CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var t)
                && long.TryParse(A("FullChargeCapacity"), out var full)
                && long.TryParse(A("DesignCapacity"),     out var design)
                && full > 0 && design > 0)
            {
                h.Capacity.Add(new CapacityPoint(t, full, design));
            }
        }

        try
        {
            h.RuntimeNow = FirstRuntime(doc, "FullChargeCapacity");
            h.RuntimeNew = FirstRuntime(doc, "DesignCapacity");
        }
        catch (FormatException) { }     // an unparseable runtime is simply absent, not fatal

        return h.Capacity.Count > 0 || h.RuntimeNow is not null ? h : null!;
    }

    /// <summary>The ACTIVE RUNTIME inside the report's RUNTIME ESTIMATES block for one set of capacities, or null.</summary>
    private static TimeSpan? FirstRuntime(XDocument doc, string block)
    {
        var value = doc.Descendants()
            .FirstOrDefault(e => e.Name.LocalName == "RuntimeEstimates")?
            .Elements().FirstOrDefault(e => e.Name.LocalName == block)?
            .Elements().FirstOrDefault(e => e.Name.LocalName == "ActiveRuntime")?.Value;

        return string.IsNullOrEmpty(value) ? null : XmlConvert.ToTimeSpan(value);
    }

    private static bool HasBattery()
    {
        try
        {
            return Wmi.Query("root\\cimv2", "SELECT Name FROM Win32_Battery").Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // ------------------------------------------------------------------ WMI

    private static BatteryData? FromWmi()
    {
        try
        {
            var stat = Wmi.Query("root\\wmi", "SELECT * FROM BatteryStaticData").FirstOrDefault();
            var full = Wmi.Query("root\\wmi", "SELECT * FROM BatteryFullChargedCapacity").FirstOrDefault();
            if (stat is null || full is null) return null;

            int? cycles = null;
            try
            {
                var c  = Wmi.Query("root\\wmi", "SELECT * FROM BatteryCycleCount").FirstOrDefault();
                cycles = c is null ? null : Wmi.Get<int>(c, "CycleCount");
            }
            catch (Exception) { }   // optional on many machines

            var design = Wmi.Get<long>(stat, "DesignedCapacity");
            var actual = Wmi.Get<long>(full, "FullChargedCapacity");
            if (design <= 0 || actual <= 0) return null;

            return new BatteryData(
                Wmi.Get<string>(stat, "DeviceName") ?? "Battery",
                design, actual, cycles, "WMI");
        }
        catch (Exception)
        {
            return null;
        }
    }

    // --------------------------------------------------------- powercfg fallback

    private static string? PowercfgReport(CollectorContext ctx)
    {
        var path = Path.Combine(Path.GetTempPath(), $"vitals-battery-{Guid.NewGuid():N}.xml");

        try
        {
            using var p = Process.Start(new ProcessStartInfo("powercfg.exe",
                $"/batteryreport /xml /output \"{path}\"")
            {
                CreateNoWindow = true, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true
            })!;

            // Drain both pipes while waiting, so a full buffer cannot stall powercfg.
            var stdout = p.StandardOutput.ReadToEndAsync();
            var stderr = p.StandardError.ReadToEndAsync();
            if (!p.WaitForExit(30_000)) { p.Kill(entireProcessTree: true); return null; }
            Task.WaitAll(stdout, stderr);
            if (p.ExitCode != 0) return null;

            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception ex)
        {
            ctx.Note("Battery", "powercfg failed: " + ex.Message);
            return null;
        }
        finally
        {
            try { File.Delete(path); } catch (IOException) { }
        }
    }

    /// <summary>Parse a powercfg /batteryreport /xml document.</summary>
    internal static BatteryData? ParseReport(string xml)
    {
        var doc = XDocument.Parse(xml);

        // The report nests one <Battery> per pack; there is normally exactly one.
        foreach (var b in doc.Descendants().Where(e => e.Name.LocalName == "Battery"))
        {
            string V(string n) => b.Elements().FirstOrDefault(e => e.Name.LocalName == n)?.Value ?? "";

            if (!long.TryParse(V("DesignCapacity"), out var design) || design <= 0) continue;

            if (!long.TryParse(V("FullChargeCapacity"), out var actual) || actual <= 0) continue;
            int? cycles = int.TryParse(V("CycleCount"), out var c) && c > 0 ? c : null;
            return new BatteryData(
                string.IsNullOrWhiteSpace(V("Id")) ? "Battery" : V("Id"),
                design, actual, cycles, "powercfg");
        }

        return null;
    }
}
