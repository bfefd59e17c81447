/*
 * Builds a plain-text checkup report from a CheckupResult by appending to one StringBuilder.
 * Render writes the header and score, then the headline findings in full, then the detail
 * findings, which get full text only when verbose. After the findings come a measurements block
 * and any collector notes. AppendFinding and Wrap handle the layout of each finding and its word
 * wrapping, and AppendMeasurements formats the raw collected numbers.
 */
using System.Text;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core;

/// <summary>A monospace checkup report.</summary>
public static class TextReport
{
    public static string Render(CheckupResult r, bool verbose = false)
    {
        CheckupData d = r.Data;
        var sb = new StringBuilder();
        sb.AppendLine($"VITALS CHECKUP  {d.MachineName}  {d.Model}  {d.CollectedAt:yyyy-MM-dd HH:mm}");
        // The admin hint is appended only when the data was collected without admin rights.
        sb.AppendLine($"Health score: {r.HealthScore}/100{(d.IsAdmin ? "" : "   (run as admin for boot timings and disk wear)")}");
        sb.AppendLine();

        IReadOnlyList<Finding> headline = r.Headline;
        if (headline.Count == 0)
            sb.AppendLine("Nothing needs your attention. Your PC looks healthy.");
        else
        {
            sb.AppendLine($"{headline.Count} THING(S) WORTH YOUR ATTENTION");
            // Headline items are numbered from 1 and always rendered in full, so verbose only adds
            // their evidence lines.
            for (var i = 0; i < headline.Count; i++) AppendFinding(sb, $"{i + 1}.", headline[i], full: true, verbose);
        }

        if (r.Details.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("DETAILS");
            foreach (Finding f in r.Details) AppendFinding(sb, "-", f, full: verbose, verbose);
        }

        sb.AppendLine();
        sb.AppendLine("MEASUREMENTS");
        AppendMeasurements(sb, d);

        if (d.Notes.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("NOT MEASURED");
            foreach (CollectorNote n in d.Notes) sb.AppendLine($"  {n.Collector}: {n.Message}");
        }
        return sb.ToString();
    }

    private static void AppendFinding(StringBuilder sb, string bullet, Finding f, bool full, bool verbose)
    {
        sb.AppendLine();
        sb.AppendLine($"{bullet} {f.Title}");
        // Confidence is lowercased, so a value rendering as "High" prints as "high confidence".
        // The Fix Pack tag appears whenever ProRemedy is non-null.
        sb.AppendLine($"   [{f.Severity}, {f.Confidence.ToString().ToLowerInvariant()} confidence, {f.Area}]"
            + (f.ProRemedy != null ? "  Fix Pack: one-click fix" : ""));
        // With full false, only the blank line, title and tag line are written.
        if (!full) return;
        Wrap(sb, f.Explanation, indent: "   ");
        Wrap(sb, "Expected gain: " + f.ImpactText, indent: "   ");
        sb.AppendLine("   How to fix it:");
        for (var i = 0; i < f.FixSteps.Count; i++) Wrap(sb, $"{i + 1}) {f.FixSteps[i]}", indent: "     ");
        // Evidence needs both full and verbose, and Take(8) prints at most the first eight
        // entries.
        if (verbose) foreach (string e in f.Evidence.Take(8)) sb.AppendLine($"     · {e}");
    }

