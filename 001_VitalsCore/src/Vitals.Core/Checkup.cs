/*
 * Runs a whole checkup in two passes. Collect has each collector in turn fill one shared
 * CheckupData and add to the context's notes whatever it could not read. Evaluate then runs every
 * rule over the finished data and joins their findings into one CheckupResult. Run simply chains
 * the two, and either can be called alone, so collected data can be evaluated again in another
 * culture.
 */
using System.Globalization;
using Vitals.Core.Collectors;
using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Core;

/// <summary>
/// One whole checkup: every collector reads the machine into a <see cref="CheckupData"/>, then
/// every rule turns it into findings.
/// </summary>
public static class Checkup
{
    /// <summary>
    /// Order matters here: SleepCollector reads data.Battery, so BatteryCollector must stay before
    /// it.
    /// </summary>
    private static readonly ICollector[] Collectors =
    [
        new BatteryCollector(), new BootCollector(), new CoolingCollector(),
        new DiskCollector(), new DriverCollector(), new StabilityCollector(),
        new PerformanceCollector(), new SecurityCollector(), new UpdateCollector(),
        new SleepCollector(), new NetworkCollector(),
    ];

    /// <summary>
    /// Findings come out in this order, with each rule's findings after those of the rule before
    /// it.
    /// </summary>
    private static readonly IRule[] Rules =
    [
        new AntivirusRule(), new BatteryRule(), new BootRule(), new StartupRule(),
        new DiskHealthRule(), new DiskSpaceRule(), new DriverRule(), new NetworkRule(),
        new LiveKernelEventRule(), new ServiceFailureRule(), new NoisyDriverRule(), new SleepRule(),
        new BlueScreenRule(), new UnexpectedShutdownRule(), new AppCrashRule(), new StorageErrorRule(),
        new HardwareErrorRule(), new MemoryRule(), new CpuThrottleRule(), new WindowsUpdateRule(),
    ];

    public static CheckupResult Run(CheckupOptions options, IProgress<string>? progress = null,
        CultureInfo? culture = null) => Evaluate(Collect(options, progress), culture);

    /// <summary>Reads the machine; what a collector could not read is in the notes.</summary>
    public static CheckupData Collect(CheckupOptions options, IProgress<string>? progress = null)
    {
        var ctx = new CollectorContext(options);
        var data = new CheckupData
        {
            CollectedAt = DateTime.Now,
            MachineName = Environment.MachineName,
            Model = Model(),
            IsAdmin = Environment.IsPrivilegedProcess,
        };
        foreach (ICollector collector in Collectors)
        {
            // The name is reported before the collector runs, so progress shows what is being read
            // at that moment.
            progress?.Report(collector.Name);
            collector.Collect(data, ctx);
        }
        // These are set last, once every collector has run: a machine with battery data counts as
        // a laptop, and the context's notes are copied into the data.
        return data with { IsLaptop = data.Battery is not null, Notes = [.. ctx.Notes] };
    }

    /// <summary>Every rule's findings on the data, in the culture (the app's by default).</summary>
    public static CheckupResult Evaluate(CheckupData data, CultureInfo? culture = null)
    {
        var ctx = new RuleContext(culture ?? Texts.Current);
        return new CheckupResult(data, [.. Rules.SelectMany(r => r.Evaluate(data, ctx))]);
    }

    private static string Model()
    {
        try
        {
            var cs = Wmi.Query(@"root\cimv2", "SELECT Manufacturer, Model FROM Win32_ComputerSystem").FirstOrDefault();
            // An empty part leaves a stray space that Trim removes. No WMI row, or any exception,
            // gives an empty model instead of failing the checkup.
            return cs is null ? "" : $"{cs.Get<string>("Manufacturer")} {cs.Get<string>("Model")}".Trim();
        }
        catch (Exception) { return ""; }
    }
}
