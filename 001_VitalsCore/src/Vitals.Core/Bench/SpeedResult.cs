namespace Vitals.Core.Bench
{
    /// <summary>What the test measured.</summary>
    public sealed record SpeedResult(
        DateTime At,
        double DiskWriteMBs,
        double DiskReadMBs,
        double RandomReadIops,
        double CpuSingleMBs,
        double CpuAllMBs);
}
