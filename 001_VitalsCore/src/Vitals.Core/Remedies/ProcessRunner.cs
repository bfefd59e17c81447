using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Vitals.Core.Remedies;

/// <summary>
/// Starts a program directly (no shell, no window) and hands each line it prints to the
/// caller as it comes. Cancelling kills the program and everything it started.
/// </summary>
public sealed partial class ProcessRunner : ICommandRunner
{
    public CommandResult Run(string exe, string arguments, Action<string>? onLine = null,
        CancellationToken cancel = default)
    {
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo(exe, arguments)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true,
            },
        };
        var output = new StringBuilder();
        void Line(string? line)
        {
            if (line is null) return;
            lock (output)
            {
                output.AppendLine(line);
                onLine?.Invoke(line);
            }
        }
        process.OutputDataReceived += (_, e) => Line(e.Data);
        process.ErrorDataReceived += (_, e) => Line(e.Data);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        using (cancel.Register(() => { try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { } }))
            process.WaitForExit();
        cancel.ThrowIfCancellationRequested();
        return new CommandResult(process.ExitCode, output.ToString());
    }

    /// <summary>
    /// The percentage a progress line shows: DISM's <c>[====  35.2%  ====]</c>, SFC's
    /// <c>Verification 10% complete.</c>; null when the line shows none.
    /// </summary>
    public static double? Percent(string line)
    {
        var m = PercentPattern().Match(line);
        return m.Success ? double.Parse(m.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture) : null;
    }

    [GeneratedRegex(@"(\d+(?:[.,]\d+)?)\s*%")]
    private static partial Regex PercentPattern();
}
