using Vitals.Core.Remedies;
using Vitals.Core.Rules;
using Vitals.Core.Text;

namespace Vitals.Tests;

public class HistoryTests
{
    private static readonly DateTime Now = new(2026, 12, 1, 12, 0, 0);

    /// <summary>
    /// The ignore key is rule id, "|", subject.
    /// </summary>
    private static Finding Found(string subject, Severity severity, DateTime? latest = null) =>
        new RuleContext(Texts.Current).Make("disk.space.system", Area.Disk, severity, Confidence.High, Impact.Large, [subject, "1 GB", "256 GB", "1"])
            with { Subject = subject, Latest = latest };

    [Fact]
    public void Ignoring_hides_a_finding_until_it_is_graver_or_seen_again()
    {
        // Ignored at Medium, with the latest occurrence a day ago.
        var ignored = new[] { new IgnoredFinding(@"disk.space.system|C:\", "full", Now, Severity.Medium, Now.AddDays(-1)) };

        // Same severity and no newer occurrence keep C:\ hidden. D:\ was never ignored.
        var (shown, hidden, back) = Ignoring.Apply([Found(@"C:\", Severity.Medium, Now.AddDays(-1)), Found(@"D:\", Severity.Medium)], ignored);
        Assert.Equal([@"D:\"], shown.Select(f => f.Subject));
        Assert.Equal([@"C:\"], hidden.Select(f => f.Subject));
        Assert.Empty(back);

        // A graver severity or a later occurrence brings the finding back.
        Assert.Equal([@"disk.space.system|C:\"], Ignoring.Apply([Found(@"C:\", Severity.High)], ignored).Returned);
        Assert.Equal([@"disk.space.system|C:\"], Ignoring.Apply([Found(@"C:\", Severity.Medium, Now.AddHours(1))], ignored).Returned);
    }

    [Fact]
    public void Remedy_history_saves_loads_newest_first_and_updates_its_own_entry()
    {
        using var dir = new TempFolder();
        var history = new RemedyHistory(Path.Combine(dir.Path, "history"));
        Assert.Empty(history.Load());
        var older = new RemedyRecord { RemedyId = "junk-cleanup", Success = true, Result = "Freed 1 GB.", Applied = Now.AddDays(-1), BytesFreed = 1 << 30 };
        var newer = new RemedyRecord { RemedyId = "power-plan", Success = true, Result = "ok", Applied = Now, UndoData = { ["scheme"] = "x" } };
        history.Save(older);
        history.Save(newer);
        // A damaged file is skipped by Load, not fatal.
        File.WriteAllText(Path.Combine(dir.Path, "history", "damaged.json"), "{ not json");

        Assert.Equal([newer.Id, older.Id], history.Load().Select(r => r.Id));
        Assert.Equal("x", history.Load()[0].UndoData["scheme"]);

        history.Update(newer with { Undone = Now.AddHours(1) });
        // Update rewrites the record's own file: two records plus the damaged file.
        Assert.Equal(3, Directory.GetFiles(Path.Combine(dir.Path, "history")).Length);
        Assert.Equal(Now.AddHours(1), history.Load()[0].Undone);
    }
}
