using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Tests;

/// <summary>Each rule's thresholds and branches, one group per rule file.</summary>
public class RuleTests
{
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    private static List<Finding> Eval(IRule rule, CheckupData d)
    {
        var found = rule.Evaluate(d, new RuleContext(Texts.CultureFor("en"))).ToList();
        foreach (var f in found)
        {
            Assert.DoesNotContain("[", f.Title);
            Assert.NotEmpty(f.FixSteps);
        }
        return found;
    }

    private static CheckupData Data() => new() { CollectedAt = Now };

    private static (string Id, Severity Severity) Only(IRule rule, CheckupData d)
    {
        var f = Assert.Single(Eval(rule, d));
        return (f.Id, f.Severity);
    }

    [Theory]
    [InlineData(22_500, "battery.worn", Severity.Critical)]
    [InlineData(32_500, "battery.worn", Severity.Medium)]
    [InlineData(37_500, "battery.worn", Severity.Low)]
    [InlineData(45_000, "battery.ok", Severity.Info)]
    public void Battery_wear_levels(long full, string id, Severity severity)
    {
        var d = Data();
        d.Battery = new BatteryData("Pack", 50_000, full, null, "powercfg");
        Assert.Equal((id, severity), Only(new BatteryRule(), d));
        Assert.Empty(Eval(new BatteryRule(), Data()));
    }

    [Fact]
    public void Boot_median_time_and_slow_apps()
    {
        CheckupData Boots(params int[] seconds)
        {
            var d = Data();
            d.Boot.BootEventsAvailable = true;
            foreach (var (s, i) in seconds.Select((s, i) => (s, i)))
                d.Boot.Boots.Add(new BootRecord(Now.AddDays(-i), s * 1000, s * 1000, 0));
            return d;
        }
        Assert.Equal(("boot.slow", Severity.Medium), Only(new BootRule(), Boots(30, 65, 70)));
        Assert.Equal(("boot.slow", Severity.Critical), Only(new BootRule(), Boots(125, 130)));
        Assert.Empty(Eval(new BootRule(), Boots(30, 40, 200)));
        Assert.Empty(Eval(new BootRule(), Boots(200)));

        var apps = Boots();
        apps.Boot.SlowStartupApps.Add(new StartupDelay("a.exe", "App A", 3000, 2500, Now.AddDays(-1)));
        apps.Boot.SlowStartupApps.Add(new StartupDelay("b.exe", "", 900, 800, Now.AddDays(-1)));
        apps.Boot.SlowStartupApps.Add(new StartupDelay("c.exe", "Old", 30000, 30000, Now.AddDays(-40)));
        var slow = Assert.Single(Eval(new BootRule(), apps));
        Assert.Equal(("boot.slow_apps", Severity.Low), (slow.Id, slow.Severity));
        Assert.Contains("App A", slow.Title + slow.Explanation);
        Assert.DoesNotContain("b.exe", string.Join(" ", slow.Evidence));

        apps.Boot.SlowStartupApps.Add(new StartupDelay("d.exe", "App D", 9000, 9000, Now.AddDays(-2)));
        Assert.Equal(Severity.Medium, Assert.Single(Eval(new BootRule(), apps)).Severity);
    }

    [Fact]
    public void Many_startup_apps_only_without_boot_events_and_without_windows_own()
    {
        CheckupData Items(int count)
        {
            var d = Data();
            d.Boot.StartupItems = [.. Enumerable.Range(0, count).Select(i => new StartupItem($"App{i}", "x.exe", StartupSource.RunKeyUser, true))];
            d.Boot.StartupItems.Add(new StartupItem("SecurityHealth", "s.exe", StartupSource.RunKeyMachine, true));
            d.Boot.StartupItems.Add(new StartupItem("Off", "o.exe", StartupSource.RunKeyUser, false));
            return d;
        }
        Assert.Empty(Eval(new StartupRule(), Items(7)));
        Assert.Equal(("startup.many", Severity.Low), Only(new StartupRule(), Items(8)));
        Assert.Equal(("startup.many", Severity.Medium), Only(new StartupRule(), Items(15)));
        var withEvents = Items(20);
        withEvents.Boot.BootEventsAvailable = true;
        Assert.Empty(Eval(new StartupRule(), withEvents));
    }

