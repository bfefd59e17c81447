using System.Globalization;
using Microsoft.Win32;

namespace Vitals.Core.Space;

/// <summary>An installed program, read from the Windows inventory.</summary>
public sealed record InstalledApp(string Name, string Publisher, long SizeBytes,
    DateTime? Installed, string Uninstall, string Key);

/// <summary>
/// The Windows inventory of installed programs: three registry views plus the
/// filters in <see cref="NeverListed"/>. Registry access only:
/// no process, no admin rights needed to read, and one unreadable key doesn't spoil the rest.
/// </summary>
public static class InstalledApps
{
    public static IReadOnlyList<InstalledApp> List()
    {
        // The same program is often listed twice (32 and 64 bit views): the record
        // with the larger size wins.
        var byKey = new Dictionary<string, InstalledApp>(StringComparer.OrdinalIgnoreCase);
        // 64-bit and 32-bit machine views plus the current user. On a 32-bit system both machine
        // views show the same keys, and the name merge below absorbs the repeat.
        foreach (var (hive, view) in new[] { (RegistryHive.LocalMachine, RegistryView.Registry64),
                 (RegistryHive.LocalMachine, RegistryView.Registry32), (RegistryHive.CurrentUser, RegistryView.Default) })
        {
            // One try per view: a failure drops the rest of that view only, never the other views.
            try
            {
                using var root = RegistryKey.OpenBaseKey(hive, view)
                    .OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                if (root == null)
                {
                    continue;
                }
                foreach (string sub in root.GetSubKeyNames())
                {
                    using var k = root.OpenSubKey(sub);
                    if (k == null)
                    {
                        continue;
                    }
                    InstalledApp? app = Read(k, sub);
                    if (app == null)
                    {
                        continue;
                    }
                    // Merged by display name, ignoring case. On equal sizes the first record seen
                    // stays, so the 64-bit machine view wins ties.
                    if (!byKey.TryGetValue(app.Name, out InstalledApp? prev) || prev.SizeBytes < app.SizeBytes)
                    {
                        byKey[app.Name] = app;
                    }
                }
            }
            catch (Exception)
            {
                // A hive that refuses access simply yields nothing for this view.
            }
        }
        // Largest first. Entries with no size read as 0 and come last.
        return [.. byKey.Values.OrderByDescending(a => a.SizeBytes)];
    }

    /// <summary>The record of one uninstall subkey; null when the entry is not an application.</summary>
    internal static InstalledApp? Read(RegistryKey k, string keyName)
    {
        string? name = k.GetValue("DisplayName") as string;
        string? uninstall = (k.GetValue("UninstallString") as string)?.Trim();
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(uninstall))
        {
            return null;
        }
        // Windows' own components and the entries that hang under a parent are not apps.
        if (k.GetValue("SystemComponent") is int sys && sys == 1
            || k.GetValue("ParentKeyName") != null || NeverListed(name))
        {
            return null;
        }
        string? release = k.GetValue("ReleaseType") as string;
        if (release != null
            && (release.Contains("Update", StringComparison.OrdinalIgnoreCase)
                || release.Contains("Hotfix", StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }
        // EstimatedSize is in KB. Multiplying by 1024L widens to long before the product, so
        // 3,000,000 KB gives 3,072,000,000 bytes without int overflow. A missing or non-DWORD
        // value gives 0.
        long size = k.GetValue("EstimatedSize") is int kb ? kb * 1024L : 0;
        string? dateText = k.GetValue("InstallDate") as string;
        // Only the eight-digit yyyyMMdd form parses. Anything else leaves the date null rather
        // than failing the entry.
        DateTime? installed = dateText != null
            && DateTime.TryParseExact(dateText, "yyyyMMdd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d) ? d : null;
        return new InstalledApp(name.Trim(), (k.GetValue("Publisher") as string ?? "").Trim(),
            size, installed, uninstall, keyName);
    }

    /// <summary>Runtimes, redistributables and other shared parts that are never listed.</summary>
    internal static bool NeverListed(string name)
        => new[] { "Microsoft Edge", "WebView2", "Redistributable", "Runtime",
            "Update Health", "Driver", "Windows App SDK", "Microsoft .NET Host" }
           .Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase));

    /// <summary>The program and the arguments of an uninstall string: a quoted path, one
    /// with arguments, or the bare MSI code of an MSIEXEC uninstall.</summary>
    public static (string program, string arguments) Command(InstalledApp app)
    {
        string cmd = app.Uninstall;
        if (cmd.StartsWith("MsiExec.exe", StringComparison.OrdinalIgnoreCase))
        {
            // Everything from the first '{' on is kept with /X in front. For example, MsiExec.exe
            // /I{code} becomes msiexec.exe with /X{code}. With no brace, the arguments are just
            // /X.
            return ("msiexec.exe", "/X" + cmd[(cmd.IndexOf('{') is >= 0 and int i ? i : cmd.Length)..]);
        }
        if (cmd.StartsWith('"'))
        {
            int end = cmd.IndexOf('"', 1);
            // With no closing quote, the quotes are stripped and the whole string is the program,
            // with no arguments.
            return end > 0 ? (cmd[1..end], cmd[(end + 1)..].Trim()) : (cmd.Trim('"'), "");
        }
        int e = cmd.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return e > 0 ? (cmd[..(e + 4)], cmd[(e + 4)..].Trim()) : (cmd, "");
    }
}
