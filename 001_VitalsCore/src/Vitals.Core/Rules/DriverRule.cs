using Vitals.Core.Model;
using Vitals.Core.Text;

namespace Vitals.Core.Rules;

/// <summary>
/// Devices Windows itself reports as misconfigured or broken, each device
/// named so the user knows what to look for. Devices whose class is missing
/// from <see cref="Important"/> are still reported. They come after the
/// important ones and are rated less severe.
/// </summary>
public sealed class DriverRule : IRule
{
    /// <summary>
    /// Codes that are not treated as trouble with the device.
    /// </summary>
    public static readonly HashSet<int> NotAProblem = new() { 0, 22, 45 };

    /// <summary>
    /// The kinds of hardware somebody would miss. Comparing is without regard
    /// to upper or lower case.
    /// </summary>
    public static readonly HashSet<string> Important = new(StringComparer.OrdinalIgnoreCase)
    {
        "Display", "Net", "DiskDrive", "SCSIAdapter", "HDCController",
        "hdc", "MEDIA", "AudioEndpoint", "Bluetooth", "Keyboard",
        "Mouse", "HIDClass", "Camera", "Image", "USB", "Biometric", "Battery",
    };

    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        // When the driver data could not be gathered, nothing is reported, rather than a clean
        // result.
        if (!d.Drivers.Available)
            yield break;

        // The sort is stable, so important classes come first and each group keeps its listed
        // order. Only three findings are made, so other devices appear only when fewer than three
        // important ones fail.
        var chosen = Problems(d.Drivers)
            .OrderByDescending(x => Important.Contains(x.Class))
            .Take(3);

        foreach (var p in chosen)
        {
            var important = Important.Contains(p.Class);
            // Codes with their own text are described by it. Any other code falls back to wording
            // that carries the number.
            var problem   = Texts.Has($"drivers.code.{p.ErrorCode}")
                ? ctx.T($"drivers.code.{p.ErrorCode}")
                : ctx.T("drivers.code.other", p.ErrorCode);
            // An empty maker name, or one starting with a parenthesis, is replaced by generic
            // wording.
            var by        = p.Manufacturer is { Length: > 0 } m && !m.StartsWith("(", StringComparison.Ordinal)
                ? m
                : ctx.T("drivers.the_maker");

            // The instance identifier in the Id gives each device its own key, so ignoring one
            // device leaves the others shown.
            yield return ctx.Make("drivers.problem",
                area:       Area.Drivers,
                severity:   important ? Severity.High : Severity.Medium,
                confidence: Confidence.High,
                impact:     important ? Impact.Noticeable : Impact.Small,
                new object[] { p.Name, problem, p.ErrorCode, by },
                    evidence: new[] { $"{p.Name} [{p.Class}] {p.InstanceId}", $"ConfigManagerErrorCode = {p.ErrorCode}",
                    $"Driver: {p.DriverProvider} {p.DriverVersion} {p.DriverDate:yyyy-MM-dd}" })
                with { Id = $"drivers.problem.{p.InstanceId}" };
        }
    }

    /// <summary>
    /// The devices reported as misconfigured.
    /// </summary>
    public static IReadOnlyList<DeviceInfo> Problems(DriverData d) =>
        d.Devices.Where(x => !NotAProblem.Contains(x.ErrorCode)).ToList();
}
