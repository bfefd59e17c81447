/*
 * Supplies the English text for the space explainer, keyed by string. Four space.safety entries
 * name the safety levels, each with a matching .tip line. Most storage locations have a .title, a
 * .what and a .how entry, where .how gives manual steps. space.unreadable has only a .what entry,
 * and space.smallfiles is the one format template, taking a count as {0}.
 */
namespace Vitals.Core.Text;

/// <summary>English text for the space explainer.</summary>
internal static class EnglishSpace
{
    /// <summary>
    /// The dictionary is built once by the static initializer and exposed read-only. The safety
    /// keys end in Safe, Review, Reduce and Keep, with or without .tip, so a level's name must
    /// match these suffixes exactly, including case. The .how texts use \n to split the steps into
    /// separate lines. Code that shows them should keep that line break rather than join the text.
    /// The commands inside them, such as powercfg /h /type reduced or pip cache purge, are plain
    /// text here and are never run. space.smallfiles is the only entry with a placeholder, so
    /// formatting it with 37 gives "37 smaller files".
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Strings =
        new Dictionary<string, string>
        {
            ["space.safety.Safe"] = "Safe to delete",
            ["space.safety.Review"] = "Review first",
            ["space.safety.Reduce"] = "Can be reduced",
            ["space.safety.Keep"] = "Keep",

            ["space.safety.Safe.tip"] = "Windows or the app rebuilds this automatically. Deleting it loses nothing.",
            ["space.safety.Review.tip"] = "Your own files or things you can download again. Look before deleting.",
            ["space.safety.Reduce.tip"] = "Needed by Windows, but a setting can make it smaller.",
            ["space.safety.Keep.tip"] = "Windows needs this. Deleting it by hand can break Windows or programs.",

            ["space.temp.user.title"] = "Your temporary files",
            ["space.temp.user.what"] =
                "Files apps create while they work and usually forget to remove. Files still in use are simply skipped when cleaning.",
            ["space.temp.user.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Temporary files\" and click Remove files.",

            ["space.temp.windows.title"] = "Windows temporary files",
            ["space.temp.windows.what"] = "Temporary files left by Windows and installers.",
            ["space.temp.windows.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Temporary files\" and click Remove files.",

            ["space.wu.download.title"] = "Downloaded Windows updates",
            ["space.wu.download.what"] =
                "Update files Windows downloaded. Once installed they are no longer needed, and Windows downloads again anything it still needs.",
            ["space.wu.download.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Windows Update Cleanup\" and click Remove files.",

            ["space.do.cache.title"] = "Update sharing cache (Delivery Optimization)",
            ["space.do.cache.what"] = "Copies of updates kept to share with other PCs. Not needed for your PC to work.",
            ["space.do.cache.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Delivery Optimization Files\" and click Remove files.",

            ["space.browser.chrome.title"] = "Google Chrome cache",
            ["space.browser.chrome.what"] =
                "Copies of web pages and images to load sites faster. Chrome rebuilds it as you browse; you stay signed in.",
            ["space.browser.chrome.how"] =
                "In Chrome press Ctrl+Shift+Delete.\nChoose \"All time\", tick only \"Cached images and files\", and click Delete data.",

            ["space.browser.edge.title"] = "Microsoft Edge cache",
            ["space.browser.edge.what"] =
                "Copies of web pages and images to load sites faster. Edge rebuilds it as you browse; you stay signed in.",
            ["space.browser.edge.how"] =
                "In Edge press Ctrl+Shift+Delete.\nChoose \"All time\", tick only \"Cached images and files\", and click Clear now.",

            ["space.browser.firefox.title"] = "Firefox cache",
            ["space.browser.firefox.what"] =
                "Copies of web pages and images to load sites faster. Firefox rebuilds it as you browse.",
            ["space.browser.firefox.how"] =
                "In Firefox press Ctrl+Shift+Delete.\nTick only \"Temporary cached files and pages\" and click Clear.",

            ["space.thumbcache.title"] = "Thumbnail and icon cache",
            ["space.thumbcache.what"] =
                "Small previews of your pictures and icons. Windows recreates them when you open folders.",
            ["space.thumbcache.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Thumbnails\" and click Remove files.",

            ["space.wer.title"] = "Old error reports",
            ["space.wer.what"] =
                "Reports Windows kept about past app crashes. Vitals already read what it needs from the event log.",
            ["space.wer.how"] =
                "Open Settings > System > Storage > Temporary files.\nTick \"Windows error reports and feedback diagnostics\" and click Remove files.",

            ["space.crashdumps.title"] = "Crash dump files",
            ["space.crashdumps.what"] =
                "Memory snapshots saved when an app or Windows crashed. Only useful to a technician investigating a crash.",
            ["space.crashdumps.how"] =
                "If nobody is investigating a crash, delete the files in the folder (open it with the button).\nFor system dumps: Settings > System > Storage > Temporary files > \"System error memory dump files\".",

            ["space.windows.old.title"] = "Previous Windows installation",
            ["space.windows.old.what"] =
                "A copy of your old Windows kept after a big upgrade, so you can go back. Windows removes it by itself after about 10 days.",
            ["space.windows.old.how"] =
                "If you're happy with the current Windows version: Settings > System > Storage > Temporary files.\nTick \"Previous Windows installation(s)\" and click Remove files. You can no longer go back after this.",

            ["space.recyclebin.title"] = "Recycle Bin",
            ["space.recyclebin.what"] =
                "Files you deleted are still here, using space, until you empty the Recycle Bin.",
            ["space.recyclebin.how"] =
                "Open the Recycle Bin from the desktop, check there's nothing you want back.\nClick \"Empty Recycle Bin\".",

            ["space.downloads.title"] = "Your Downloads folder",
            ["space.downloads.what"] =
                "Everything you downloaded: installers you already ran, old documents, videos. These are your files, so check before deleting.",
            ["space.downloads.how"] =
                "Open the folder, sort by size (View > Details, click Size).\nDelete installers and files you no longer need.",

            ["space.dev.caches.title"] = "Developer package caches",
            ["space.dev.caches.what"] =
                "Downloaded packages for npm, NuGet, pip, Gradle or Yarn. Tools download them again when a project needs them.",
            ["space.dev.caches.how"] =
                "Use each tool's own command: npm cache clean --force, dotnet nuget locals all --clear, pip cache purge.",

            ["space.hiberfil.title"] = "Hibernation file",
            ["space.hiberfil.what"] =
                "Windows saves memory here to hibernate and for Fast startup. Don't delete it; it can be made smaller.",
            ["space.hiberfil.how"] =
                "Open Terminal (Admin) and run: powercfg /h /type reduced (keeps Fast startup, drops full hibernation).\nOr, if you never hibernate and don't need Fast startup: powercfg /h off",

            ["space.pagefile.title"] = "Page file",
            ["space.pagefile.what"] =
                "Windows uses this as extra memory. Its size is managed automatically; leave it alone.",
            ["space.pagefile.how"] = "No action. Windows manages it.",

            ["space.installer.title"] = "Windows Installer cache",
            ["space.installer.what"] =
                "Copies of installers Windows needs to repair, update or uninstall your programs. Deleting files here breaks those programs' updates and uninstall.",
            ["space.installer.how"] =
                "Don't delete anything here by hand.\nTo shrink it, uninstall programs you no longer use.",

            ["space.winsxs.title"] = "Windows component store (WinSxS)",
            ["space.winsxs.what"] =
                "Windows' own components and update history. It looks bigger than it really is, because most files are shared with the Windows folder.",
            ["space.winsxs.how"] =
                "Never delete files here by hand.\nTo trim old versions: Settings > System > Storage > Temporary files > \"Windows Update Cleanup\".",

            ["space.unreadable.what"] =
                "Space in use that could not be read without administrator rights: system files, restore points, other users' folders.",

            ["space.smallfiles"] = "{0} smaller files",
        };
}
