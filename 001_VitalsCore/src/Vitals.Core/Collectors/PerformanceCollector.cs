using System.Diagnostics;
using System.Runtime.InteropServices;
using Vitals.Core.Model;
using Vitals.Core.Remedies;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// Memory and commit charge, battery or mains, the power plan, and (when the options ask for it)
/// a short test of how fast the processor really runs while every core is busy.
/// </summary>
public sealed class PerformanceCollector : ICollector
{
    public string Name => "Performance";
    public Area Area => Area.Performance;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        PerformanceData p = data.Performance;

        ctx.Try(Name, "Memory", () =>
        {
            var m = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf<MemoryStatusEx>() };
            if (!GlobalMemoryStatusEx(ref m)) throw new System.ComponentModel.Win32Exception();
            p.TotalRamBytes = (long)m.ullTotalPhys;
            p.MemoryLoadPercent = (int)m.dwMemoryLoad;
            p.CommitLimitBytes = (long)m.ullTotalPageFile;
            p.CommitUsedBytes = (long)(m.ullTotalPageFile - m.ullAvailPageFile);
        });

        ctx.Try(Name, "Power source", () =>
        {
            if (!GetSystemPowerStatus(out var s)) throw new System.ComponentModel.Win32Exception();
            p.OnBattery = s.ACLineStatus == 0;
        });

        ctx.Try(Name, "Power plan", () => p.PowerPlan = new PowerPlanFix().Active().Name);

        if (ctx.Options.CpuLoadTest)
            ctx.Try(Name, "Processor speed", () => LoadTest(p));
    }

    /// <summary>
    /// Every logical processor busy for about three seconds, sampled once a second: the clock
    /// against its rated maximum, and the Processor Utility counter. Both are read once before
    /// the load starts, so a machine that can't read them is not loaded for nothing.
    /// </summary>
    private static void LoadTest(PerformanceData p)
    {
        using var utility = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total");
        ClockPercent();
        utility.NextValue();

        var clock = new List<double>();
        var util = new List<double>();
        using var stop = new CancellationTokenSource();
        var load = Enumerable.Range(0, Environment.ProcessorCount)
            .Select(_ => Task.Factory.StartNew(() => { while (!stop.IsCancellationRequested) { } },
                TaskCreationOptions.LongRunning))
            .ToArray();
        try
        {
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(1000);
                clock.Add(ClockPercent());
                util.Add(utility.NextValue());
            }
        }
        finally
        {
            stop.Cancel();
            Task.WaitAll(load);
        }
        p.CpuPerfUnderLoadPercent = clock.Average();
        p.CpuUtilityUnderLoadPercent = util.Average();
    }

    /// <summary>Mean over the logical processors of the current clock as a percent of the maximum.</summary>
    private static double ClockPercent()
    {
        var info = new ProcessorPowerInformation[Environment.ProcessorCount];
        uint status = CallNtPowerInformation(ProcessorInformation, 0, 0, info,
            (uint)(info.Length * Marshal.SizeOf<ProcessorPowerInformation>()));
        if (status != 0) throw new InvalidOperationException($"CallNtPowerInformation returned 0x{status:X8}");
        return info.Average(i => i.CurrentMhz * 100.0 / i.MaxMhz);
    }

    private const int ProcessorInformation = 11;

    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatusEx
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct SystemPowerStatus
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public uint BatteryLifeTime;
        public uint BatteryFullLifeTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ProcessorPowerInformation
    {
        public uint Number;
        public uint MaxMhz;
        public uint CurrentMhz;
        public uint MhzLimit;
        public uint MaxIdleState;
        public uint CurrentIdleState;
    }

    [DllImport("kernel32.dll", SetLastError = true)] private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);
    [DllImport("kernel32.dll", SetLastError = true)] private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);
    [DllImport("powrprof.dll")]
    private static extern uint CallNtPowerInformation(int level, nint input, uint inputLength,
        [Out] ProcessorPowerInformation[] output, uint outputLength);
}
