namespace Vitals.Core.Remedies;

/// <summary>
/// Low-risk temporary files, Windows update downloads, old error reports and crash dumps:
/// files the system also rebuilds on its own, so removing them loses nothing. Definitions in
/// `Cleanables`. Windows' own log folders (`%WINDIR%\Logs`) are deliberately NOT included.
/// </summary>
public sealed class JunkCleanup : FolderCleanupRemedy
{
    public const string RemedyId = "junk-cleanup";
    public override string Id => RemedyId;

    public JunkCleanup(Func<string, bool>? isRunning = null) : base(Default, isRunning) { }

    private static IReadOnlyList<CleanTarget> Default() =>
    [
        // User temporary files (%TEMP%): rebuilt when needed, so the recent ones are left alone
        FromCatalog("temp.user", Text.Texts.L("Your temporary files"),
            minAge: TimeSpan.FromDays(1), needsAdmin: false),
        FromCatalog("temp.windows", Text.Texts.L("Windows temporary files"),
            minAge: TimeSpan.FromDays(1)),
        FromCatalog("wu.download", Text.Texts.L("Downloaded Windows updates"),
            minAge: TimeSpan.FromDays(1)), // an install may be using them

        // Windows' own reports and dumps: they're historical, nobody clears them
        FromCatalog("wer", Text.Texts.L("Old error reports")),
        FromCatalog("crashdumps", Text.Texts.L("Crash dump files"))
    ];
}
