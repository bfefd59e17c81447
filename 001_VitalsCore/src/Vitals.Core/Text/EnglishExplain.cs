/*
 * Holds the English text for diagnosis explanations in one static dictionary, keyed by category
 * and code. Stop codes, live kernel reports, app crashes, .NET failures, Windows Update errors and
 * log entries each get a title, a what and a fix entry. Fix entries are newline-separated steps.
 * Three private constants hold the shared step blocks, and the stop-code entries (plus a few
 * others) build their fix text by joining those constants with "\n". Entries under x.unknown cover
 * codes with no specific text. Below them sit headline templates and insight fragments, whose
 * numbered placeholders are filled in by code elsewhere.
 */
using System.Collections.Generic;

namespace Vitals.Core.Text;

/// <summary>
/// The English entries for the diagnosis explanations: what went wrong, why it
/// matters and what to do, written to be read by someone who has never heard of
/// an event code.
///
/// The keys follow one scheme (x.stop.0x116, x.ev.Kernel-Power/41...), each
/// with a .title, .what and .fix entry.
/// </summary>
internal static class EnglishExplain
{
    // The text that repeats for the common stop codes: driver and RAM advice
    // is the actual answer to most blue screens.
    private const string DriverSteps =
        "Install pending updates in Settings > Windows Update, including Advanced options > Optional updates (drivers).\n" +
        "Get the latest drivers from your PC maker's support page (chipset, graphics, Wi-Fi, storage), not from \"driver updater\" tools.\n" +
        "If it started after you installed a program, a device or a driver, uninstall or roll back that change.";

    /// <summary>
    /// Three steps, one per line, with no trailing newline, so an entry that combines blocks must
    /// add its own "\n" between them. Most stop codes put this block after DriverSteps: DriverSteps
    /// + "\n" + MemorySteps gives 3 + 3 = 6 steps for 0xA, 0x50 and the unknown stop code. 0x1A
    /// reverses the order so the RAM test reads first. 0x7F uses it alone, followed by one
    /// overheating step.
    /// </summary>
    private const string MemorySteps =
        "Run Windows Memory Diagnostic (type it in the Start menu) and let it restart the PC to test the RAM.\n" +
        "If you added or moved RAM recently, reseat it or try without the new module.\n" +
        "Remove any overclocking (XMP/EXPO profiles in the BIOS) to see if crashes stop.";

    /// <summary>
    /// Three lines in reading order: sfc, then DISM, then a restart. 0xEF, 0xC000021A and the
    /// component-store update error 0x80073712 open with this block and add one step after it. 0xF4
    /// puts a backup step and a disk check in front of it. 0x139 appends it after DriverSteps,
    /// giving six steps.
    /// </summary>
    private const string SystemFilesSteps =
        "Open Terminal (Admin) and run: sfc /scannow\n" +
        "Then run: DISM /Online /Cleanup-Image /RestoreHealth\n" +
        "Restart the PC afterwards.";

