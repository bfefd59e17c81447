using System.Xml.Linq;
using Microsoft.Win32;
using Vitals.Core.Model;
using Vitals.Core.Remedies;

namespace Vitals.Core.Collectors;

/// <summary>
/// What starts with Windows: the Run keys, the Startup folders and the scheduled tasks that run
/// at sign-in. Each entry's Key is the value or file name Windows keeps its on/off state under
/// (Explorer\StartupApproved\&lt;ApprovedSub&gt;), or the task's path.
/// </summary>
public static class StartupItems
{
    private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

    /// <summary>Every source read on its own: one that can't be read is noted, the rest still come back.</summary>
    public static List<StartupItem> Read(CollectorContext ctx, string collector)
    {
        var items = new List<StartupItem>();
        void From(string what, Func<IEnumerable<StartupItem>> read) => ctx.Try(collector, what, () => items.AddRange(read()));
        From("Run key (user)", () => RunKey(Registry.CurrentUser, Run, StartupSource.RunKeyUser, "Run"));
        From("Run key (machine)", () => RunKey(Registry.LocalMachine, Run, StartupSource.RunKeyMachine, "Run"));
        From("Run key (32-bit)", () => RunKey(Registry.LocalMachine,
            @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", StartupSource.RunKeyMachine, "Run32"));
        From("Startup folder (user)", () => Folder(Environment.SpecialFolder.Startup,
            Registry.CurrentUser, StartupSource.StartupFolderUser));
        From("Startup folder (all users)", () => Folder(Environment.SpecialFolder.CommonStartup,
            Registry.LocalMachine, StartupSource.StartupFolderCommon));
        From("Sign-in tasks", () => LogonTasks(TaskSchedulerSwitch.Schtasks(new ProcessRunner(), "/Query /XML ONE")));
        return items;
    }

    /// <summary>A StartupApproved value: an odd first byte is turned off, no value is on.</summary>
    internal static bool Enabled(byte[]? approved) => approved is not { Length: > 0 } || approved[0] % 2 == 0;

    private static List<StartupItem> RunKey(RegistryKey hive, string path, StartupSource source, string sub)
    {
        using var key = hive.OpenSubKey(path);
        if (key is null) return [];
        using var approved = hive.OpenSubKey(Approved + sub);
        return [.. key.GetValueNames().Where(n => n.Length > 0).Select(n => new StartupItem(
            n, key.GetValue(n)?.ToString() ?? "", source, Enabled(approved?.GetValue(n) as byte[]), n, sub))];
    }

    private static List<StartupItem> Folder(Environment.SpecialFolder folder, RegistryKey hive, StartupSource source)
    {
        string dir = Environment.GetFolderPath(folder);
        if (!Directory.Exists(dir)) return [];
        using var approved = hive.OpenSubKey(Approved + "StartupFolder");
        return [.. Directory.GetFiles(dir)
            .Where(f => !Path.GetFileName(f).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
            .Select(f => new StartupItem(Path.GetFileNameWithoutExtension(f), f, source,
                Enabled(approved?.GetValue(Path.GetFileName(f)) as byte[]), Path.GetFileName(f), "StartupFolder"))];
    }

    /// <summary>
    /// The tasks with a sign-in trigger in <c>schtasks /Query /XML ONE</c>: a &lt;Tasks&gt; root where
    /// a comment holding each task's path comes before the task. Windows' own tasks are not startup apps.
    /// </summary>
    internal static List<StartupItem> LogonTasks(string xml)
    {
        var items = new List<StartupItem>();
        string? path = null;
        foreach (var node in XDocument.Parse(xml).Root!.Nodes())
        {
            if (node is XComment c) path = c.Value.Trim();
            else if (node is XElement task && path is not null
                     && !path.StartsWith(@"\Microsoft\", StringComparison.OrdinalIgnoreCase)
                     && task.Descendants().Any(e => e.Name.LocalName == "LogonTrigger"))
                items.Add(new StartupItem(path[(path.LastIndexOf('\\') + 1)..],
                    task.Descendants().FirstOrDefault(e => e.Name.LocalName == "Command")?.Value ?? "",
                    StartupSource.LogonTask, TaskSchedulerSwitch.Enabled(task), path));
        }
        return items;
    }
}