    [Fact]
    public void Disk_failing_wear_heat_and_hdd_only()
    {
        CheckupData Disks(params PhysicalDiskInfo[] disks)
        {
            var d = Data();
            d.Disk.PhysicalDisks.AddRange(disks);
            return d;
        }
        PhysicalDiskInfo Ssd(int? wear = null, int? temp = null, long? readErrors = null, string health = "Healthy") => new()
        {
            DeviceId = "0", FriendlyName = "NVMe 1", MediaType = "SSD", BusType = "NVMe", Health = health,
            Reliability = new ReliabilityCounters(wear, temp, null, 100, readErrors, 0, null),
        };

        var failing = Eval(new DiskHealthRule(), Disks(Ssd(wear: 95, health: "Warning")));
        Assert.Equal(("disk.failing", Severity.Critical), (failing[0].Id, failing[0].Severity));
        Assert.Single(failing);
        Assert.Equal("disk.failing", Only(new DiskHealthRule(), Disks(Ssd(readErrors: 2))).Id);
        Assert.Equal(("disk.wear", Severity.Medium), Only(new DiskHealthRule(), Disks(Ssd(wear: 75))));
        Assert.Equal(("disk.wear", Severity.Critical), Only(new DiskHealthRule(), Disks(Ssd(wear: 92))));
        Assert.Equal(("disk.hot", Severity.Medium), Only(new DiskHealthRule(), Disks(Ssd(temp: 72))));
        Assert.Empty(Eval(new DiskHealthRule(), Disks(Ssd(wear: 10, temp: 40))));

        var hdd = Ssd() with { MediaType = "HDD", FriendlyName = "WD Blue" };
        Assert.Equal(("disk.hdd", Severity.Medium), Only(new DiskHealthRule(), Disks(hdd)));
        Assert.Empty(Eval(new DiskHealthRule(), Disks(hdd, Ssd())));
        Assert.Empty(Eval(new DiskHealthRule(), Disks(Ssd(), hdd with { BusType = "USB" })));
    }