    /// <summary>
    /// The initializer uses indexer assignment, so a key written twice overwrites the earlier value
    /// instead of throwing; the last one in the list wins. The dictionary has no custom comparer,
    /// so lookups are ordinal and case-sensitive, and callers must build keys exactly as written
    /// here. Hex parts mix styles: stop and update codes carry "0x" with uppercase digits
    /// (x.stop.0xA, x.wu.0x800F0922), while live kernel and app codes have no prefix (x.lk.1B0,
    /// x.app.C0000005). Placeholder numbers refer to argument position, not text order: in
    /// ins.shared_module, {1} is the app count and appears before {0}.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Strings = new Dictionary<string, string>
    {
        // ---------------------------------------------------------------- stop codes
        ["x.stop.0xA.title"] = "A driver touched memory it should not have",
        ["x.stop.0xA.what"] = "Part of Windows or, much more often, a device driver tried to use memory at a moment it was not allowed to. Windows stopped to protect your data. Usual causes: an outdated or faulty driver, sometimes faulty RAM.",
        ["x.stop.0xA.fix"] = DriverSteps + "\n" + MemorySteps,

        ["x.stop.0x19.title"] = "Memory bookkeeping got corrupted",
        ["x.stop.0x19.what"] = "Windows found its own memory records damaged. A driver usually wrote where it should not (antivirus, VPN, disk or network drivers are common suspects); faulty RAM is less likely.",
        ["x.stop.0x19.fix"] = DriverSteps + "\nIf you use a third-party antivirus or VPN, update it or uninstall it to test.",

        ["x.stop.0x1A.title"] = "A memory management error",
        ["x.stop.0x1A.what"] = "Windows' memory manager found something impossible. This points to faulty RAM more often than other stop codes, but drivers and disk problems can cause it too.",
        ["x.stop.0x1A.fix"] = MemorySteps + "\n" + DriverSteps,

        ["x.stop.0x1E.title"] = "A driver hit an error it did not handle",
        ["x.stop.0x1E.what"] = "A program running inside Windows' core (almost always a driver) made an error and nothing caught it, so Windows stopped.",
        ["x.stop.0x1E.fix"] = DriverSteps,

        ["x.stop.0x3B.title"] = "A system call failed inside a driver",
        ["x.stop.0x3B.what"] = "While Windows was doing work for an app, a driver crashed. Graphics drivers and security software are frequent causes.",
        ["x.stop.0x3B.fix"] = DriverSteps + "\nUpdate or temporarily uninstall third-party antivirus and VPN software.",

        ["x.stop.0x50.title"] = "Windows needed data that was not there",
        ["x.stop.0x50.what"] = "Windows tried to read memory that should always be present and found nothing. Usual causes: a faulty driver, failing RAM, or (less often) a failing disk.",
        ["x.stop.0x50.fix"] = DriverSteps + "\n" + MemorySteps,

        ["x.stop.0x7A.title"] = "Windows could not read data back from the disk",
        ["x.stop.0x7A.what"] = "Part of Windows' memory that was stored on the disk could not be read back. This usually means a disk problem (bad sectors, a loose cable, failing SSD), sometimes RAM.",
        ["x.stop.0x7A.fix"] =
            "Back up your important files now.\n" +
            "Check the disk's health in Vitals (Details > Storage), with administrator rights for the full picture.\n" +
            "On a desktop, reseat or replace the disk's SATA cable.\n" +
            "Run in Terminal (Admin): chkdsk C: /scan",

        ["x.stop.0x7B.title"] = "Windows could not reach its own disk at startup",
        ["x.stop.0x7B.what"] = "During startup Windows lost access to the drive it starts from. Common after changing storage settings in the BIOS (RAID/AHCI), a failed update, or a failing disk.",
        ["x.stop.0x7B.fix"] =
            "If you changed BIOS storage settings (SATA mode, RAID, VMD), change them back.\n" +
            "Let Windows try Startup Repair (it appears after failed startups).\n" +
            "If the disk is failing, back up what you can from another PC and replace it.",

        ["x.stop.0x7E.title"] = "A Windows thread crashed, usually in a driver",
        ["x.stop.0x7E.what"] = "A background task inside Windows' core failed with an error nobody caught. The culprit is usually a driver, often a recently installed or updated one.",
        ["x.stop.0x7E.fix"] = DriverSteps,

        ["x.stop.0x7F.title"] = "The processor reported a fault Windows could not recover from",
        ["x.stop.0x7F.what"] = "The processor raised an error inside Windows' core. Causes include faulty RAM, overheating, overclocking, or a driver bug.",
        ["x.stop.0x7F.fix"] = MemorySteps + "\nCheck that the PC is not overheating (clean the vents).",

        ["x.stop.0x9C.title"] = "The processor reported a hardware error",
        ["x.stop.0x9C.what"] = "The processor itself detected a hardware fault it could not correct. Typical causes: overheating, unstable power, overclocking, or a failing component.",
        ["x.stop.0x9C.fix"] =
            "Remove any overclocking and reset the BIOS to defaults.\n" +
            "Clean dust from the vents and fans; check temperatures.\n" +
            "Update the BIOS/firmware from your PC maker.\n" +
            "If it repeats, have the hardware checked.",

        ["x.stop.0x9F.title"] = "A device failed to go to sleep or wake up",
        ["x.stop.0x9F.what"] = "When the PC went to sleep, woke up or shut down, a device's driver did not respond in time, so Windows stopped. Wi-Fi, Bluetooth, graphics and USB drivers are the usual suspects.",
        ["x.stop.0x9F.fix"] = DriverSteps + "\nUpdate the BIOS/firmware from your PC maker; sleep bugs are often fixed there.\nAs a test, turn off Fast startup (Control Panel > Power Options > Choose what the power buttons do).",

        ["x.stop.0xA0.title"] = "A power management error",
        ["x.stop.0xA0.what"] = "Windows' power manager hit an impossible state, often while going into hibernation or sleep. Drivers, firmware, or a too-small hibernation file can cause it.",
        ["x.stop.0xA0.fix"] = "Update the BIOS/firmware and chipset drivers from your PC maker.\n" + DriverSteps,

        ["x.stop.0xC2.title"] = "A driver misused Windows memory",
        ["x.stop.0xC2.what"] = "A driver asked Windows for memory in a way that is not allowed. It is almost always a driver bug, frequently security, VPN or old hardware drivers.",
        ["x.stop.0xC2.fix"] = DriverSteps,

        ["x.stop.0xD1.title"] = "A driver touched memory it should not have",
        ["x.stop.0xD1.what"] = "A device driver used memory at a moment it was not allowed to. Network (Wi-Fi, Ethernet), USB and antivirus drivers are common causes.",
        ["x.stop.0xD1.fix"] = DriverSteps,

        ["x.stop.0xEF.title"] = "A process Windows cannot live without stopped",
        ["x.stop.0xEF.what"] = "One of Windows' essential programs ended unexpectedly. Damaged system files, a failing disk, or security software interfering are the usual causes.",
        ["x.stop.0xEF.fix"] = SystemFilesSteps + "\nCheck the disk's health in Vitals (Details > Storage).",

        ["x.stop.0xF4.title"] = "An essential Windows process ended",
        ["x.stop.0xF4.what"] = "A process Windows needs was terminated. This often comes from a disk that stops responding (loose cable, failing drive) or damaged system files.",
        ["x.stop.0xF4.fix"] = "Back up your important files.\nCheck the disk's health in Vitals (Details > Storage).\n" + SystemFilesSteps,

        ["x.stop.0x101.title"] = "A processor core stopped responding",
        ["x.stop.0x101.what"] = "One processor core stopped answering the others. Common causes: overclocking or undervolting, overheating, outdated BIOS, or rarely a faulty processor.",
        ["x.stop.0x101.fix"] = "Remove any overclocking/undervolting and reset the BIOS to defaults.\nUpdate the BIOS and chipset drivers from your PC maker.\nCheck temperatures and clean the vents.",

        ["x.stop.0x116.title"] = "The graphics driver stopped responding and could not recover",
        ["x.stop.0x116.what"] = "The graphics card or its driver froze; Windows tried to reset it and failed. Causes: graphics driver bugs, overheating, overclocking, or a failing graphics card.",
        ["x.stop.0x116.fix"] = "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.\nRemove any graphics overclocking.\nCheck the graphics card is not overheating (dust, fans).",

        ["x.stop.0x119.title"] = "The graphics scheduler hit an error",
        ["x.stop.0x119.what"] = "The part of Windows that shares the graphics chip between apps found an impossible state. Usually a graphics driver problem.",
        ["x.stop.0x119.fix"] = "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.\nInstall pending Windows updates.",

        ["x.stop.0x124.title"] = "The hardware reported an error it could not fix",
        ["x.stop.0x124.what"] = "The processor, memory, or motherboard reported a fatal hardware error. Typical causes: overheating, overclocking, unstable power supply, or a failing component. Software is rarely the cause.",
        ["x.stop.0x124.fix"] =
            "Remove any overclocking and reset the BIOS to defaults.\n" +
            "Clean dust from the vents and fans; check temperatures.\n" +
            "Update the BIOS/firmware from your PC maker.\n" +
            "On a desktop, consider the power supply. If it repeats, have the hardware checked.",

        ["x.stop.0x133.title"] = "A driver kept the processor busy too long",
        ["x.stop.0x133.what"] = "A driver took far longer than allowed to finish urgent work. Storage drivers and SSD firmware are common causes, as are network and graphics drivers.",
        ["x.stop.0x133.fix"] = "Update the SSD firmware (tool from the SSD maker) and storage/chipset drivers.\n" + DriverSteps,

        ["x.stop.0x139.title"] = "Windows detected corrupted internal data",
        ["x.stop.0x139.what"] = "A security check inside Windows found damaged data and stopped before anything worse happened. Usually a driver bug; sometimes faulty RAM or damaged system files.",
        ["x.stop.0x139.fix"] = DriverSteps + "\n" + SystemFilesSteps,

        ["x.stop.0x154.title"] = "The memory compression store failed, often because of the disk",
        ["x.stop.0x154.what"] = "Windows could not read back compressed memory. The disk is the usual cause (failing SSD, firmware issue); sometimes antivirus software.",
        ["x.stop.0x154.fix"] = "Back up your important files.\nCheck the disk's health in Vitals (Details > Storage) and update the SSD firmware.\nUpdate or temporarily remove third-party antivirus.",

        ["x.stop.0xC000021A.title"] = "A core Windows component failed",
        ["x.stop.0xC000021A.what"] = "A part of Windows that runs everything else (such as the logon process) stopped. Damaged system files or a recently installed update/program are the usual causes.",
        ["x.stop.0xC000021A.fix"] = SystemFilesSteps + "\nIf it started after an update or a new program, uninstall it or use System Restore.",

        // ---------------------------------------------------------------- live kernel reports
        ["x.lk.117.title"] = "The graphics driver froze and was restarted",
        ["x.lk.117.what"] = "The graphics driver stopped responding; Windows restarted it without crashing. You may have seen the screen go black for a second. Once in a while is normal; often means a driver or heat problem.",
        ["x.lk.117.fix"] = "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.\nIf it happens under load (games, video), check for overheating.",

        ["x.lk.141.title"] = "The graphics chip stopped responding and was reset",
        ["x.lk.141.what"] = "Part of the graphics chip hung and Windows reset it without crashing. Usually a graphics driver issue; occasionally heat or a failing graphics card.",
        ["x.lk.141.fix"] = "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.\nInstall pending Windows updates.\nIf it happens under load, check for overheating.",

        ["x.lk.193.title"] = "Windows saved a graphics diagnostic report",
        ["x.lk.193.what"] = "The graphics system had a problem it recovered from and Windows saved a report for Microsoft. Alone it's harmless; together with screen freezes it points to the graphics driver.",
        ["x.lk.193.fix"] = "If the screen freezes or flickers, update the graphics driver.\nOtherwise, no action needed.",

        ["x.lk.1B0.title"] = "The display driver failed and was recovered",
        ["x.lk.1B0.what"] = "The display driver failed; Windows recovered without a blue screen.",
        ["x.lk.1B0.fix"] = "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.",

        ["x.lk.144.title"] = "A USB controller problem",
        ["x.lk.144.what"] = "The USB 3 driver reported a problem, often caused by a device, a hub, a dock or a cable.",
        ["x.lk.144.fix"] = "Unplug USB devices and hubs one at a time to find the one that causes it.\nUpdate the chipset/USB and dock firmware from the maker's site.",

        ["x.lk.15F.title"] = "Sleep took too long to complete",
        ["x.lk.15F.what"] = "While the PC was in modern standby, a component did not finish its work in time. Windows recovered. It can drain battery during sleep.",
        ["x.lk.15F.fix"] = "Install pending Windows and driver updates.\nUpdate the BIOS/firmware from your PC maker.",

        // ---------------------------------------------------------------- application crashes
        ["x.app.C0000005.title"] = "The app read or wrote memory it doesn't own",
        ["x.app.C0000005.what"] = "This is the most common crash: a bug in the app (or in an add-on loaded into it) made it touch memory it shouldn't. It is the app's problem, not your PC's, unless many different apps crash this way.",
        ["x.app.C0000005.fix"] = "Update the app.\nDisable its add-ons or plug-ins, if any.\nRepair or reinstall it. If many apps crash this way, test your RAM (Windows Memory Diagnostic).",

        ["x.app.C0000409.title"] = "The app stopped itself after detecting a problem",
        ["x.app.C0000409.what"] = "The app found something wrong in its own state and closed on purpose to stay safe (a \"fail-fast\"). It's an app bug or a damaged installation, not a PC problem.",
        ["x.app.C0000409.fix"] = "Update the app.\nRepair or reinstall it (Settings > Apps > Installed apps > ... > Advanced options > Repair/Reset for Store apps).",

        ["x.app.C0000374.title"] = "The app's memory got corrupted",
        ["x.app.C0000374.what"] = "The app damaged its own memory. This is an app bug, or an add-on loaded into the app.",
        ["x.app.C0000374.fix"] = "Update the app and its add-ons.\nRepair or reinstall it.",

        ["x.app.C00000FD.title"] = "The app ran out of working space (stack overflow)",
        ["x.app.C00000FD.what"] = "The app went into endless repetition and used up its working space. It's an app bug, sometimes triggered by a particular file.",
        ["x.app.C00000FD.fix"] = "Update the app.\nIf it crashes on a particular file, try without it.",

        ["x.app.C0000135.title"] = "The app is missing one of its files",
        ["x.app.C0000135.what"] = "The app could not start because a file it needs (a DLL) is missing. The installation is incomplete or a required runtime is not installed.",
        ["x.app.C0000135.fix"] = "Reinstall the app.\nInstall the runtime it asks for (for example the Microsoft Visual C++ Redistributable or .NET) from Microsoft's site.",

        ["x.app.C0000142.title"] = "The app could not start properly",
        ["x.app.C0000142.what"] = "One of the app's components failed while starting. Damaged installation, security software blocking it, or low system resources.",
        ["x.app.C0000142.fix"] = "Restart the PC and try again.\nReinstall the app.\nIf several apps fail like this, run sfc /scannow in Terminal (Admin).",

        ["x.app.C000001D.title"] = "The app used an instruction this processor doesn't support",
        ["x.app.C000001D.what"] = "The app was built for newer processors than this one, or it is damaged.",
        ["x.app.C000001D.fix"] = "Check the app's system requirements; use an older version if your processor is not supported.\nReinstall the app.",

        ["x.app.C0000417.title"] = "The app passed invalid data to a system library",
        ["x.app.C0000417.what"] = "The app gave a standard library an invalid value and was closed. It's an app bug.",
        ["x.app.C0000417.fix"] = "Update the app.\nRepair or reinstall it.",

        // ---------------------------------------------------------------- .NET / runtime failures
        ["x.app.E0434352.title"] = "A .NET app hit an error it did not handle",
        ["x.app.E0434352.what"] = "An app built on .NET met an error it didn't expect. Often a damaged settings file, a missing .NET version, or an app bug.",
        ["x.app.E0434352.fix"] = "Update the app.\nInstall the .NET version it requires (the app's site says which).\nReset or reinstall the app.",

        ["x.app.E06D7363.title"] = "The app hit an error it did not handle",
        ["x.app.E06D7363.what"] = "An app written in C++ ran into an error and nothing in the app caught it. It's an app bug, sometimes triggered by a particular file or setting.",
        ["x.app.E06D7363.fix"] = "Update the app.\nReset its settings or reinstall it.",

        ["x.app.80000003.title"] = "The app stopped on a debugging check",
        ["x.app.80000003.what"] = "The app hit a check its developers left in to catch impossible situations. It's an app bug.",
        ["x.app.80000003.fix"] = "Update the app.\nReport it to the app's developer.",

        ["x.app.80131623.title"] = "The .NET app closed itself on purpose",
        ["x.app.80131623.what"] = "A .NET app decided it could not continue safely and shut itself down immediately (\"fail fast\"). Some apps do this deliberately when they detect a freeze or a broken state.",
        ["x.app.80131623.fix"] = "Update the app.\nIf it happens often, report it to the app's developer.",

        ["x.app.80131506.title"] = "The .NET runtime itself failed",
        ["x.app.80131506.what"] = "The engine that runs .NET apps hit an internal error. Usually an app bug, sometimes a damaged .NET installation or faulty RAM if many .NET apps crash.",
        ["x.app.80131506.fix"] = "Update the app.\nRepair or reinstall the .NET runtime from Microsoft's site.\nIf many apps crash, test your RAM (Windows Memory Diagnostic).",

        // ---------------------------------------------------------------- Windows Update errors
        ["x.wu.0x80073D02.title"] = "The app was open, so it couldn't update",
        ["x.wu.0x80073D02.what"] = "A Store app could not update because it was running. It updates by itself once you close it. This is harmless.",
        ["x.wu.0x80073D02.fix"] = "Nothing to do. To update right away: close the app, then open Microsoft Store > Library > Get updates.",

        ["x.wu.0x800F0922.title"] = "The update could not finish installing",
        ["x.wu.0x800F0922.what"] = "Windows could not complete the update. Frequent causes: the small system partition is full, a VPN or firewall blocked the download, or .NET components failed.",
        ["x.wu.0x800F0922.fix"] = "Disconnect from VPN and retry.\nRun Settings > System > Troubleshoot > Other troubleshooters > Windows Update.\nSearch the update's KB number with this code on support.microsoft.com.",

        ["x.wu.0x80070002.title"] = "Update files were missing",
        ["x.wu.0x80070002.what"] = "Windows Update looked for downloaded files that were gone, often after an interrupted download.",
        ["x.wu.0x80070002.fix"] = "Restart the PC and check for updates again.\nRun the Windows Update troubleshooter.",

        ["x.wu.0x80070070.title"] = "Not enough disk space for the update",
        ["x.wu.0x80070070.what"] = "The update needs more free space than the system drive has.",
        ["x.wu.0x80070070.fix"] = "Free at least 20 GB on the system drive (Settings > System > Storage > Cleanup recommendations).\nCheck for updates again.",

        ["x.wu.0x80070643.title"] = "The installer failed",
        ["x.wu.0x80070643.what"] = "A generic installation failure. For Windows security updates of the recovery environment, it usually means the recovery partition is too small; for Defender or .NET updates, retrying often works.",
        ["x.wu.0x80070643.fix"] = "Restart and check for updates again.\nIf it's a \"Windows Recovery Environment\" update, Microsoft's article KB5028997 explains how to resize the recovery partition (or wait for Microsoft's fix).",

        ["x.wu.0x80073712.title"] = "Windows' component store is damaged",
        ["x.wu.0x80073712.what"] = "The files Windows uses to install updates are damaged, so updates cannot be applied.",
        ["x.wu.0x80073712.fix"] = SystemFilesSteps + "\nThen check for updates again.",

        ["x.wu.0x800F081F.title"] = "Windows could not find files it needed for the update",
        ["x.wu.0x800F081F.what"] = "The source files for a Windows component (often .NET Framework 3.5) were not available.",
        ["x.wu.0x800F081F.fix"] = "Run in Terminal (Admin): DISM /Online /Cleanup-Image /RestoreHealth\nCheck for updates again.",

        ["x.wu.0x8024402C.title"] = "Windows Update could not reach the server",
        ["x.wu.0x8024402C.what"] = "The update server name could not be found: no internet at that moment, a proxy, or a DNS problem.",
        ["x.wu.0x8024402C.fix"] = "Check your internet connection; disconnect from VPN or proxy.\nCheck for updates again.",

        ["x.wu.0x80244022.title"] = "The update server was busy",
        ["x.wu.0x80244022.what"] = "The update server answered \"service unavailable\". Windows retries later by itself. Harmless if it doesn't keep happening.",
        ["x.wu.0x80244022.fix"] = "Nothing to do; Windows retries automatically.",

        ["x.wu.0x8024001E.title"] = "The update was interrupted",
        ["x.wu.0x8024001E.what"] = "The update stopped because the PC was shutting down, going to sleep, or the update service restarted. Windows retries later.",
        ["x.wu.0x8024001E.fix"] = "Nothing to do if later updates succeed.\nIf it repeats, leave the PC on and plugged in for an hour after checking for updates.",

        ["x.wu.0x8007000E.title"] = "Not enough memory to install the update",
        ["x.wu.0x8007000E.what"] = "The update ran out of memory, usually because many apps were open.",
        ["x.wu.0x8007000E.fix"] = "Close other apps, restart the PC and check for updates again.",

        // ---------------------------------------------------------------- log entries
        ["x.ev.Kernel-Power/41.title"] = "The PC restarted without shutting down properly",
        ["x.ev.Kernel-Power/41.what"] = "Windows started again without a clean shutdown before. This is the trace left by a power cut, a held power button, a drained battery, a freeze, or a blue screen. On its own, it doesn't say which.",
        ["x.ev.Kernel-Power/41.fix"] = "If you held the power button because the PC froze, the freeze is the real problem: note what was running.\nCheck vents and temperatures, and the charger/battery on a laptop.\nInstall the latest drivers and BIOS from your PC maker.",

        ["x.ev.Application Hang/1002.title"] = "The app stopped responding and was closed",
        ["x.ev.Application Hang/1002.what"] = "The app froze (\"Not responding\") and was closed, by you or by Windows. Heavy files, a slow disk, low memory, or an app bug can cause it.",
        ["x.ev.Application Hang/1002.fix"] = "Update the app.\nIf it freezes on large files, check free memory and disk health in Vitals.",

        ["x.ev.Service Control Manager/7000.title"] = "A service or driver failed to start",
        ["x.ev.Service Control Manager/7000.what"] = "Windows tried to start a background service or driver and it failed. Often it belongs to a program that was uninstalled or a device that is no longer connected; then it's harmless.",
        ["x.ev.Service Control Manager/7000.fix"] = "If the name belongs to software you no longer use, it can be ignored or the leftover removed by reinstalling and uninstalling that software.\nIf it belongs to something you use, update or repair it.",

        ["x.ev.Service Control Manager/7009.title"] = "A service took too long to start",
        ["x.ev.Service Control Manager/7009.what"] = "A background service didn't answer within the time Windows allows during startup. Common with slow disks or busy startups; often harmless if the service works later.",
        ["x.ev.Service Control Manager/7009.fix"] = "Reduce startup apps (Task Manager > Startup apps).\nUpdate the software that owns the service.",

        ["x.ev.Service Control Manager/7031.title"] = "A service stopped unexpectedly",
        ["x.ev.Service Control Manager/7031.what"] = "A background service crashed. Windows may restart it automatically.",
        ["x.ev.Service Control Manager/7031.fix"] = "Update or repair the software that owns the service.\nInstall pending Windows updates.",

        ["x.ev.disk/7.title"] = "The disk has unreadable areas (bad blocks)",
        ["x.ev.disk/7.what"] = "Windows found places on the disk it could not read. This is a sign of a failing disk. Data stored there may be lost.",
        ["x.ev.disk/7.fix"] = "Back up your important files today.\nCheck the disk's health in Vitals with administrator rights.\nPlan to replace the disk.",

        ["x.ev.disk/51.title"] = "An error while moving memory to the disk",
        ["x.ev.disk/51.what"] = "Windows failed to write memory to the disk. A failing disk, a loose cable, or a flaky USB drive are typical causes.",
        ["x.ev.disk/51.fix"] = "If it concerns an external drive, try another cable and port.\nFor the internal disk, back up your files and check its health in Vitals.",

        ["x.ev.disk/153.title"] = "The disk needed several tries to read or write",
        ["x.ev.disk/153.what"] = "Some disk operations had to be retried. A few are harmless; many can mean a failing disk, a cable, power-saving issues, or old storage drivers.",
        ["x.ev.disk/153.fix"] = "Update storage drivers and SSD firmware from the maker.\nIf it's an external drive, try another cable and port.\nIf it keeps growing, back up and check disk health.",

        ["x.ev.Ntfs/55.title"] = "File system damage was detected",
        ["x.ev.Ntfs/55.what"] = "Windows found inconsistencies in the way files are stored on a drive. Sudden power loss can cause it; repeated reports can mean a failing disk.",
        ["x.ev.Ntfs/55.fix"] = "Run in Terminal (Admin): chkdsk C: /scan (replace C: by the drive concerned).\nIf it finds problems, run chkdsk C: /f and restart.\nBack up important files.",

        ["x.ev.storport/129.title"] = "The storage controller had to be reset",
        ["x.ev.storport/129.what"] = "A disk stopped answering and Windows reset its controller. You may have felt short freezes. Old SSD firmware, storage drivers or power-saving settings are common causes.",
        ["x.ev.storport/129.fix"] = "Update the SSD firmware and storage/chipset drivers.\nIf it continues, check disk health and back up your files.",

        ["x.ev.WHEA-Logger/18.title"] = "A fatal hardware error",
        ["x.ev.WHEA-Logger/18.what"] = "The processor or chipset reported an error it could not correct; the PC usually crashed or restarted. Causes: overheating, overclocking, unstable power, failing hardware.",
        ["x.ev.WHEA-Logger/18.fix"] = "Remove overclocking and reset the BIOS to defaults.\nCheck temperatures; clean vents and fans.\nUpdate the BIOS. If it repeats, have the hardware checked.",

        ["x.ev.WHEA-Logger/17.title"] = "The hardware corrected an error by itself",
        ["x.ev.WHEA-Logger/17.what"] = "A component (often a PCI Express link to the graphics card, SSD or Wi-Fi) reported an error it corrected. A few are harmless; thousands can slow the PC and point to a driver, BIOS or power-saving issue.",
        ["x.ev.WHEA-Logger/17.fix"] = "Update the BIOS and chipset drivers.\nIf there are very many, try turning off \"PCI Express Link State Power Management\" in the power plan's advanced settings.",

        // ---------------------------------------------------------------- fallbacks
        ["x.unknown.StopCode.title"] = "Windows stopped with a blue screen",
        ["x.unknown.StopCode.what"] = "Windows stopped to protect your data. We don't have a specific explanation for this code yet; most blue screens come from drivers, RAM, or overheating.",
        ["x.unknown.StopCode.fix"] = DriverSteps + "\n" + MemorySteps,

        ["x.unknown.LiveKernel.title"] = "A driver had a problem and Windows recovered",
        ["x.unknown.LiveKernel.what"] = "A driver failed and Windows recovered without a blue screen, saving a diagnostic report.",
        ["x.unknown.LiveKernel.fix"] = DriverSteps,

        ["x.unknown.AppException.title"] = "The app crashed",
        ["x.unknown.AppException.what"] = "The app closed because of an error inside it. Usually an app bug or a damaged installation.",
        ["x.unknown.AppException.fix"] = "Update the app.\nRepair or reinstall it.",

        ["x.unknown.Update.title"] = "An update failed to install",
        ["x.unknown.Update.what"] = "Windows could not install this update. If it succeeds on a later try, there's nothing to do.",
        ["x.unknown.Update.fix"] = "Restart the PC and check for updates again.\nRun the Windows Update troubleshooter.\nSearch the error code on support.microsoft.com.",

        ["x.unknown.Event.title"] = "Windows logged an error",
        ["x.unknown.Event.what"] = "Windows recorded an error from this component.",
        ["x.unknown.Event.fix"] = "Install pending Windows and driver updates.",

        // ---------------------------------------------------------------- headline templates
        ["x.head.bsod"] = "Blue screen",
        ["x.head.shutdown"] = "Unexpected restart",
        ["x.head.crash"] = "{0} closed unexpectedly",
        ["x.head.hang"] = "{0} stopped responding",
        ["x.head.livekernel"] = "Driver hiccup, recovered",
        ["x.head.service"] = "Service problem: {0}",
        ["x.head.storage"] = "Disk warning",
        ["x.head.hardware"] = "Hardware error",
        ["x.head.update"] = "Update failed: {0}",

        // Inline insight fragments; they parameterise the numbers and dates.
        ["ins.once"] = "Happened once, on {0}.",
        ["ins.per_day"] = "About {0} times a day, on {1} of the last {2} days.",
        ["ins.count"] = "{0} times, on {1} of the last {2} days.",
        ["ins.worse"] = "Getting more frequent lately.",
        ["ins.better"] = "Happening less often than before.",
        ["ins.new"] = "New: it started on {0}. Something that changed around then is the likely cause.",
        ["ins.steady"] = "Steady over the period: not getting worse.",
        ["ins.recent"] = "It happened again in the last 24 hours.",
        ["ins.after_update"] = "It started right after Windows installed {0} on {1}.",
        ["ins.shared_module"] = "{1} different apps crashed in {0}: the cause is probably that shared part (a driver, an add-on or Windows itself), not one app.",
        ["ins.gpu_driver"] = "Graphics card: {0}, driver {1} ({2}).",
        ["ins.after_driver"] = "It started right after the graphics driver changed to version {0} on {1}: that change is the most likely cause.",
        ["ins.in_driver"] = "The crash happened inside {0}, a part of the {1} driver: the app is the victim, the driver is the likely cause.",
    };
}
