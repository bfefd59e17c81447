/*
 * Asks the Windows Update COM service for driver updates that are not installed and not hidden,
 * and turns each one into a DriverUpdate. Advise then marks each update Recommended or Optional by
 * checking it against the checkup data. Search does the blocking COM work, and SearchAsync runs it
 * on a thread-pool task.
 */
using Vitals.Core.Model;
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Core.Drivers;

/// <summary>
/// Windows Update driver search.
/// </summary>
public static class DriverUpdates
{
    /// <summary>
    /// The token only stops the task before it starts; a search already running does not check it.
    /// </summary>
    public static Task<IReadOnlyList<DriverUpdate>> SearchAsync(
        CheckupData? data, CancellationToken cancel = default)
        => Task.Run(() => Search(data), cancel);

    public static IReadOnlyList<DriverUpdate> Search(CheckupData? data)
    {
        // This uses late-bound COM through dynamic, and throws InvalidOperationException when the
        // ProgID is not registered.
        dynamic session = Activator.CreateInstance(
            Type.GetTypeFromProgID("Microsoft.Update.Session")
            ?? throw new InvalidOperationException(Texts.L("Windows Update is not available on this PC.")))!;
        session.ClientApplicationID = "PC Vitals";
        var searcher = session.CreateUpdateSearcher();
        searcher.Online = true;
        var result = searcher.Search("IsInstalled=0 and Type='Driver' and IsHidden=0");

        var list = new List<DriverUpdate>();
        for (int i = 0; i < result.Updates.Count; i++)
        {
            var u = result.Updates.Item(i);
            DateTime? date = null;
            // If DriverVerDate is missing or cannot be cast, Date stays null and the rest of the
            // search goes on.
            try { date = (DateTime)u.DriverVerDate; } catch { }
            var row = new DriverUpdate
            {
                Title        = u.Title,
                Class        = u.DriverClass            ?? "",
                Manufacturer = u.DriverManufacturer     ?? "",
                Date         = date,
                HardwareId   = u.DriverHardwareID       ?? "",
                UpdateId     = u.Identity.UpdateID,
            };
            list.Add(Advise(row, data));
        }
        // Rows are grouped by the order of the Advice enum values, then sorted by title within
        // each group.
        return list.OrderBy(x => x.Advice).ThenBy(x => x.Title).ToList();
    }

    public static DriverUpdate Advise(DriverUpdate u, CheckupData? d)
    {
        // Without checkup data, every update is Optional.
        if (d is null) return u with
            { Advice = DriverAdvice.Optional, Reason = Texts.L("Routine update from ") + u.Manufacturer };

        // && binds tighter than ||, so an empty HardwareId skips only the ID test, and the class
        // match still applies. The ID test uses the part before the first '&', so
        // "PCI\VEN_10DE&DEV_1234" matches on "PCI\VEN_10DE".
        var sick = d.Drivers.Devices.FirstOrDefault(x =>
            !DriverRule.NotAProblem.Contains(x.ErrorCode)
            && (u.HardwareId.Length > 0
                && x.InstanceId.Contains(u.HardwareId.Split('&')[0],
                                         StringComparison.OrdinalIgnoreCase)
                || x.Class.Equals(u.Class, StringComparison.OrdinalIgnoreCase)));

        if (sick is not null)
            return u with
            {
                Advice = DriverAdvice.Recommended,
                Reason = Texts.L("Fixes a device that is not working: " + sick.Name),
            };

        if (u.Class.Equals("Display", StringComparison.OrdinalIgnoreCase))
        {
            var resets = LiveKernelEventRule.Incidents(d.Stability.LiveKernelEvents).Count;
            // Three or more counted incidents make a display update Recommended; two resets fall
            // through to Optional.
            if (resets >= 3)
                return u with
                {
                    Advice = DriverAdvice.Recommended,
                    Reason = Texts.L($"Your graphics driver reset itself {resets} times recently"),
                };
        }
        return u with
        { Advice = DriverAdvice.Optional, Reason = Texts.L("Routine update from ") + u.Manufacturer };
    }
}
