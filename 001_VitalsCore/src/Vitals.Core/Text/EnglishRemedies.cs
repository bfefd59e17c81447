/*
 * Maps remedy keys to fixed English sentences. Each remedy id has a .title and a .what entry, and
 * three remedy.undo entries describe how, or whether, a change can be reversed.
 */
namespace Vitals.Core.Text;

/// <summary>English text for the remedies.</summary>
internal static class EnglishRemedies
{
    /// <summary>
    /// The undo keys end in Full, NotNeeded and RestorePoint, so the lookup key is built from that
    /// suffix and must match its spelling and case exactly, because the default string comparer is
    /// ordinal. No entry contains a placeholder, so the text can be shown as is without formatting.
    /// The \" escapes put literal quote marks around setting and message names. As in the other
    /// text tables, the indexer-style initializer would let a duplicate key overwrite an earlier
    /// one instead of failing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Strings =
        new Dictionary<string, string>
        {
            ["remedy.undo.Full"] = "Can be undone: Vitals puts everything back exactly as it was.",
            ["remedy.undo.NotNeeded"] = "Nothing to undo: what is removed is rebuilt automatically when needed.",
            ["remedy.undo.RestorePoint"] = "A system restore point is made first; this change can't be undone otherwise.",

            ["remedy.startup-cleanup.title"] = "Startup clean-up",
            ["remedy.startup-cleanup.what"] =
                "Choose which apps start with Windows. They are turned off the same way Task Manager does it, not uninstalled.",

            ["remedy.junk-cleanup.title"] = "Remove junk files",
            ["remedy.junk-cleanup.what"] =
                "Temporary files older than a day, leftover Windows Update downloads, old error reports and crash dumps.",

            ["remedy.browser-cache.title"] = "Clear browser caches",
            ["remedy.browser-cache.what"] =
                "Copies of web pages kept by Chrome, Edge and Firefox. Only closed browsers are cleaned; you stay signed in.",

            ["remedy.delivery-optimization.title"] = "Clear the update sharing cache",
            ["remedy.delivery-optimization.what"] =
                "Copies of updates Windows keeps to share with other PCs. Your own updates are not affected.",

            ["remedy.power-plan.title"] = "Fix the power plan",
            ["remedy.power-plan.what"] =
                "Switches from \"Power saver\", which holds the processor back, to \"Balanced\".",

            ["remedy.hibernation-size.title"] = "Shrink the hibernation file",
            ["remedy.hibernation-size.what"] =
                "Halves the hidden hiberfil.sys file. Fast startup keeps working; full hibernation is turned off.",

            ["remedy.system-repair.title"] = "Repair Windows system files",
            ["remedy.system-repair.what"] =
                "Runs Windows' own repair tools (DISM and SFC) to fix damaged system files. Takes 10 to 30 minutes.",

            ["remedy.network-reset.title"] = "Reset network settings",
            ["remedy.network-reset.what"] =
                "Clears the DNS cache and resets Winsock and TCP/IP. Fixes many \"connected but no internet\" problems. Needs a restart.",

            ["remedy.driver-update.title"] = "Install official driver updates",
            ["remedy.driver-update.what"] =
                "Installs the driver updates Windows Update offers for this PC, after a restore point and a backup of your current drivers.",
        };
}
