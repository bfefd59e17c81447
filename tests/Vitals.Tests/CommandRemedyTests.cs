/*
 * Drives the remedies that change Windows through commands, with a RecordingRunner that answers
 * each call and keeps its command line. The tests check the exact commands issued and how exit
 * codes and output become plan items, changed and failed entries, undo data and progress. The last
 * test runs real processes through ProcessRunner. The class is in the Environment collection,
 * whose tests xUnit never runs in parallel with each other.
 */
using Vitals.Core.Remedies;

namespace Vitals.Tests;

/// <summary>The remedies that change Windows through its commands, each with a recording runner.</summary>
[Collection("Environment")]
public class CommandRemedyTests
{
    private const string Saver = "a1841308-3541-4fab-bc81-f71556f20b4a";
    private const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";

    /// <summary>
    /// Fake powercfg: /getactivescheme reports the given scheme in powercfg's output shape, naming
    /// it Power saver only for Saver; every other call, such as /setactive, returns setExit with no
    /// output.
    /// </summary>
    private static RecordingRunner Powercfg(string active, int setExit = 0) => new((_, args) => args == "/getactivescheme"
        ? new CommandResult(0, $"Power Scheme GUID: {active}  ({(active == Saver ? "Power saver" : "Balanced")})\n")
        : new CommandResult(setExit, ""));

    [Fact]
    public void Power_plan_switches_power_saver_to_balanced_and_back()
    {
        Assert.Empty(new PowerPlanFix(Powercfg(Balanced)).Scan().Items);

        var runner = Powercfg(Saver);
        var remedy = new PowerPlanFix(runner);
        var item = Assert.Single(remedy.Scan().Items);
        Assert.Equal((Balanced, true), (item.Id, item.Selected));

        var record = remedy.Apply(remedy.Scan());
        Assert.True(record.Success && record.CanUndo);
        // The scheme active before Apply is kept in UndoData, and Revert passes it back to
        // /setactive.
        Assert.Equal(Saver, record.UndoData["scheme"]);
        Assert.Equal("Power plan changed from Power saver to Balanced", Assert.Single(record.Changed));
        Assert.Equal($"powercfg.exe /setactive {Balanced}", runner.Calls[^1]);

        var undone = remedy.Revert(record);
        Assert.NotNull(undone.Undone);
        Assert.Equal($"powercfg.exe /setactive {Saver}", runner.Calls[^1]);
    }

    [Fact]
    public void Power_plan_failures_are_recorded_or_raised()
    {
        var remedy = new PowerPlanFix(Powercfg(Saver, setExit: 1));
        var record = remedy.Apply(remedy.Scan());
        Assert.False(record.Success || record.CanUndo);
        Assert.Single(record.Failed);

        // When the active scheme cannot be read, Scan throws instead of returning an empty plan,
        // and the command output ends up in the message.
        var unreadable = new PowerPlanFix(new RecordingRunner((_, _) => new CommandResult(1, "Access denied")));
        Assert.Contains("Access denied", Assert.Throws<InvalidOperationException>(unreadable.Scan).Message);
    }

    [Fact]
    public void Hibernation_file_is_reduced_and_set_back_to_full()
    {
        using var dir = new TempFolder();
        using var env = new Env(("SystemDrive", dir.Path));
        // SystemDrive points at the temp folder, so with no hiberfil.sys there the scan offers
        // nothing.
        Assert.Empty(new HibernationSize(new RecordingRunner()).Scan().Items);

        var file = dir.File("hiberfil.sys", 8000);
        // The fake shrinks hiberfil.sys from 8000 to 4000 bytes only on /h /type reduced. The scan
        // already reports 4000 without a powercfg call, since Calls later holds just the two /h
        // commands.
        var runner = new RecordingRunner((_, args) =>
        {
            if (args == "/h /type reduced") File.WriteAllBytes(file, new byte[4000]);
            return new CommandResult(0, "");
        });
        var remedy = new HibernationSize(runner);
        var item = Assert.Single(remedy.Scan().Items);
        Assert.Equal((4000L, true), (item.Bytes, item.NeedsAdmin));

        var record = remedy.Apply(remedy.Scan());
        Assert.Equal((4000L, true, "full"), (record.BytesFreed, record.CanUndo, record.UndoData["type"]));
        remedy.Revert(record);
        Assert.Equal(["powercfg.exe /h /type reduced", "powercfg.exe /h /type full"], runner.Calls);

        var failed = new HibernationSize(new RecordingRunner((_, _) => new CommandResult(5, ""))).Apply(remedy.Scan());
        Assert.False(failed.Success || failed.CanUndo);
    }

