/*
 * Runs the folder-cleaning remedies in a temp folder, with TEMP, LOCALAPPDATA and WINDIR pointed
 * there through Env. The tests check what Scan sizes, what Apply deletes or keeps, and how a
 * running browser blocks its cache; Cleanables.Resolve is checked alone for variables, starred
 * profile folders and unset variables.
 */
using Vitals.Core.Remedies;
using Vitals.Core.Space;

namespace Vitals.Tests;

[Collection("Environment")]
public class FolderCleaningTests
{
    /// <summary>
    /// Three days back, old enough for the temp cleanup to take a file.
    /// </summary>
    private static readonly DateTime Old = DateTime.Now.AddDays(-3);

    [Fact]
    public void Junk_cleanup_removes_old_files_and_keeps_new_ones()
    {
        using var dir = new TempFolder();
        var old = dir.File("temp/sub/old.tmp", 1000, Old);
        var fresh = dir.File("temp/fresh.tmp", 500);
        var dump = dir.File("local/CrashDumps/app.dmp", 300);
        var note = dir.File("local/CrashDumps/readme.txt", 300);
        var nested = dir.File("local/CrashDumps/sub/deep.dmp", 300);
        // WINDIR and ProgramData are unset so that no real system folder enters the plan.
        using var env = new Env(("TEMP", Path.Combine(dir.Path, "temp")), ("LOCALAPPDATA", Path.Combine(dir.Path, "local")),
            ("WINDIR", null), ("ProgramData", null));
        var remedy = new JunkCleanup();

        var plan = remedy.Scan();
        // Temp counts only old.tmp, 1000 bytes; crash dumps count only app.dmp, 300 bytes,
        // although it is new, leaving out readme.txt and the nested dump.
        Assert.Equal([("temp.user", 1000L), ("crashdumps", 300L)], plan.Items.Select(i => (i.Id, i.Bytes)));
        var record = remedy.Apply(plan);

        Assert.Equal(1300, record.BytesFreed);
        Assert.False(File.Exists(old) || File.Exists(dump));
        Assert.True(File.Exists(fresh) && File.Exists(note) && File.Exists(nested));
        // The sub folder emptied by the cleanup is removed too.
        Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
        Assert.Throws<NotSupportedException>(() => remedy.Revert(record));
    }

    [Fact]
    public void A_running_browser_is_locked_and_skipped()
    {
        using var dir = new TempFolder();
        var chrome = dir.File("local/Google/Chrome/User Data/Default/Cache/a", 700);
        dir.File("local/Google/Chrome/User Data/Profile 1/Cache/b", 300);
        var firefox = dir.File("local/Mozilla/Firefox/Profiles/x.default/cache2/c", 400);
        using var env = new Env(("LOCALAPPDATA", Path.Combine(dir.Path, "local")));
        var remedy = new BrowserCacheCleanup(isRunning: name => name == "chrome");

        var plan = remedy.Scan();
        var row = plan.Items.Single(i => i.Id == "browser.chrome");
        // Chrome's two profile caches add up to 1000 bytes; the row stays in the plan but locked
        // and unselected, so ToApply holds only Firefox.
        Assert.Equal((1000L, true, false, "Close Google Chrome first"), (row.Bytes, row.Locked, row.Selected, row.LockedReason));
        Assert.Equal(["browser.firefox"], plan.ToApply.Select(i => i.Id));

        // Even with the lock cleared in the plan, Apply checks again, skips Chrome and reports it
        // as a failure.
        var forced = plan with { Items = [.. plan.Items.Select(i => i with { Locked = false, Selected = true })] };
        var record = remedy.Apply(forced);
        Assert.Equal("Google Chrome cache: skipped because chrome is open", Assert.Single(record.Failed));
        Assert.False(record.Success);
        Assert.True(File.Exists(chrome));
        Assert.False(File.Exists(firefox));
    }

    [Fact]
    public void Delivery_optimization_cleans_its_cache()
    {
        using var dir = new TempFolder();
        var file = dir.File("win/SoftwareDistribution/DeliveryOptimization/Cache/x", 900);
        using var env = new Env(("WINDIR", Path.Combine(dir.Path, "win")));

        var remedy = new DeliveryOptimizationCleanup();
        Assert.Equal(900, Assert.Single(remedy.Scan().Items).Bytes);
        Assert.Equal(900, remedy.Apply(remedy.Scan()).BytesFreed);
        Assert.False(File.Exists(file));
        // Once the cache is emptied, a fresh scan finds nothing and says so.
        Assert.Equal("Nothing worth cleaning right now.", remedy.Scan().Summary);
    }

    [Fact]
    public void Cleanables_resolve_variables_and_stars_and_nothing_for_an_unset_variable()
    {
        using var dir = new TempFolder();
        dir.File("local/Google/Chrome/User Data/Default/Cache/a", 1);
        dir.File("local/Google/Chrome/User Data/Profile 2/Cache/b", 1);
        Directory.CreateDirectory(Path.Combine(dir.Path, "local/Google/Chrome/User Data/NoCache"));
        using var env = new Env(("LOCALAPPDATA", Path.Combine(dir.Path, "local")), ("TEMP", null));

        var chrome = Cleanables.Resolve(Cleanables.Get("browser.chrome"));

        // The star in the Chrome path matches each profile folder holding a Cache folder, so
        // NoCache is left out; an unset TEMP resolves to no paths.
        Assert.Equal(["Default", "Profile 2"], chrome.Select(p => Path.GetFileName(Path.GetDirectoryName(p))).Order());
        Assert.All(chrome, p => Assert.StartsWith(dir.Path, p));
        Assert.Empty(Cleanables.Resolve(Cleanables.Get("temp.user")));
        Assert.Equal("*.dmp", Cleanables.Get("crashdumps").FilePattern);
    }
}
