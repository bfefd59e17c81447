/*
 * Checks how DriverUpdates.Advise grades an offered driver update against checkup data, and that a
 * driver scan off Windows answers with an error.
 */
using Vitals.Core.Drivers;
using Vitals.Core.Model;
using Vitals.Core.Remedies;

namespace Vitals.Tests;

public class DriverTests
{
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    private static DriverUpdate Update(string cls, string hardwareId = "") =>
        new() { Title = cls + " driver", Class = cls, Manufacturer = "Maker", HardwareId = hardwareId };

    [Fact]
    public void Advise_recommends_fixes_for_broken_devices_and_resetting_graphics()
    {
        var d = new CheckupData { CollectedAt = Now };
        // Wi-Fi has error code 10 and an instance id that starts with the update's hardware id, so
        // that update is Recommended and names the device; the Mouse update stays Optional despite
        // Old pad's code 22.
        d.Drivers.Devices.Add(new DeviceInfo { Name = "Wi-Fi", Class = "Net", ErrorCode = 10, InstanceId = @"PCI\VEN_8086&DEV_2723\4" });
        d.Drivers.Devices.Add(new DeviceInfo { Name = "Old pad", Class = "Mouse", ErrorCode = 22 });

        var fix = DriverUpdates.Advise(Update("Other", @"PCI\VEN_8086&DEV_2723"), d);
        Assert.Equal((DriverAdvice.Recommended, "Fixes a device that is not working: Wi-Fi"), (fix.Advice, fix.Reason));
        Assert.Equal(DriverAdvice.Optional, DriverUpdates.Advise(Update("Mouse"), d).Advice);

        Assert.Equal(DriverAdvice.Optional, DriverUpdates.Advise(Update("Display"), d).Advice);
        // Three live kernel events with code 141 within two hours turn the Display update from
        // Optional to Recommended, with the count in the reason; with null data the reason is the
        // routine one naming the manufacturer.
        d.Stability.LiveKernelEvents.AddRange(new[] { 0, 60, 120 }.Select(m => new DatedEvent(Now.AddMinutes(m), "141")));
        var gpu = DriverUpdates.Advise(Update("Display"), d);
        Assert.Equal((DriverAdvice.Recommended, "Your graphics driver reset itself 3 times recently"), (gpu.Advice, gpu.Reason));
        Assert.Equal("Routine update from Maker", DriverUpdates.Advise(Update("Display"), null).Reason);
    }

    [Fact]
    public void Driver_update_scan_says_windows_update_is_not_available_here()
    {
        // Returns early on Windows, where the scan would really reach Windows Update.
        if (OperatingSystem.IsWindows()) return;
        var answer = RemedyEngine.Execute(new HelperRequest(HelperAction.Scan, "driver-update"));
        Assert.Equal("Windows Update is not available on this PC.", answer.Error);
    }
}
