using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
///   Win32_PnPEntity marks a device that is plugged in but will not start with
///   ConfigManagerErrorCode &gt; 0 — the hardware is present, the driver has rejected it.
///   Kernel-PnP event 400 is "a device was configured", and when the device's driver was
///   updated to one that is not an inbox driver, the trail of which driver and when is here:
///   it is how "the machine broke, then updated, then broke again" shows up as a timeline.
/// </summary>
public sealed class DriverCollector : ICollector
{
    public string Name => "Drivers";
    public Area Area => Area.Drivers;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        var devices = new List<DeviceInfo>();
        try
        {
            foreach (var o in Wmi.Query(@"root\cimv2",
                "SELECT Name, PNPClass, ConfigManagerErrorCode, DeviceID, Manufacturer, Present FROM Win32_PnPEntity"))
            {
                string id = Wmi.Get<string>(o, "DeviceID") ?? "";
                // The instance id is both the registry path and the device's key, so a device
                // without one is skipped.
                if (string.IsNullOrEmpty(id)) continue;

                // "Failed" is about hardware that is plugged in.
                //
                // `Present = false` is every device Windows has ever configured and which is
                // not attached right now. None of it failed.
                //
                // Null is not false here: a device whose bit cannot be read is kept.
                if (Wmi.Get<bool?>(o, "Present") == false) continue;

                // A failed registry lookup gives empty strings and a null date. The device is
                // still listed.
                var (provider, version, date) = DriverOf(id);
                devices.Add(new DeviceInfo
                {
                    Name = Wmi.Get<string>(o, "Name") ?? id,
                    Class = Wmi.Get<string>(o, "PNPClass") ?? "",
                    Manufacturer = Wmi.Get<string>(o, "Manufacturer") ?? "",
                    InstanceId = id,
                    ErrorCode = (int)Wmi.Get<uint>(o, "ConfigManagerErrorCode"),
                    DriverProvider = provider,
                    DriverVersion = version,
                    DriverDate = date,
                });
            }
            // Available is set only after the whole enumeration finishes. A throw partway through
            // leaves the collected list out of the data.
            data.Drivers.Devices = devices;
            data.Drivers.Available = true;
        }
        catch (Exception ex)
        {
            ctx.Note(Name, $"Device list unreadable: {ex.Message}");
        }

        try
        {
            // The window here is a fixed 30 days, capped at 2000 events.
            var changes = EventLogs.Read("Microsoft-Windows-Kernel-PnP/Configuration",
                              EventLogs.Filter(TimeSpan.FromDays(30), (string?)null, new[] { 400 }, null),
                              maxEvents: 2000)
                .Where(e => e.Get("DeviceUpdated").Equals("true", StringComparison.OrdinalIgnoreCase)
                    && !e.Get("DriverInbox").Equals("true", StringComparison.OrdinalIgnoreCase))
                .Select(e => new DriverChange(
                    e.Time,
                    e.Get("DeviceInstanceId"),
                    e.Get("DriverName"),
                    e.Get("DriverProvider"),
                    e.Get("DriverVersion")))
                .ToList();
            data.Drivers.Changes = changes;
        }
        catch (Exception) { /* channel may be unavailable; optional evidence */ }
    }

    private static (string provider, string version, DateTime? date) DriverOf(string instanceId)
    {
        try
        {
            // The instance id is a path under Enum. Its Driver value names the key under
            // Control\Class.
            using var ids = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + instanceId);
            string? driverKey = ids?.GetValue("Driver") as string;
            if (driverKey is null) return ("", "", null);

            using var drv = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\" + driverKey);
            if (drv is null) return ("", "", null);

            DateTime? date = null;
            // Both the unpadded and zero-padded month-day-year forms are accepted. Any other form
            // leaves the date null.
            if (drv.GetValue("DriverDate") is string s &&
                DateTime.TryParseExact(s, ["M-d-yyyy", "MM-dd-yyyy"], CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var d))
                date = d;

            return (drv.GetValue("ProviderName") as string ?? "",
                    drv.GetValue("DriverVersion") as string ?? "",
                    date);
        }
        catch (Exception) { return ("", "", null); }
    }
}
