/*
 * English text for a set of PC health findings, held as one static lookup table from string keys
 * to format strings. Each finding uses four entries under a shared prefix: a title, a "why"
 * explanation, an expected impact, and fix steps. Text that depends on measurements has numbered
 * placeholders, such as {0}, to be filled with composite formatting. Entries of one finding share
 * one argument order, so a single argument list can fill all four. Fix texts hold several steps
 * joined by "\n", one step per line.
 */
namespace Vitals.Core.Text;

/// <summary>
/// Static with one static readonly member, so the table is built once, when the type is first used.
/// Being internal, it is visible only inside its own assembly.
/// </summary>
internal static class English
{
    /// <summary>
    /// Keys use the default ordinal, case-sensitive comparer, so a lookup must match the key
    /// exactly. Reading a missing key through the indexer throws KeyNotFoundException. In this
    /// index-initializer form, a repeated key overwrites the earlier value without an error.
    /// Placeholders need not appear in order or all at once. For example, "disk.space.system.why"
    /// uses {3} before {1}, and "boot.slow_apps.title" uses only {1}. With string.Format, an
    /// argument list too short for the highest index throws FormatException, and extra arguments
    /// are ignored. A literal brace in any value would have to be doubled.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Strings = new Dictionary<string, string>
    {
        // ---------------------------------------------------------------------
        // DiskSpaceRule
        // ---------------------------------------------------------------------

        ["disk.space.system.title"] = "Your system drive {0} is almost full ({1} free)",
        ["disk.space.system.why"] =
            "Only {3}% of {0} is free ({1} of {2}). Windows needs room for updates, its page file and temporary files; when the system drive fills up, updates fail and the PC gets slower.",
        ["disk.space.system.impact"] =
            "Freeing 20-30 GB lets updates install again and removes slowdowns caused by a full disk.",
        ["disk.space.system.fix"] =
            "Open Settings > System > Storage and turn on Storage Sense.\n" +
            "Click \"Cleanup recommendations\" and remove what you don't need (old downloads, temporary files, Windows Update leftovers).\n" +
            "Move large personal files (videos, photos) to another drive or to the cloud.\n" +
            "Uninstall programs you no longer use (Settings > Apps > Installed apps, sort by size).",

        ["disk.space.data.title"] = "Drive {0} is almost full ({1} free)",
        ["disk.space.data.why"] =
            "Only {3}% of {0} is free ({1} of {2}). This is not your Windows drive, so it won't slow the PC, but you may soon be unable to save files there.",
        ["disk.space.data.impact"] = "Avoids \"disk full\" errors when saving to this drive.",
        ["disk.space.data.fix"] =
            "Open the drive in File Explorer and sort folders by size to find what takes the space.\n" +
            "Move or delete large files you no longer need.",

        // ---------------------------------------------------------------------
        // SmartHealthRule
        // ---------------------------------------------------------------------

        ["disk.failing.title"] = "Your disk {0} reports that it is failing",
        ["disk.failing.why"] =
            "The disk itself reports a health problem (failed checks or errors it could not correct). Disks that report this often stop working without further warning.",
        ["disk.failing.impact"] = "Backing up now is what protects your files; nothing else on this list matters as much.",
        ["disk.failing.fix"] =
            "Back up your important files today (an external drive, OneDrive or another cloud).\n" +
            "Plan to replace the disk; a technician can copy (clone) Windows to the new one.\n" +
            "Until then, avoid filling the disk and keep the PC cool.",

        ["disk.wear.title"] = "Your SSD {0} has used {1}% of its life",
        ["disk.wear.why"] =
            "SSDs can only be written a limited number of times. {0} reports {1}% of its rated endurance used. It still works, but the closer it gets to 100%, the higher the risk of failure.",
        ["disk.wear.impact"] = "Knowing early gives you time to back up and replace the disk on your schedule.",
        ["disk.wear.fix"] =
            "Make sure your important files are backed up.\n" +
            "Plan to replace the SSD in the coming months; a technician can clone Windows to the new one.",

        ["disk.hot.title"] = "Your disk {0} is running hot ({1} °C)",
        ["disk.hot.why"] =
            "{0} reported {1} °C. Above about 70 °C disks slow themselves down to cool off, and lasting heat shortens their life.",
        ["disk.hot.impact"] = "Better cooling can remove sudden slowdowns during big file copies.",
        ["disk.hot.fix"] =
            "Make sure the air vents are not blocked (don't use a laptop on a bed or cushion).\n" +
            "Clean dust from the vents with compressed air.\n" +
            "In a desktop PC, check that the case fans work.",

        // ---------------------------------------------------------------------
        // HddOnSystemDriveRule
        // ---------------------------------------------------------------------

        ["disk.hdd.title"] = "Windows runs on a spinning hard disk",
        ["disk.hdd.why"] =
            "This PC has no SSD: Windows is on a mechanical hard disk ({0}). Mechanical disks are 5 to 20 times slower for the small reads Windows does all the time. This is the most common reason an older PC feels slow.",
        ["disk.hdd.impact"] =
            "Replacing it with an SSD typically cuts startup time to under a minute and makes everything feel faster. It is the best upgrade for the money.",
        ["disk.hdd.fix"] =
            "Buy an SATA SSD at least as large as the space you use (a 500 GB SSD is inexpensive).\n" +
            "Have it installed and Windows cloned to it (most computer shops do this quickly), or reinstall Windows on it.",

        // ---------------------------------------------------------------------
        // BatteryWearRule
        // ---------------------------------------------------------------------

        ["battery.worn.title"] = "Your battery holds {0}% of its original charge",
        ["battery.worn.why"] =
            "When new, the battery held {3:0.0} Wh. A full charge now holds {2:0.0} Wh ({0}%), after {1} charge cycles. All batteries wear with use; below about 80%, you will notice shorter battery life.",
        ["battery.worn.impact"] = "A new battery restores the original battery life. Settings can only slow further wear.",
        ["battery.worn.fix"] =
            "If battery life is too short for you, ask the manufacturer or a repair shop for a battery replacement.\n" +
            "To slow wear: if your PC offers a \"battery charge limit\" (often 80%) in its manufacturer app, turn it on when you mostly work plugged in.\n" +
            "Avoid heat: don't leave the laptop in a hot car or on soft surfaces.",

        ["battery.ok.title"] = "Battery is in good shape ({0}%)",
        ["battery.ok.why"] =
            "A full charge holds {2:0.0} Wh of the original {3:0.0} Wh ({0}%), after {1} charge cycles. That is normal.",
        ["battery.ok.impact"] = "Nothing to do.",
        ["battery.ok.fix"] = "No action needed.",

        // ---------------------------------------------------------------------
        // BootSlowRule
        // ---------------------------------------------------------------------

        ["boot.slow.title"] = "Startup takes {0}",
        ["boot.slow.why"] =
            "Over your last {1} startups, Windows typically took {0} to reach a usable desktop. " +
            "On a healthy PC with an SSD this is usually under 30 seconds. Apps that start with Windows are the usual cause.",
        ["boot.slow.impact"] = "Turning off unneeded startup apps typically saves 10 to 40 seconds per startup.",
        ["boot.slow.fix"] =
            "Open Task Manager (Ctrl+Shift+Esc) > Startup apps.\n" +
            "Sort by \"Startup impact\" and disable apps you don't need right away (updaters, launchers, chat apps). Disabling does not uninstall them.\n" +
            "Restart and check the difference.",

        ["boot.slow_apps.title"] = "Some apps add {1} to every startup",
        ["boot.slow_apps.why"] =
            "Windows measured these apps slowing down startup: {0}. They keep loading while you are trying to use the PC.",
        ["boot.slow_apps.impact"] = "Disabling them at startup can save about {1} each time you turn on the PC.",
        ["boot.slow_apps.fix"] =
            "Open Task Manager (Ctrl+Shift+Esc) > Startup apps.\n" +
            "Disable the apps listed above if you don't need them the moment Windows starts. You can still open them yourself later.\n" +
            "Restart to confirm the gain.",

        // ---------------------------------------------------------------------
        // StartupCountRule
        // ---------------------------------------------------------------------

        ["startup.many.title"] = "{0} apps start automatically with Windows",
        ["startup.many.why"] =
            "{0} apps are set to start with Windows (for example {1}). Each one takes memory and time at startup. Exact timings need administrator access, so this is an estimate.",
        ["startup.many.impact"] = "Trimming the list usually makes startup and the first minutes noticeably smoother.",
        ["startup.many.fix"] =
            "Open Task Manager (Ctrl+Shift+Esc) > Startup apps.\n" +
            "Disable what you don't need right away: updaters, game launchers, chat apps, \"helpers\". Keep your antivirus and audio/touchpad tools.\n" +
            "Restart and check the difference.",

        // ---------------------------------------------------------------------
        // EventLogRules
        // ---------------------------------------------------------------------

        ["stability.bsod.title"] = "Blue screens: {0} in the last {1} days",
        ["stability.bsod.why"] =
            "Windows stopped with a blue screen {0} time(s) in {1} days (stop codes: {2}). Blue screens are almost always caused by a driver, faulty memory, or overheating, rarely by Windows itself.",
        ["stability.bsod.impact"] = "Fixing the cause stops the crashes and the risk of losing unsaved work.",
        ["stability.bsod.fix"] =
            "Install pending updates in Settings > Windows Update, including \"Optional updates\" > driver updates.\n" +
            "Get the latest drivers from your PC maker's support site (graphics, chipset, Wi-Fi, storage), not from driver-updater tools.\n" +
            "If you added hardware or installed a driver recently, undo that change.\n" +
            "If blue screens continue, run Windows Memory Diagnostic (search it in the Start menu).",

        ["stability.shutdown.title"] = "Your PC shut off unexpectedly {0} time(s)",
        ["stability.shutdown.why"] =
            "In the last {1} days, Windows restarted {0} time(s) without shutting down properly. This happens when the power is cut, the power button is held, the battery runs flat, or the PC freezes or overheats.",
        ["stability.shutdown.impact"] = "If it wasn't you, finding the cause avoids lost work and possible file damage.",
        ["stability.shutdown.fix"] =
            "If you held the power button because the PC froze, note what you were doing; that is the clue.\n" +
            "Check the vents are clear and the PC isn't overheating.\n" +
            "On a laptop, check that the charger and battery work; on a desktop, try another power outlet.\n" +
            "Install the latest drivers and BIOS/firmware from your PC maker.",

        ["stability.app_crash.title"] = "{0} crashed {1} times",
        ["stability.app_crash.why"] =
            "{0} closed unexpectedly or stopped responding {1} times in the last {2} days (the failing part was {3}). Other apps that crashed several times: {4}.",
        ["stability.app_crash.impact"] = "Updating or repairing the app usually stops the crashes.",
        ["stability.app_crash.fix"] =
            "Update the app to its latest version.\n" +
            "If it continues, repair or reinstall it (Settings > Apps > Installed apps > ... > Modify/Repair or Uninstall).\n" +
            "If several apps crash, install pending Windows updates and graphics driver updates.",

        ["stability.live_kernel.gpu.title"] = "Your graphics driver reset itself {0} times",
        ["stability.live_kernel.gpu.why"] =
            "In the last {1} days the graphics driver stopped responding and Windows restarted it {0} times. You may have seen the screen go black or flicker for a moment.",
        ["stability.live_kernel.gpu.impact"] = "An updated graphics driver usually ends these freezes.",
        ["stability.live_kernel.gpu.fix"] =
            "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.\n" +
            "Install pending Windows updates.\n" +
            "If it happens while gaming or under load, check for overheating (clean the vents).",

        ["stability.live_kernel.title"] = "A device driver hiccuped {0} times",
        ["stability.live_kernel.why"] =
            "In the last {1} days, Windows detected and recovered from {0} problems in a hardware driver without crashing. You may have noticed short freezes.",
        ["stability.live_kernel.impact"] = "Often harmless, but updating drivers can remove short freezes.",
        ["stability.live_kernel.fix"] =
            "Install pending Windows updates, including optional driver updates.\n" +
            "Install the latest drivers from your PC maker's support site.",

        ["stability.service.title"] = "Some Windows services keep failing",
        ["stability.service.why"] =
            "These services failed to start or stopped unexpectedly several times in the last {1} days: {0}. Often this belongs to an uninstalled or outdated program.",
        ["stability.service.impact"] = "Usually minor; fixing it can remove startup delays and error popups.",
        ["stability.service.fix"] =
            "If the name belongs to a program you removed, reinstall then properly uninstall it, or ignore it.\n" +
            "If it belongs to a program you use, update or repair that program.\n" +
            "Install pending Windows updates.",

        ["stability.noisy.title"] = "{0} keeps logging errors",
        ["stability.noisy.why"] =
            "The component \"{0}\" logged {1} errors in the last {2} days. Repeated errors from the same driver can be harmless, but they can also explain a device that misbehaves.",
        ["stability.noisy.impact"] = "Probably small. Worth a driver update if the related device (touchpad, Wi-Fi, sound...) acts up.",
        ["stability.noisy.fix"] =
            "Install the latest drivers from your PC maker's support site.\n" +
            "Install optional driver updates in Settings > Windows Update > Advanced options > Optional updates.",

        // ---------------------------------------------------------------------
        // DiskErrorRules
        // ---------------------------------------------------------------------

        ["disk.errors.title"] = "Your disk reported read or write errors",
        ["disk.errors.why"] =
            "Windows logged {0} serious disk errors in the last {1} days (unreadable areas, failed paging or file system damage). " +
            "These are early signs of a failing disk or a bad connection.",
        ["disk.errors.impact"] = "Acting now protects your files; a failing disk rarely gets better.",
        ["disk.errors.fix"] =
            "Back up your important files today.\n" +
            "Run Vitals' deeper check (admin) to read the disk's own health counters.\n" +
            "Run in Terminal (Admin): chkdsk C: /scan\n" +
            "If errors continue, replace the disk.",

        ["disk.retries.title"] = "Your disk needed {0} retries or resets",
        ["disk.retries.why"] =
            "In the last {1} days Windows had to retry or reset disk operations {0} times. " +
            "This causes short freezes and can come from storage drivers, SSD firmware, power saving, a cable, or an aging disk.",
        ["disk.retries.impact"] = "Fixing it removes short freezes and lowers the risk of data loss.",
        ["disk.retries.fix"] =
            "Update the SSD firmware and storage/chipset drivers from the makers' sites.\n" +
            "For an external drive, try another cable and port.\n" +
            "If the count keeps growing, back up and check the disk's health.",

        // ---------------------------------------------------------------------
        // HardwareErrorRules
        // ---------------------------------------------------------------------

        ["hardware.fatal.title"] = "The hardware reported a fatal error",
        ["hardware.fatal.why"] =
            "In the last {1} days the processor or chipset reported {0} error(s) it could not correct. These usually come with crashes or restarts. Causes: heat, overclocking, unstable power, or failing hardware.",
        ["hardware.fatal.impact"] = "Finding the cause stops sudden crashes and protects the hardware.",
        ["hardware.fatal.fix"] =
            "Remove any overclocking and reset the BIOS to defaults.\n" +
            "Clean the vents and fans; check temperatures.\n" +
            "Update the BIOS/firmware from your PC maker.\n" +
            "If it repeats, have the hardware checked.",

        ["hardware.corrected.title"] = "The hardware is correcting many errors",
        ["hardware.corrected.why"] =
            "Windows logged {0} corrected hardware errors in {1} days. Each one was fixed on the spot, but so many usually point to a driver, BIOS or power-saving issue on a PCI Express device (graphics, SSD, Wi-Fi).",
        ["hardware.corrected.impact"] = "Usually small; fixing it can remove stutters.",
        ["hardware.corrected.fix"] =
            "Update the BIOS and chipset drivers from your PC maker.\n" +
            "In the power plan's advanced settings, try turning off \"PCI Express Link State Power Management\".",

        // ---------------------------------------------------------------------
        // MemoryRules
        // ---------------------------------------------------------------------

        ["memory.commit.title"] = "Windows is running out of memory",
        ["memory.commit.why"] =
            "Programs have reserved {1}% of all the memory Windows can provide (RAM plus page file, with {0} of RAM). Near 100%, apps get slow, freeze, or Windows warns \"low memory\".",
        ["memory.commit.impact"] = "Closing or removing memory-heavy apps makes the PC responsive again; more RAM is the lasting fix.",
        ["memory.commit.fix"] =
            "Open Task Manager (Ctrl+Shift+Esc) > Processes and sort by Memory to see what uses it.\n" +
            "Close browser tabs and apps you are not using, and disable unneeded startup apps.\n" +
            "If this happens often, consider adding RAM (8 GB is a minimum today, 16 GB comfortable).",

        ["memory.load.title"] = "Memory is {1}% full right now",
        ["memory.load.why"] =
            "At the moment of the check, {1}% of your {0} of RAM was in use. That can be normal with many browser tabs open; if the PC also feels slow, memory is the likely reason.",
        ["memory.load.impact"] = "Fewer apps running at once means less waiting when you switch between them.",
        ["memory.load.fix"] =
            "Open Task Manager (Ctrl+Shift+Esc) > Processes and sort by Memory.\n" +
            "Close what you don't need and disable unneeded startup apps.\n" +
            "If it happens every day, consider adding RAM.",

        // ---------------------------------------------------------------------
        // CpuThrottleRule
        // ---------------------------------------------------------------------

        ["cpu.throttled.title"] = "Your processor runs at {0}% of its speed under load",
        ["cpu.throttled.why"] =
            "During a short test with the processor fully busy, it ran at only {0}% of its rated speed while plugged in (power plan: {1}). This usually means it is too hot (dust, blocked vents, old thermal paste) or a power setting limits it.",
        ["cpu.throttled.impact"] = "Fixing the cause can make heavy tasks (video calls, large files, games) noticeably faster.",
        ["cpu.throttled.fix"] =
            "Check Settings > System > Power & battery > Power mode: choose \"Balanced\" or \"Best performance\".\n" +
            "Clean dust from the vents and make sure air can flow (not on a bed or cushion).\n" +
            "If the PC is several years old and very hot, a technician can replace the thermal paste.",

        ["cpu.slow.battery.title"] = "On battery, the processor runs at {0}% of its speed",
        ["cpu.slow.battery.why"] =
            "During a short test on battery the processor ran at {0}% of its rated speed (power plan: {1}). Windows often limits speed on battery to save power, so this may be expected.",
        ["cpu.slow.battery.impact"] = "Plug in or change the power mode when you need full speed.",
        ["cpu.slow.battery.fix"] =
            "When you need full speed, plug in the charger.\n" +
            "Or set Settings > System > Power & battery > Power mode to \"Best performance\" (uses more battery).",

        // ---------------------------------------------------------------------
        // DeviceProblemsRule
        // ---------------------------------------------------------------------

        ["drivers.problem.title"] = "{0} is not working properly",
        ["drivers.problem.why"] =
            "Windows reports a problem with this device: {1} (code {2}). Until it is fixed, whatever depends on it may not work.",
        ["drivers.problem.impact"] = "Fixing it brings the device back; it is usually a driver issue, rarely the hardware itself.",
        ["drivers.problem.fix"] =
            "Restart the PC: many device problems clear after a restart.\n" +
            "Open Device Manager (right-click Start), find {0}, right-click it and choose Update driver, then Search automatically.\n" +
            "Still not working: Windows Update > Advanced options > Optional updates may offer its driver. Otherwise get it from {3}'s official support page, never from a driver-download site.",

        // ---------------------------------------------------------------------
        // SecurityRules
        // ---------------------------------------------------------------------

        ["security.two_av.title"] = "Two antivirus programs are scanning at the same time",
        ["security.two_av.why"] =
            "{0} and Microsoft Defender both have real-time protection on. Each one scans the files the other opens, which can slow the PC and occasionally cause conflicts. Usually Windows switches Defender to standby when another antivirus is installed; here both are active.",
        ["security.two_av.impact"] = "Keeping one real-time scanner usually makes opening files and apps a little faster.",
        ["security.two_av.fix"] =
            "Decide which one you want to keep: Microsoft Defender is free and built in; {0} may be a paid subscription.\n" +
            "To keep {0}: check in its settings that it is registered as your antivirus; Windows then puts Defender on standby by itself.\n" +
            "To keep Defender: uninstall {0} from Settings > Apps, then restart.",

        ["security.no_av.title"] = "No antivirus is protecting this PC",
        ["security.no_av.why"] =
            "Windows reports that no antivirus is turned on, including Microsoft Defender. Without one, malicious files are not blocked.",
        ["security.no_av.impact"] = "Turning protection back on is free and takes a minute.",
        ["security.no_av.fix"] =
            "Open Windows Security (search it in the Start menu) > Virus & threat protection.\n" +
            "Turn on Real-time protection, or turn on your other antivirus if you use one.\n" +
            "If an antivirus subscription expired, either renew it or uninstall it so Microsoft Defender takes over.",

        ["security.av_outdated.title"] = "Your antivirus definitions are out of date",
        ["security.av_outdated.why"] =
            "{0} reports that its virus definitions are not up to date, so recent threats may not be recognised.",
        ["security.av_outdated.impact"] = "Updated definitions catch the newest threats.",
        ["security.av_outdated.fix"] =
            "Open your antivirus and run an update (for Defender: Windows Security > Virus & threat protection > Protection updates).\n" +
            "If it can't update, check your internet connection and subscription.",

        // ---------------------------------------------------------------------
        // PendingUpdateRule
        // ---------------------------------------------------------------------

        ["update.stuck.title"] = "An update keeps failing to install",
        ["update.stuck.why"] =
            "\"{0}\" failed to install {1} times in the last {2} days (error {3}). Windows retries it again and again, which wastes time and bandwidth. In total {4} update(s) are stuck like this.",
        ["update.stuck.impact"] = "Unblocking updates brings security fixes and stops the repeated download attempts.",
        ["update.stuck.fix"] =
            "Restart the PC, then open Settings > Windows Update and click \"Check for updates\".\n" +
            "Make sure the system drive has at least 20 GB free.\n" +
            "Run Settings > System > Troubleshoot > Other troubleshooters > Windows Update.\n" +
            "Search the error code {3} on support.microsoft.com for the specific fix.",

        // ---------------------------------------------------------------------
        // SleepAnalysisRules (Vitals.Sleep)
        // ---------------------------------------------------------------------

        ["sleep.drain.title"] = "Your laptop uses {0}% of its battery an hour while asleep",
        ["sleep.drain.why"] =
            "Over {2} hours of sleep on battery, the battery dropped about {0}% every hour. A night in sleep could cost around {1}% of a full charge. A well-behaved laptop loses well under 1% an hour asleep. Usually an app, a driver or a network adapter keeps it from sleeping deeply.",
        ["sleep.drain.impact"] = "Fixing it means finding your laptop ready in the morning instead of drained.",
        ["sleep.drain.fix"] =
            "Open Terminal (Admin) and run: powercfg /sleepstudy. Open the report it creates: it names what kept the laptop busy while asleep.\n" +
            "Update the apps and drivers it names, or close them before closing the lid.\n" +
            "In Settings > System > Power & battery, consider \"Hibernate after\" a few hours of sleep: hibernation uses no battery.\n" +
            "Update the BIOS and drivers from your PC maker; sleep bugs are often fixed there.",

        ["sleep.wakes.title"] = "Your PC woke up {0} times at night",
        ["sleep.wakes.why"] =
            "In the last {1} days, your PC woke from sleep {0} times between midnight and 6 am. Windows names the most frequent cause: {2}.",
        ["sleep.wakes.impact"] = "Stopping needless wakes saves battery and avoids a warm, noisy PC at night.",
        ["sleep.wakes.fix"] =
            "If the cause is a device (mouse, keyboard, network adapter): in Device Manager, open it > Power Management and untick \"Allow this device to wake the computer\".\n" +
            "If it is a timer or update: in Settings > System > Power & battery, review wake timers, or set active hours in Windows Update.\n" +
            "Run in Terminal (Admin): powercfg /lastwake to see the latest cause.",

        ["sleep.wakes_unknown.title"] = "Your PC woke up {0} times at night",
        ["sleep.wakes_unknown.why"] =
            "In the last {1} days, your PC woke from sleep {0} times between midnight and 6 am, and Windows did not record why. Usually a device such as a mouse or network adapter, a wake timer or Windows Update.",
        ["sleep.wakes_unknown.impact"] = "Stopping needless wakes saves battery and avoids a warm, noisy PC at night.",
        ["sleep.wakes_unknown.fix"] =
            "Run in Terminal (Admin): powercfg /devicequery wake_armed to list devices allowed to wake the PC.\n" +
            "In Device Manager, for each one you don't need: open it > Power Management and untick \"Allow this device to wake the computer\".\n" +
            "Run powercfg /waketimers to see scheduled wakes.",

        // ---------------------------------------------------------------------
        // NetworkRules (Vitals.Network)
        // ---------------------------------------------------------------------

        ["network.drops.title"] = "Your Wi-Fi dropped {0} times",
        ["network.drops.why"] =
            "In the last {1} days the Wi-Fi connection to {2} was lost {0} times without you asking. Each drop interrupts calls, downloads and video. Usual causes: a weak signal, a crowded channel, the router, or the adapter's power saving.",
        ["network.drops.impact"] = "A stable connection ends the interruptions in calls and downloads.",
        ["network.drops.fix"] =
            "Move closer to the router, or prefer its 5 GHz network if it has one.\n" +
            "Restart the router and check for its firmware update.\n" +
            "In Device Manager > Network adapters > your Wi-Fi > Power Management, untick \"Allow the computer to turn off this device to save power\".\n" +
            "Install the latest Wi-Fi driver from your PC maker.",

        ["network.weak.title"] = "Weak Wi-Fi signal ({0}%)",
        ["network.weak.why"] =
            "The signal from {1} is at {0}% ({2}). Below about 40%, speed falls sharply and the connection drops more often.",
        ["network.weak.impact"] = "A stronger signal often doubles the real speed and stops drops.",
        ["network.weak.fix"] =
            "Move closer to the router, or remove obstacles (walls, metal, aquariums) between them.\n" +
            "Prefer the router's 5 GHz network for speed close by, 2.4 GHz for range.\n" +
            "A mesh system or a repeater helps in a large home.",

        ["network.loss.title"] = "Your router lost {0}% of replies",
        ["network.loss.why"] =
            "During the checkup, {0}% of quick test messages to your router got no answer. Lost packets make pages hang and calls break up. The link to the router, or the router itself, is struggling.",
        ["network.loss.impact"] = "A clean link to the router makes everything online feel faster.",
        ["network.loss.fix"] =
            "Restart the router (unplug it for 30 seconds).\n" +
            "If you use Wi-Fi, move closer or try a cable.\n" +
            "Run Settings > System > Troubleshoot > Other troubleshooters > Network and Internet.\n" +
            "If it continues, call your internet provider: the router may need replacing.",

        // ---------------------------------------------------------------------
        // CoolingRules (Vitals.Thermal)
        // ---------------------------------------------------------------------

        ["cooling.shutdown.title"] = "Your PC shut down to protect itself from heat",
        ["cooling.shutdown.why"] =
            "Windows recorded {0} emergency shutdown(s) in the last {1} days because a temperature sensor reached its critical limit. This happens when cooling can no longer keep up: dust, a blocked vent, a failing fan or dried-out thermal paste.",
        ["cooling.shutdown.impact"] = "Restoring proper cooling stops sudden shutdowns and protects the hardware from lasting heat damage.",
        ["cooling.shutdown.fix"] =
            "Make sure the vents are not blocked (don't use a laptop on a bed or cushion).\n" +
            "Clean the dust from the vents and fans with compressed air.\n" +
            "Listen for the fan: if it is silent, rattling or always at full speed, have it checked.\n" +
            "On a PC several years old, a technician can replace the thermal paste.",

        ["cooling.limited.title"] = "Firmware held the processor back {0} times",
        ["cooling.limited.why"] =
            "In the last {1} days, Windows logged {0} times that the PC's firmware limited the processor's speed. Firmware does this when the processor gets too hot or the power supply cannot keep up, so work slows down without warning.",
        ["cooling.limited.impact"] = "Better cooling, or the right charger and power mode, gives back the lost speed.",
        ["cooling.limited.fix"] =
            "Clean the vents and fans; keep the air flowing (not on a bed or cushion).\n" +
            "On a laptop, use the original charger: a weaker one makes firmware hold the processor back.\n" +
            "In Settings > System > Power & battery, choose \"Balanced\" or \"Best performance\".\n" +
            "Update the BIOS from your PC maker; thermal settings are often improved there.",

        ["cooling.gpu.title"] = "Your graphics chip is at {0} °C",
        ["cooling.gpu.why"] =
            "{1} reported {0} °C during the checkup. At rest, graphics chips usually stay well under 70 °C; this hot, the chip slows down to protect itself, and games or video may stutter.",
        ["cooling.gpu.impact"] = "Bringing the temperature down removes stutters and helps the graphics card last longer.",
        ["cooling.gpu.fix"] =
            "Close games or apps that use the graphics chip in the background and check again.\n" +
            "Clean the dust from the vents and the graphics card's fans.\n" +
            "Make sure the case or laptop gets fresh air.\n" +
            "Install the latest graphics driver from your PC maker or from Intel/AMD/NVIDIA.",
    };
}
