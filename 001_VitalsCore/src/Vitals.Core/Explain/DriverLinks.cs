/*
 * Gives driver context for crash data: a lowercase prefix table turns a module name into a
 * hardware family label, one display device is chosen as the graphics adapter, and the latest
 * driver change for a device class is found just before a given time.
 */
using Vitals.Core.Model;
using Vitals.Core.Text;

namespace Vitals.Core.Explain;

public static class DriverLinks
{
    private static readonly (string Prefix, string Family)[] ModuleFamilies =
    [
        ("nvwgf", Texts.L("NVIDIA graphics")),
        ("nvd3d", Texts.L("NVIDIA graphics")), ("nvoglv", Texts.L("NVIDIA graphics")),
        ("nvlddmkm", Texts.L("NVIDIA graphics")), ("nvcuda", Texts.L("NVIDIA graphics")),
        ("igd", Texts.L("Intel graphics")), ("igc", Texts.L("Intel graphics")),
        ("igxe", Texts.L("Intel graphics")), ("ig9icd", Texts.L("Intel graphics")),
        ("igvk", Texts.L("Intel graphics")),
        ("atidx", Texts.L("AMD graphics")), ("aticfx", Texts.L("AMD graphics")),
        ("amdxx", Texts.L("AMD graphics")), ("atiumd", Texts.L("AMD graphics")),
        ("amdvlk", Texts.L("AMD graphics")), ("atio6", Texts.L("AMD graphics")),
        ("rtkaud", Texts.L("Realtek audio")), ("rtkapo", Texts.L("Realtek audio")),
    ];

    public static string FamilyOf(string module)
    {
        var m = module.ToLowerInvariant();
        // The first matching prefix wins, so "NVWGF2UMX.DLL" gives NVIDIA graphics; with no match
        // the default tuple yields a null Family.
        return ModuleFamilies.FirstOrDefault(f => m.StartsWith(f.Prefix, StringComparison.Ordinal)).Family;
    }

    /// <summary>
    /// Working devices (ErrorCode 0) sort first, then non-Microsoft providers, since false orders
    /// before true; null when no Display device exists.
    /// </summary>
    public static DeviceInfo? Graphics(DriverData d) => d.Devices
        .Where(x => x.Class.Equals("Display", StringComparison.OrdinalIgnoreCase))
        .OrderBy(x => x.ErrorCode != 0).ThenBy(x => x.DriverProvider.Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
        .FirstOrDefault();

    public static DriverChange? ChangeBefore(DriverData d, string deviceClass, DateTime first)
    {
        // instance ids of the devices in the class
        var ids = d.Devices.Where(x => x.Class.Equals(deviceClass, StringComparison.OrdinalIgnoreCase))
            .Select(x => x.InstanceId).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // A change exactly three days before first is excluded; the latest qualifying change wins.
        return d.Changes.Where(c => ids.Contains(c.InstanceId) && c.Time <= first && first - c.Time < TimeSpan.FromDays(3))
            .OrderByDescending(c => c.Time).FirstOrDefault();
    }
}