    [Fact]
    public void Network_reset_runs_each_command_and_records_a_failing_one()
    {
        // Only winsock reset fails, yet all three commands still run in order; Changed names the
        // two that worked and Failed names the step with its exit code.
        var runner = new RecordingRunner((_, args) => new CommandResult(args == "winsock reset" ? 1 : 0, ""));
        var remedy = new NetworkReset(runner);

        var record = remedy.Apply(remedy.Scan());

        Assert.Equal(["ipconfig.exe /flushdns", "netsh.exe winsock reset", "netsh.exe int ip reset"], runner.Calls);
        Assert.Equal(["DNS cache cleared", "TCP/IP reset"], record.Changed);
        Assert.Equal("Reset Winsock: code 1", Assert.Single(record.Failed));
        Assert.False(record.Success);
        // Network reset has no undo of its own, so Revert throws and the remedy relies on a
        // restore point.
        Assert.Equal(UndoKind.RestorePoint, remedy.Undo);
        Assert.Throws<NotSupportedException>(() => remedy.Revert(record));
    }

    /// <summary>
    /// Collects reports synchronously in call order, unlike Progress&lt;T&gt;, which posts them
    /// through a synchronization context and could deliver them after Apply returns.
    /// </summary>
    private sealed class Reports : IProgress<string>
    {
        public List<string> Seen { get; } = [];
        public void Report(string value) => Seen.Add(value);
    }

    [Fact]
    public void System_repair_turns_dism_and_sfc_output_into_progress()
    {
        // dism succeeds with percent bars among other lines, and sfc exits with 2. Only lines
        // holding a percentage become progress, shown as whole numbers (35.2 as 35) after the
        // phase name.
        var runner = new RecordingRunner((exe, _) => exe == "dism.exe"
            ? new CommandResult(0, "Image Version: 10.0\n[=====   35.2%    ]\n[==========100.0%==========]\nThe operation completed successfully.")
            : new CommandResult(2, "Beginning verification phase of system scan.\nVerification 10% complete.\nVerification 100% complete."));
        var progress = new Reports();

        var record = new SystemFileRepair(runner).Apply(new SystemFileRepair(runner).Scan(), progress);

        Assert.Equal(["Repairing the component store: 35%", "Repairing the component store: 100%",
            "Checking system files: 10%", "Checking system files: 100%"], progress.Seen);
        Assert.Equal(["dism.exe /Online /Cleanup-Image /RestoreHealth", "sfc.exe /scannow"], runner.Calls);
        Assert.Equal("SFC ended with code 2", Assert.Single(record.Failed));
        Assert.Equal(35.2, ProcessRunner.Percent("[==========           35.2%          ]"));
        Assert.Null(ProcessRunner.Percent("Beginning system scan."));
    }

    [Fact]
    public void Process_runner_runs_a_real_command_and_cancels_it()
    {
        var lines = new List<string>();
        // Needs sh and sleep, so it runs on a Unix-like system. Lines from stdout and stderr both
        // reach the callback in no fixed order between the streams, hence Order() before
        // comparing.
        var result = new ProcessRunner().Run("sh", "-c \"echo one; echo two >&2; exit 3\"", lines.Add);

        Assert.Equal(3, result.ExitCode);
        Assert.Equal(["one", "two"], lines.Order());
        Assert.Contains("one", result.Output);

        // The token fires after 300 ms; Run must throw and stop the 30-second sleep, which the
        // 10-second bound checks.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        var watch = System.Diagnostics.Stopwatch.StartNew();
        Assert.Throws<OperationCanceledException>(() => new ProcessRunner().Run("sleep", "30", null, cancel.Token));
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
    }
}