    private static void AppendMeasurements(StringBuilder sb, CheckupData d)
    {
        // Dividing by 1.073741824e9 (2^30) gives binary gigabytes, so 2,147,483,648 free bytes
        // prints as 2.0. Physical disk sizes below divide by 1e9 instead.
        foreach (VolumeInfo v in d.Disk.Volumes)
            sb.AppendLine($"  Drive {v.Name,-4} {v.FreeBytes / 1.073741824e9,7:0.0} GB free of {v.TotalBytes / 1.073741824e9:0} GB ({v.FreePercent:0}%)"
                + (v.IsSystem ? "  system" : ""));
        foreach (PhysicalDiskInfo p in d.Disk.PhysicalDisks)
        {
            // Each missing reliability value prints as "?", and a disk with no reliability data
            // gets no wear suffix at all.
            string? wear = p.Reliability is { } r ? $", wear {r.WearPercent?.ToString() ?? "?"}%, {r.TemperatureC?.ToString() ?? "?"} °C, {r.PowerOnHours?.ToString() ?? "?"} h" : "";
            sb.AppendLine($"  Disk  {p.FriendlyName} ({p.MediaType} {p.BusType}, {p.SizeBytes / 1.0e9:0} GB): {p.Health}{wear}");
        }
        if (d.Battery is { } b)
            sb.AppendLine($"  Battery {b.HealthPercent:0}% of design ({b.FullChargeCapacityMWh / 1000.0:0.0}/{b.DesignCapacityMWh / 1000.0:0.0} Wh), {b.CycleCount?.ToString() ?? "?"} cycles");
        // Boots[0] is reported as the last boot, and the line is written only when boot events
        // were available and at least one boot is recorded.
        if (d.Boot.BootEventsAvailable && d.Boot.Boots.Count > 0)
            sb.AppendLine($"  Boot  last {d.Boot.Boots[0].MainPathMs / 1000.0:0.0} s to desktop ({d.Boot.Boots.Count} boots recorded)");
        sb.AppendLine($"  Startup apps: {d.Boot.StartupItems.Count(i => i.Enabled)} enabled, {d.Boot.StartupItems.Count(i => !i.Enabled)} disabled");
        StabilityData s = d.Stability;
        // Driver recoveries are counted from what LiveKernelEventRule.Incidents returns, not from
        // the raw live kernel event list.
        sb.AppendLine($"  Last {s.Days} days: {s.BlueScreens.Count} blue screens, {s.UnexpectedShutdowns.Count} unexpected shutdowns, {s.AppCrashes.Count} app crashes/hangs, {LiveKernelEventRule.Incidents(s.LiveKernelEvents).Count} driver recoveries"
            + (s.StabilityIndex is { } idx ? $", stability index {idx:0.0}/10" : ""));
        PerformanceData performance = d.Performance;
        sb.AppendLine($"  Memory {performance.TotalRamBytes / 1.073741824e9:0.0} GB, {performance.MemoryLoadPercent}% in use, commit {performance.CommitPercent:0}%");
        // The power plan is shown only when its name is non-empty.
        if (performance.CpuPerfUnderLoadPercent is { } perf)
            sb.AppendLine($"  CPU under load: {perf:0}% of rated speed ({(performance.OnBattery ? "on battery" : "plugged in")}"
                + (performance.PowerPlan.Length > 0 ? $", plan \"{performance.PowerPlan}\"" : "") + ")");
        foreach (AntivirusProduct av in d.Security.Antivirus)
            sb.AppendLine($"  Antivirus {av.Name}: {(av.Enabled ? "on" : "off")}, {(av.UpToDate ? "up to date" : "out of date")}");
        if (d.Updates.Available)
            sb.AppendLine($"  Windows Update ({d.Updates.Days} days): {d.Updates.Installed.Count} installed, {d.Updates.Failures.Count} failed ({d.Updates.Failures.Count(WindowsUpdateRule.IsBenign)} only because the app was open)"
                + (d.Updates.LastSuccess is { } l ? $", last success {l:yyyy-MM-dd}" : ""));
    }

    /// <summary>
    /// Splits on single spaces and fills each line greedily up to width characters, indenting
    /// continuation lines three spaces past indent. A word longer than width is never split and
    /// ends up alone on its line.
    /// </summary>
    private static void Wrap(StringBuilder sb, string text, string indent, int width = 100)
    {
        var line = new StringBuilder(indent);
        foreach (string w in text.Split(' '))
        {
            if (line.Length + w.Length + 1 > width && line.Length > indent.Length)
            {
                sb.AppendLine(line.ToString());
                line.Clear().Append(indent).Append("   ");
            }
            // Skipping the separator when the line already ends in a space means the hanging
            // indent gets no extra space. It also means the empty words produced by consecutive
            // spaces collapse into a single space: "a  b" becomes "a b".
            if (line.Length > indent.Length && line[^1] != ' ') line.Append(' ');
            line.Append(w);
        }
        sb.AppendLine(line.ToString());
    }
}
