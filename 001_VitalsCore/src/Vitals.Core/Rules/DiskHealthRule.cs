using System.Collections.Generic;
using System.Linq;
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// S.M.A.R.T.-style critical data. Reliability counters are vendor-dependent; each
/// is missing on drives that don't expose it, so every reading is gated.
/// A failing or non-healthy drive is always reported plainly — it is the kind
/// of finding that must never hide behind a "may be normal" framing.
public sealed class DiskHealthRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        foreach (var p in d.Disk.PhysicalDisks)
        {
            var name = p.FriendlyName.Length > 0 ? p.FriendlyName : p.MediaType;

            var r = p.Reliability;
            // Missing counters count as zero, so a drive without reliability data is only flagged
            // through its health or status.
            var uncorrected = (r?.ReadErrorsUncorrected ?? 0) + (r?.WriteErrorsUncorrected ?? 0);

            if (p.Health is "Warning" or "Unhealthy"
                || p.OperationalStatus.Any(s => s is "Predictive Failure" or "Failed Media" or "Non-Recoverable Error")
                || uncorrected > 0)
            {
                // Subject ties the finding to one disk by device id and friendly name.
                yield return ctx.Make("disk.failing", Area.Disk, Severity.Critical, Confidence.High, Impact.Large,
                    new object[] { name },
                    evidence: new[] { "Health=" + p.Health,
                        "Status=" + string.Join(",", p.OperationalStatus),
                        "UncorrectedErrors=" + uncorrected })
                    with { Subject = p.DeviceId + "|" + p.FriendlyName };
                // A failing drive gets only this finding; wear and temperature are not reported
                // for it.
                continue;
            }

            // Wear of 70% or more is Medium, 90% or more Critical.
            if (r?.WearPercent is { } wear && wear >= 70)
            {
                yield return ctx.Make("disk.wear", Area.Disk, wear >= 90 ? Severity.Critical : Severity.Medium,
                    Confidence.High, Impact.Large,
                    new object[] { name, wear },
                    evidence: new[] { "Wear=" + wear + "%", "PowerOnHours=" + r.PowerOnHours })
                    with { Subject = p.DeviceId + "|" + p.FriendlyName };
            }
            if (r?.TemperatureC is { } temp && temp >= 70)
            {
                yield return ctx.Make("disk.hot", Area.Disk, Severity.Medium, Confidence.Medium, Impact.Noticeable,
                    new object[] { name, temp },
                    evidence: new[] { "Temperature=" + temp + "°C", "Max=" + r.TemperatureMaxC + "°C" })
                    with { Subject = p.DeviceId + "|" + p.FriendlyName };
            }
        }

        // When every internal disk is a spinning drive, that alone is worth reporting.
        var hdds = d.Disk.PhysicalDisks.Where(p => p.BusType is not ("USB" or "SD" or "MMC" or "FileBackedVirtual")).ToList();
        // USB, SD, MMC and file-backed disks are left out. Nothing is reported when no other disk
        // remains, or when even one remaining disk is not HDD.
        if (hdds.Count > 0 && hdds.All(p => p.MediaType == "HDD"))
        {
            yield return ctx.Make("disk.hdd", Area.Disk, Severity.Medium, Confidence.Medium, Impact.Large,
                new object[] { hdds[0].FriendlyName },
                evidence: hdds.Select(p => p.FriendlyName + ": " + p.MediaType + " " + p.BusType));
        }
    }
}
