/*
 * Checks the helper process and RemedyEngine. The built Vitals.Helper gets a request file, an
 * answer file and the request's SHA-256, and refuses a request whose hash does not match.
 * RemedyEngine.Apply needs a restore point before changing anything unless allowed otherwise,
 * SystemRestore builds the Checkpoint-Computer call, and Execute reports errors and scans first
 * when an Apply carries no plan.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using Vitals.Core.Remedies;

namespace Vitals.Tests;

[Collection("Environment")]
public class HelperTests
{
    /// <summary>Runs the built Vitals.Helper on a request file, as the app does.</summary>
    private static (int Exit, JsonElement? Answer) Helper(TempFolder dir, string request, string? hash = null, bool allArgs = true)
    {
        var req = Path.Combine(dir.Path, "req.json");
        var res = Path.Combine(dir.Path, "res.json");
        File.WriteAllText(req, request);
        // The hash defaults to the upper-case hex SHA-256 of the exact bytes written, which the
        // helper checks against the file.
        hash ??= Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(req)));
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // With allArgs false only the dll and the request path are passed, for the wrong-arguments
        // exit.
        foreach (var a in allArgs ? [Path.Combine(AppContext.BaseDirectory, "Vitals.Helper.dll"), req, res, hash]
                                  : new[] { Path.Combine(AppContext.BaseDirectory, "Vitals.Helper.dll"), req })
            start.ArgumentList.Add(a);
        // TEMP is set only for the child, so the helper's junk scan sees the test folder without
        // touching this process.
        start.Environment["TEMP"] = Path.Combine(dir.Path, "temp");
        using var p = Process.Start(start)!;
        p.WaitForExit();
        // The answer is null when the helper wrote no answer file.
        return (p.ExitCode, File.Exists(res) ? JsonDocument.Parse(File.ReadAllText(res)).RootElement : null);
    }

    [Fact]
    public void Helper_answers_a_junk_cleanup_scan_with_a_plan()
    {
        using var dir = new TempFolder();
        dir.File("temp/old.tmp", 4096, DateTime.Now.AddDays(-3));

        var (exit, answer) = Helper(dir, """{"Action":"Scan","RemedyId":"junk-cleanup"}""");

        Assert.Equal(0, exit);
        var item = answer!.Value.GetProperty("Plan").GetProperty("Items")[0];
        Assert.Equal("temp.user", item.GetProperty("Id").GetString());
        Assert.Equal(4096, item.GetProperty("Bytes").GetInt64());
    }

    [Fact]
    public void Helper_refuses_a_changed_request_and_wrong_arguments()
    {
        using var dir = new TempFolder();
        var old = dir.File("temp/old.tmp", 4096, DateTime.Now.AddDays(-3));

        // The passed hash differs from the request file's digest, so the helper exits 1, says why
        // and deletes nothing; passing only two arguments exits 2.
        var (exit, answer) = Helper(dir, """{"Action":"Apply","RemedyId":"junk-cleanup"}""", hash: new string('0', 64));

        Assert.Equal(1, exit);
        Assert.Contains("changed after it was approved", answer!.Value.GetProperty("Error").GetString());
        Assert.True(File.Exists(old));
        Assert.Equal(2, Helper(dir, "{}", allArgs: false).Exit);
    }

    /// <summary>
    /// Fake restore points that record each description and either succeed or report System Restore
    /// as off.
    /// </summary>
    private sealed class RestorePoints(bool created) : IRestorePoints
    {
        public List<string> Asked { get; } = [];
        public RestorePointResult Create(string description)
        {
            Asked.Add(description);
            return new(created, created ? description : "System Restore is turned off");
        }
    }

    [Fact]
    public void Apply_changes_nothing_without_a_restore_point_unless_allowed()
    {
        var runner = new RecordingRunner();
        var remedy = new NetworkReset(runner);
        // Without a restore point Apply stops before the remedy runs, so the runner sees no calls
        // and the result gives the reason.
        var refused = RemedyEngine.Apply(remedy, remedy.Scan(), new RestorePoints(false));

        Assert.False(refused.Success);
        Assert.Contains("System Restore is turned off", refused.Result);
        Assert.Empty(runner.Calls);

        var allowed = RemedyEngine.Apply(remedy, remedy.Scan(), new RestorePoints(false), allowWithoutRestorePoint: true);
        Assert.True(allowed.Success);
        Assert.Null(allowed.RestorePoint);
        Assert.Equal(3, runner.Calls.Count);

        var points = new RestorePoints(true);
        var made = RemedyEngine.Apply(remedy, remedy.Scan(), points);
        // The description is Vitals: before plus the remedy's title, and the record keeps the
        // created point.
        Assert.Equal("Vitals: before Reset network settings", Assert.Single(points.Asked));
        Assert.Equal(points.Asked[0], made.RestorePoint);
    }

    [Fact]
    public void SystemRestore_makes_the_point_through_checkpoint_computer()
    {
        var runner = new RecordingRunner((_, _) => new CommandResult(1, "Access denied\n"));
        var result = new SystemRestore(runner).Create("Vitals: before X");

        // The failure message is the command output without its trailing newline.
        Assert.Equal(new RestorePointResult(false, "Access denied"), result);
        Assert.Equal("powershell.exe -NoProfile -NonInteractive -Command \"Checkpoint-Computer -Description 'Vitals: before X' -RestorePointType MODIFY_SETTINGS\"",
            Assert.Single(runner.Calls));
        Assert.True(new SystemRestore(new RecordingRunner()).Create("ok").Created);

        // Both the ASCII and the typographic single quote are doubled, since PowerShell treats
        // both as quote marks in a single-quoted string.
        new SystemRestore(runner).Create("Vitals: before l’update of Windows' files");
        Assert.Contains("-Description 'Vitals: before l’’update of Windows'' files' -RestorePointType", runner.Calls[1]);
    }

    [Fact]
    public void Execute_answers_errors_and_scans_first_when_apply_has_no_plan()
    {
        Assert.Equal("Unknown remedy nope", RemedyEngine.Execute(new HelperRequest(HelperAction.Scan, "nope")).Error);
        Assert.Equal("No record to undo", RemedyEngine.Execute(new HelperRequest(HelperAction.Undo, "power-plan")).Error);

        using var dir = new TempFolder();
        var old = dir.File("old.tmp", 2048, DateTime.Now.AddDays(-2));
        var fresh = dir.File("fresh.tmp", 2048);
        using var env = new Env(("TEMP", dir.Path));
        // An Apply request without a plan scans first, then removes only the two-day-old file.
        var applied = RemedyEngine.Execute(new HelperRequest(HelperAction.Apply, "junk-cleanup"));

        Assert.Equal(2048, applied.Record!.BytesFreed);
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(fresh));
    }
}