    [Fact]
    public void Free_space_on_system_and_data_volumes()
    {
        const long G = 1L << 30;
        Finding? Volume(long total, long free, bool system)
        {
            var d = Data();
            d.Disk.Volumes.Add(new VolumeInfo(system ? @"C:\" : @"D:\", "", total, free, system));
            return Eval(new DiskSpaceRule(), d).SingleOrDefault();
        }
        var full = Volume(256 * G, 4 * G, true)!;
        Assert.Equal(("disk.space.system", Severity.High, @"C:\", "junk-cleanup"), (full.Id, full.Severity, full.Subject, full.ProRemedy));
        Assert.Equal(Severity.Medium, Volume(128 * G, 12 * G, true)!.Severity);
        Assert.Null(Volume(256 * G, 100 * G, true));
        var data = Volume(1024 * G, 30 * G, false)!;
        Assert.Equal(("disk.space.data", Severity.Low, null), (data.Id, data.Severity, data.ProRemedy));
        Assert.Null(Volume(4096 * G, 200 * G, false));
    }

    [Fact]
    public void Drivers_important_class_first_and_harmless_codes_ignored()
    {
        var d = Data();
        d.Drivers.Available = true;
        DeviceInfo Dev(string name, string cls, int code) => new() { Name = name, Class = cls, ErrorCode = code, InstanceId = "ID\\" + name };
        d.Drivers.Devices = [Dev("Fine", "Net", 0), Dev("Disabled", "Net", 22), Dev("Gone", "USB", 45),
            Dev("Sensor", "Sensor", 28), Dev("GPU", "Display", 43)];

        var found = Eval(new DriverRule(), d);

        Assert.Equal(["drivers.problem.ID\\GPU", "drivers.problem.ID\\Sensor"], found.Select(f => f.Id));
        Assert.Equal([Severity.High, Severity.Medium], found.Select(f => f.Severity));
        Assert.All(found, f => Assert.Equal(Area.Drivers, f.Area));
        Assert.Equal("GPU is not working properly", found[0].Title);
        Assert.Empty(Eval(new DriverRule(), Data()));
    }

    [Fact]
    public void Blue_screens_and_shutdowns_and_app_crashes()
    {
        var d = Data();
        d.Stability.BlueScreens.Add(new BlueScreen(Now.AddDays(-3), "0x116"));
        d.Stability.BlueScreens.Add(new BlueScreen(Now.AddDays(-2), "0x1A"));
        d.Stability.UnexpectedShutdowns.Add(new DatedEvent(Now.AddDays(-2).AddMinutes(10), "0x1A"));
        Assert.Equal(("stability.bsod", Severity.Medium), Only(new BlueScreenRule(), d));
        Assert.Empty(Eval(new UnexpectedShutdownRule(), d));

        d.Stability.BlueScreens.Add(new BlueScreen(Now.AddDays(-1), "0x1A"));
        Assert.Equal(Severity.Critical, Only(new BlueScreenRule(), d).Severity);
        d.Stability.UnexpectedShutdowns.Add(new DatedEvent(Now.AddDays(-5), ""));
        Assert.Equal(("stability.shutdown", Severity.Low), Only(new UnexpectedShutdownRule(), d));
        d.Stability.UnexpectedShutdowns.Add(new DatedEvent(Now.AddDays(-6), ""));
        d.Stability.UnexpectedShutdowns.Add(new DatedEvent(Now.AddDays(-7), ""));
        Assert.Equal(Severity.Medium, Only(new UnexpectedShutdownRule(), d).Severity);

        var crashes = Data();
        void Crash(string app, int n) => crashes.Stability.AppCrashes.AddRange(Enumerable.Range(0, n)
            .Select(i => new AppCrash(Now.AddHours(-i), app, "bad.dll", "c0000005", false)));
        Crash("two.exe", 2);
        Assert.Empty(Eval(new AppCrashRule(), crashes));
        Crash("three.exe", 3);
        var f = Assert.Single(Eval(new AppCrashRule(), crashes));
        Assert.Equal(("stability.app_crash", Severity.Info, "three.exe"), (f.Id, f.Severity, f.Subject));
        Crash("FIVE.exe", 3);
        Crash("five.exe", 2);
        f = Assert.Single(Eval(new AppCrashRule(), crashes));
        Assert.Equal((Severity.Low, "FIVE.exe"), (f.Severity, f.Subject));
    }

    [Fact]
    public void Storage_hard_errors_before_retries_and_whea_fatal_before_corrected()
    {
        CheckupData Storage(params (int Id, int Count)[] events)
        {
            var d = Data();
            foreach (var (id, count) in events)
                d.Stability.StorageEvents.AddRange(Enumerable.Repeat(new SystemEvent(Now, "disk", id, @"\Device\Harddisk0"), count));
            return d;
        }
        Assert.Equal(("disk.errors", Severity.Critical), Only(new StorageErrorRule(), Storage((7, 1), (129, 60))));
        Assert.Equal(("disk.errors", Severity.High), Only(new StorageErrorRule(), Storage((51, 1))));
        Assert.Equal(("disk.retries", Severity.Low), Only(new StorageErrorRule(), Storage((153, 5))));
        Assert.Equal(("disk.retries", Severity.Medium), Only(new StorageErrorRule(), Storage((129, 50))));
        Assert.Empty(Eval(new StorageErrorRule(), Storage((153, 4))));

        CheckupData Whea(params (int Id, int Count)[] events)
        {
            var d = Data();
            foreach (var (id, count) in events)
                d.Stability.HardwareErrors.AddRange(Enumerable.Repeat(new SystemEvent(Now, "Microsoft-Windows-WHEA-Logger", id, "CPU"), count));
            return d;
        }
        Assert.Equal(("hardware.fatal", Severity.High), Only(new HardwareErrorRule(), Whea((18, 1), (19, 80))));
        Assert.Equal(("hardware.corrected", Severity.Low), Only(new HardwareErrorRule(), Whea((17, 30), (47, 20))));
        Assert.Empty(Eval(new HardwareErrorRule(), Whea((19, 49))));
    }

    [Fact]
    public void Memory_commit_before_load_and_cpu_throttle_by_power_source()
    {
        CheckupData Perf(Action<PerformanceData> set)
        {
            var d = Data();
            d.Performance.TotalRamBytes = 8L << 30;
            set(d.Performance);
            return d;
        }
        Assert.Equal(("memory.commit", Severity.High), Only(new MemoryRule(), Perf(p => { p.CommitLimitBytes = 100; p.CommitUsedBytes = 95; p.MemoryLoadPercent = 95; })));
        Assert.Equal(("memory.load", Severity.Medium), Only(new MemoryRule(), Perf(p => p.MemoryLoadPercent = 92)));
        Assert.Empty(Eval(new MemoryRule(), Perf(p => p.MemoryLoadPercent = 60)));

        var battery = Eval(new CpuThrottleRule(), Perf(p => { p.CpuPerfUnderLoadPercent = 50; p.CpuUtilityUnderLoadPercent = 90; p.OnBattery = true; p.PowerPlan = "Balanced"; })).Single();
        Assert.Equal(("cpu.slow.battery", Severity.Low, null), (battery.Id, battery.Severity, battery.ProRemedy));
        var plugged = Eval(new CpuThrottleRule(), Perf(p => { p.CpuPerfUnderLoadPercent = 50; p.CpuUtilityUnderLoadPercent = 90; p.PowerPlan = "Power saver"; })).Single();
        Assert.Equal(("cpu.throttled", Severity.Medium, "power-plan"), (plugged.Id, plugged.Severity, plugged.ProRemedy));
        Assert.Empty(Eval(new CpuThrottleRule(), Perf(p => { p.CpuPerfUnderLoadPercent = 50; p.CpuUtilityUnderLoadPercent = 60; })));
        Assert.Empty(Eval(new CpuThrottleRule(), Perf(p => { p.CpuPerfUnderLoadPercent = 85; p.CpuUtilityUnderLoadPercent = 90; })));
    }

    [Fact]
    public void Update_stuck_unless_it_later_succeeded_or_was_only_in_use()
    {
        CheckupData Failures(int count, string code = "0x800F0922", string title = "KB1")
        {
            var d = Data();
            d.Updates.Failures.AddRange(Enumerable.Range(1, count).Select(i => new UpdateFailure(Now.AddDays(-i), title, code)));
            return d;
        }
        Assert.Empty(Eval(new WindowsUpdateRule(), Failures(2)));
        Assert.Equal(("update.stuck", Severity.Low), Only(new WindowsUpdateRule(), Failures(3)));
        Assert.Equal(("update.stuck", Severity.Medium), Only(new WindowsUpdateRule(), Failures(6)));
        Assert.Empty(Eval(new WindowsUpdateRule(), Failures(5, "0x80073D02")));
        var later = Failures(4);
        later.Updates.Installed.Add(new UpdateInstall(Now, "KB1"));
        Assert.Empty(Eval(new WindowsUpdateRule(), later));
    }

    [Fact]
    public void Antivirus_none_two_and_outdated()
    {
        CheckupData Av(bool? defender, int? age, params AntivirusProduct[] products)
        {
            var d = Data();
            d.Security.Antivirus.AddRange(products);
            d.Security.DefenderRealTimeOn = defender;
            d.Security.DefenderSignatureAgeDays = age;
            return d;
        }
        Assert.Empty(Eval(new AntivirusRule(), Data()));
        Assert.Equal(("security.no_av", Severity.Critical), Only(new AntivirusRule(), Av(false, null, new AntivirusProduct("Norton", false, true))));
        Assert.Equal(("security.two_av", Severity.Low), Only(new AntivirusRule(),
            Av(true, 1, new AntivirusProduct("Microsoft Defender Antivirus", true, true), new AntivirusProduct("Avast", true, true))));
        Assert.Equal(("security.av_outdated", Severity.Medium), Only(new AntivirusRule(),
            Av(true, 10, new AntivirusProduct("Microsoft Defender Antivirus", true, true))));
        Assert.Empty(Eval(new AntivirusRule(), Av(true, 1, new AntivirusProduct("Microsoft Defender Antivirus", true, true))));
    }

    [Fact]
    public void Wifi_drops_weak_signal_and_loss()
    {
        CheckupData Net(int drops, int signal = 80, int? gatewayMs = null, int loss = 0)
        {
            var d = Data();
            d.Network.WifiDrops.AddRange(Enumerable.Range(0, drops).Select(i => Now.AddHours(-i)));
            d.Network.Wifi = new WifiLink("Home", signal, 100, 100, "5 GHz");
            d.Network.GatewayMs = gatewayMs;
            d.Network.GatewayLossPercent = loss;
            return d;
        }
        Assert.Empty(Eval(new NetworkRule(), Net(14)));
        Assert.Equal(("network.drops", Severity.Medium), Only(new NetworkRule(), Net(15)));
        Assert.Equal(("network.drops", Severity.High), Only(new NetworkRule(), Net(40)));
        Assert.Equal(("network.weak", Severity.Low), Only(new NetworkRule(), Net(0, signal: 30)));
        Assert.Equal(("network.loss", Severity.Medium), Only(new NetworkRule(), Net(0, gatewayMs: 5, loss: 50)));
        var silent = Assert.Single(Eval(new NetworkRule(), Net(0, gatewayMs: null, loss: 100)));
        Assert.Equal(("network.loss", "Router: - ms, 100% of 6 pings lost"), (silent.Id, Assert.Single(silent.Evidence)));
    }

    [Fact]
    public void Sleep_drain_and_night_wakes()
    {
        CheckupData Sessions(double drainPerHour, bool onBattery = true)
        {
            var d = Data();
            d.Sleep.Sessions.Add(new StandbySession(Now, 4, onBattery, drainPerHour * 4, 90));
            return d;
        }
        Assert.Equal(("sleep.drain", Severity.Medium), Only(new SleepRule(), Sessions(2)));
        Assert.Equal(("sleep.drain", Severity.High), Only(new SleepRule(), Sessions(3.5)));
        Assert.Empty(Eval(new SleepRule(), Sessions(1)));
        Assert.Empty(Eval(new SleepRule(), Sessions(5, onBattery: false)));

        CheckupData Wakes(int count, string source)
        {
            var d = Data();
            d.Sleep.Wakes.AddRange(Enumerable.Range(0, count).Select(i => new WakeEvent(Now.Date.AddDays(-i).AddHours(3).ToUniversalTime(), source)));
            d.Sleep.Wakes.Add(new WakeEvent(Now.Date.AddHours(14).ToUniversalTime(), source));
            return d;
        }
        var wakes = Assert.Single(Eval(new SleepRule(), Wakes(5, "Intel(R) Ethernet")));
        Assert.Equal(("sleep.wakes", Area.Boot), (wakes.Id, wakes.Area));
        Assert.Contains("Intel(R) Ethernet", wakes.Title + wakes.Explanation);
        Assert.Equal("sleep.wakes_unknown", Only(new SleepRule(), Wakes(5, "")).Id);
        Assert.Empty(Eval(new SleepRule(), Wakes(4, "x")));
    }

    [Fact]
    public void Live_kernel_incidents_services_and_noisy_providers()
    {
        CheckupData Live(params (int Minutes, string Code)[] events)
        {
            var d = Data();
            d.Stability.LiveKernelEvents.AddRange(events.Select(e => new DatedEvent(Now.AddMinutes(e.Minutes), e.Code)));
            return d;
        }
        Assert.Empty(Eval(new LiveKernelEventRule(), Live((0, "144"), (1, "144"))));
        Assert.Equal(("stability.live_kernel", Severity.Low), Only(new LiveKernelEventRule(), Live((0, "144"), (60, "15F"))));
        Assert.Equal(("stability.live_kernel.gpu", Severity.Medium), Only(new LiveKernelEventRule(),
            Live((0, "141"), (100, "117"), (200, "141"), (300, "144"), (400, "1B0"))));

        var services = Data();
        services.Stability.ServiceFailures.AddRange(Enumerable.Range(0, 3).Select(i => new ServiceFailure(Now.AddDays(-i), 7031, "Spooler")));
        services.Stability.ServiceFailures.AddRange(Enumerable.Range(0, 2).Select(i => new ServiceFailure(Now.AddDays(-i), 7000, "Fax")));
        var service = Assert.Single(Eval(new ServiceFailureRule(), services));
        Assert.Contains("Spooler (3)", service.Title + service.Explanation);
        Assert.DoesNotContain("Fax", service.Title + service.Explanation);

        var noisy = Data();
        noisy.Stability.SystemErrorSources = [new("Microsoft-Windows-DistributedCOM", 10016, 500, Now),
            new("nvlddmkm", 13, 25, Now), new("Quiet", 1, 19, Now)];
        var f = Assert.Single(Eval(new NoisyDriverRule(), noisy));
        Assert.Equal(("stability.noisy", "nvlddmkm"), (f.Id, f.Subject));
    }
}
