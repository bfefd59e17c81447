/*
 * Holds the English wording of the Guardian alerts as a fixed lookup from a message key to a
 * composite format string. Keys are the alert name with a .title or .body suffix. The numbered
 * placeholders are filled in by whoever formats the text, so one entry can describe any disk, app,
 * count or driver.
 */
namespace Vitals.Core.Text;

/// <summary>
/// The canned sentences the Guardian alerts use. They are templates
/// ("Your disk {0} reports a problem"): the structure stays the same,
/// only the words change with the language.
/// </summary>
internal static class EnglishGuardian
{
    /// <summary>
    /// The static field initializer builds this dictionary once, when the class is first used.
    /// Because it is filled through the indexer, a repeated key would silently keep the later text
    /// instead of throwing. The default string comparer makes lookups ordinal and case-sensitive,
    /// and reading an absent key through the indexer throws KeyNotFoundException. In composite
    /// formatting, each placeholder needs an argument at its index: g.disk_wear.body uses {1} and
    /// {2}, so it needs at least three arguments. In g.startup_slow.body, {1:0.0} rounds 3.17 to
    /// "3.2".
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Strings =
        new Dictionary<string, string>
        {
            ["g.disk_health.title"] = "Your disk {0} reports a problem",
            ["g.disk_health.body"] =
                "The disk itself now reports that it is not healthy. Back up your important files today.",
            ["g.disk_errors.body"] =
                "{0} reported {1} new errors it could not correct. Back up your important files today.",

            ["g.disk_wear.title"] = "Your SSD {0} is now {1}% worn",
            ["g.disk_wear.body"] =
                "Wear went from {1}% to {2}% recently, faster than usual. Make sure your files are backed up.",

            ["g.disk_hot.title"] = "Your disk {0} is running hot ({1} °C)",
            ["g.disk_hot.body"] =
                "Heat slows disks down and shortens their life. Check that the air vents are clear.",

            ["g.disk_events.title"] = "Windows had trouble reading your disk",
            ["g.disk_events.body"] =
                "{0} new disk read or write errors were logged. Open Vitals to see what they mean.",

            ["g.disk_full.title"] = "Drive {0} is almost full",
            ["g.disk_full.body"] =
                "Only {1} left on {0}. Vitals can show you what is safe to remove.",

            ["g.bsod.title"] = "Your PC had a blue screen",
            ["g.bsod.body"] =
                "Windows stopped with error {0}. Vitals explains what it means and what to do.",

            ["g.shutdowns.title"] = "Your PC restarted unexpectedly {0} times today",
            ["g.shutdowns.body"] =
                "Windows was not shut down properly {0} times in the last 24 hours. Open Vitals to see likely causes.",

            ["g.crash.title"] = "{0} keeps crashing",
            ["g.crash.body"] =
                "{0} closed unexpectedly {1} times in the last 24 hours. Vitals explains why and how to fix it.",

            ["g.startup_slow.title"] = "{0} now slows down startup",
            ["g.startup_slow.body"] =
                "{0} started with Windows and added {1:0.0} seconds to startup. You can turn it off in Vitals.",

            ["g.startup_new.title"] = "{0} now starts with Windows",
            ["g.startup_new.body"] =
                "A new app was added to startup. If you don't need it right away, you can turn it off.",

            ["g.battery.title"] = "Your battery is wearing faster",
            ["g.battery.body"] =
                "Battery capacity went from {0}% to {1}% in about a month. Vitals has tips to slow it down.",

            ["g.report.title"] = "Your monthly PC report is ready",
            ["g.report.body"] = "See what changed this month: crashes, space, startup and battery.",

            ["g.new_driver.title"] = "A new driver may be causing problems",
            ["g.new_driver.body"] =
                "{0} got driver {1} on {2}, and problems started after it. Open Vitals to see the evidence; you can roll it back in Device Manager or with the restore point.",
        };
}
