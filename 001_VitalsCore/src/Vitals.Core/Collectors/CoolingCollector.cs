using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
///   GPU temperature straight from the display stack: the kernel-mode thermal channel the
///   driver exposes. Alongside it, the firmware limiting the processor and thermal shutdowns
///   from the System log. Fan speed completes the picture (a GPU at its limit with the fans
///   idle is a blocked heat pipe, not a busy card).
/// </summary>
public sealed class CoolingCollector : ICollector
{
    public string Name => "Cooling";
    public Area Area => Area.Cooling;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        // Days is copied from the options so the report shows the same window the event filter
        // below uses.
        var cooling = new CoolingData { Days = ctx.Options.StabilityDays };

        // A failed graphics read is noted and leaves Gpus unset, and the event reads below still
        // run.
        try { cooling.Gpus = Gpu.Read(); }
        catch (Exception ex) { ctx.Note(Name, $"Graphics temperature unavailable: {ex.Message}"); }

        // 37 is the processor being held back by a firmware limit; Kernel-Power 86 is a
        // thermal shutdown.
        var span = TimeSpan.FromDays(cooling.Days);
        try
        {
            // Each query is capped at 5000 events.
            foreach (var e in EventLogs.Read("System",
                EventLogs.Filter(span, "Microsoft-Windows-Kernel-Processor-Power",
                    new[] { 37 }, null), 5000))
                cooling.FirmwareLimits.Add(new DatedEvent(
                    e.Time,
                    e.Get("Reason") is { Length: > 0 } r ? r : ""));

            foreach (var e in EventLogs.Read("System",
                EventLogs.Filter(span, "Microsoft-Windows-Kernel-Power", new[] { 86 }, null), 5000))
                cooling.ThermalShutdowns.Add(new DatedEvent(e.Time, "Kernel-Power 86"));

            // This is reached only when both queries finish without throwing. It lets a reader
            // tell "no events" apart from "could not read".
            cooling.EventsAvailable = true;
        }
        catch (Exception ex) { ctx.Note(Name, $"Heat events unavailable: {ex.Message}"); }

        data.Cooling = cooling;
    }

    /// <summary>
    ///   D3DKMT, the user-mode graphics interface. Enumerate the adapters, then ask each one
    ///   for temperature and fan speed.
    /// </summary>
    internal static class Gpu
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct EnumAdapters2
        {
            public uint NumAdapters;
            public nint pAdapters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct AdapterInfo
        {
            public uint hAdapter;
            public uint LuidLow;
            public int LuidHigh;
            public uint NumOfSources;
            public int bPrecisePresentRegionsPreferred;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct QueryAdapterInfo
        {
            public uint hAdapter;
            public int Type;
            public nint pPrivateDriverData;
            public uint PrivateDriverDataSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CloseAdapter
        {
            public uint hAdapter;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RegistryInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string AdapterString;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string BiosString;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string DacType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ChipType;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PerfData
        {
            public uint PhysicalAdapterIndex;
            public ulong MemoryFrequency;
            public ulong MaxMemoryFrequency;
            public ulong MaxMemoryFrequencyOC;
            public ulong MemoryBandwidth;
            public ulong PCIEBandwidth;
            public uint FanRPM;
            public uint Power;       // thousandths of a watt
            public uint Temperature; // tenths of a degree C
            public byte PowerStateOverride;
        }

        [DllImport("gdi32.dll")] private static extern int D3DKMTEnumAdapters2(ref EnumAdapters2 e);
        [DllImport("gdi32.dll")] private static extern int D3DKMTQueryAdapterInfo(ref QueryAdapterInfo q);
        [DllImport("gdi32.dll")] private static extern int D3DKMTCloseAdapter(ref CloseAdapter c);

        public static List<GpuThermal> Read()
        {
            var found = new List<GpuThermal>();

            var enumerate = new EnumAdapters2();
            // The first call passes no buffer and only learns the adapter count. The second call
            // fills the array.
            if (D3DKMTEnumAdapters2(ref enumerate) != 0 || enumerate.NumAdapters == 0) return found;

            int size = Marshal.SizeOf<AdapterInfo>();
            // One AdapterInfo is five 4-byte fields, so 20 bytes each. Three adapters need a
            // 60-byte buffer.
            nint array = Marshal.AllocHGlobal(size * (int)enumerate.NumAdapters);
            try
            {
                enumerate.pAdapters = array;
                // On failure nothing is returned, and the finally still frees the buffer.
                if (D3DKMTEnumAdapters2(ref enumerate) != 0) return found;

                for (int i = 0; i < enumerate.NumAdapters; i++)
                {
                    // Entries are read at the same stride the buffer was sized with.
                    var adapter = Marshal.PtrToStructure<AdapterInfo>(array + i * size);
                    try
                    {
                        // Each type code makes the driver fill a specific layout, and the result
                        // is read back as T. A code and its struct must change together.
                        var perf = Query<PerfData>(adapter.hAdapter, 62);
                        var info = Query<RegistryInfo>(adapter.hAdapter, 8);
                        string name = info?.AdapterString ?? "";

                        // 0 degrees means the driver has no reading; the Microsoft Basic Render
                        // adapter is skipped by name.
                        if (perf is { Temperature: > 0 } p && !name.Contains("Basic Render", StringComparison.OrdinalIgnoreCase))
                            found.Add(new GpuThermal(
                                name.Trim(),
                                p.Temperature / 10.0,
                                p.FanRPM > 0 ? (int)p.FanRPM : null));
                    }
                    finally
                    {
                        // Every adapter handle is closed, even when a query throws.
                        var close = new CloseAdapter { hAdapter = adapter.hAdapter };
                        D3DKMTCloseAdapter(ref close);
                    }
                }
            }
            finally { Marshal.FreeHGlobal(array); }

            // Hybrid graphics can report the same chip more than once, and LUIDs are per
            // boot, so the name is the stable key.
            return found.GroupBy(g => g.Name).Select(g => g.First()).ToList();
        }

        private static T? Query<T>(uint adapter, int type) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            nint ptr = Marshal.AllocHGlobal(size);
            try
            {
                // The buffer is zeroed first, so fields the driver does not write read as 0. A
                // Temperature of 0 is then skipped as no reading.
                for (int i = 0; i < size; i++) Marshal.WriteByte(ptr, i, 0);
                var q = new QueryAdapterInfo { hAdapter = adapter, Type = type, pPrivateDriverData = ptr, PrivateDriverDataSize = (uint)size };
                // Any nonzero status gives null, which the caller treats as no data.
                return D3DKMTQueryAdapterInfo(ref q) == 0 ? Marshal.PtrToStructure<T>(ptr) : null;
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }
    }
}
