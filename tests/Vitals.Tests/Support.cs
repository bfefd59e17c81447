using Vitals.Core.Remedies;

namespace Vitals.Tests;

/// <summary>An ICommandRunner that records each call and answers from the test's table.</summary>
internal sealed class RecordingRunner(Func<string, string, CommandResult>? answer = null) : ICommandRunner
{
    public List<string> Calls { get; } = [];

    public CommandResult Run(string exe, string arguments, Action<string>? onLine = null, CancellationToken cancel = default)
    {
        Calls.Add($"{exe} {arguments}");
        var result = answer?.Invoke(exe, arguments) ?? new CommandResult(0, "");
        foreach (var line in result.Output.Split('\n')) onLine?.Invoke(line);
        return result;
    }
}

/// <summary>Tests that set process-wide environment variables run one at a time.</summary>
[CollectionDefinition("Environment", DisableParallelization = true)]
public sealed class EnvironmentCollection;

/// <summary>A temporary folder, removed afterwards.</summary>
internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("vitals-test-").FullName;

    public string File(string relative, int bytes, DateTime? written = null)
    {
        var full = System.IO.Path.Combine(Path, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
        System.IO.File.WriteAllBytes(full, Enumerable.Range(0, bytes).Select(i => (byte)(i * 7 + bytes)).ToArray());
        if (written is { } t) System.IO.File.SetLastWriteTime(full, t);
        return full;
    }

    public void Dispose() => Directory.Delete(Path, recursive: true);
}

/// <summary>Sets environment variables for the length of a test and puts the old values back.</summary>
internal sealed class Env : IDisposable
{
    private readonly Dictionary<string, string?> _old = [];

    public Env(params (string Name, string? Value)[] values)
    {
        foreach (var (name, value) in values)
        {
            _old[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    public void Dispose()
    {
        foreach (var (name, value) in _old) Environment.SetEnvironmentVariable(name, value);
    }
}
