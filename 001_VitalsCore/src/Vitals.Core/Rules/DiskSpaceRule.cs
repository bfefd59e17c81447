using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Free space. Windows gets unhappy (and updates fail) under roughly 5 GB on the system
/// drive; data volumes are judged on percent instead, so a 4 TB drive with 200 GB free
/// is not flagged while a 100 GB data disk with 4 GB free is.
/// </summary>
public sealed class DiskSpaceRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        foreach (VolumeInfo v in d.Disk.Volumes)
        {
            // System drives are High under 5 GiB, or under 5% with under 20 GiB, and Medium under
            // 15 GiB, or under 10% with under 50 GiB. Data volumes only reach Low: under 5% and
            // under 50 GiB.
            Severity? sev = v.IsSystem
                ? (v.FreeBytes < Gi(5) || (v.FreePercent < 5 && v.FreeBytes < Gi(20)) ? Severity.High :
                   (v.FreeBytes < Gi(15) || (v.FreePercent < 10 && v.FreeBytes < Gi(50)) ? Severity.Medium : null))
                : (v.FreePercent < 5 && v.FreeBytes < Gi(50) ? Severity.Low : null);
            if (sev is null) continue;

            Finding f = ctx.Make(v.IsSystem ? "disk.space.system" : "disk.space.data", Area.Disk, sev.Value,
                Confidence.High, v.IsSystem ? Impact.Noticeable : Impact.Small,
                [v.Name.TrimEnd('\\'), ctx.Size(v.FreeBytes), ctx.Size(v.TotalBytes),
                v.FreePercent.ToString("0", ctx.Culture)],
                v.IsSystem ? "junk-cleanup" : null,
                [$"{v.Name} free {v.FreeBytes:N0} of {v.TotalBytes:N0} bytes ({v.FreePercent:0.0}%)"]) with { Subject = v.Name };
            yield return f;
        }
    }

    /// <summary>
    /// Binary gigabytes: Gi(5) is 5,368,709,120 bytes.
    /// </summary>
    static long Gi(double v) => (long)(v * 1024 * 1024 * 1024);
}
