namespace Vitals.Core.Remedies;

/// <summary>
/// Browser caches (Chrome, Edge, Firefox): they rebuild when browsing, which is what the remedy
/// tells the user before applying. A browser that's open keeps its cache files locked, so those
/// targets declare the process: that browser's row is blocked and skipped while it's open
/// instead of being deleted half-way.
/// </summary>
public sealed class BrowserCacheCleanup : FolderCleanupRemedy
{
    public const string RemedyId = "browser-cache";
    public override string Id => RemedyId;

    public BrowserCacheCleanup(Func<string, bool>? isRunning = null) : base(Default, isRunning) { }

    private static IReadOnlyList<CleanTarget> Default() =>
    [
        FromCatalog("browser.chrome", Text.Texts.L("Google Chrome cache")) with { BlockingProcesses = ["chrome"] },
        FromCatalog("browser.edge", Text.Texts.L("Microsoft Edge cache")) with { BlockingProcesses = ["msedge"] },
        FromCatalog("browser.firefox", Text.Texts.L("Firefox cache")) with { BlockingProcesses = ["firefox"] }
    ];
}
