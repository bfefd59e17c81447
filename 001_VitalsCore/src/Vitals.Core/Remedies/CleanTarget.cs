namespace Vitals.Core.Remedies;

/// <summary>
/// A set of folders or files that can be deleted safely, declared as **data** instead of
/// hard-coded per cache. Later entries (junk files, downloads, logs) are a new list, not a new
/// remedy.
/// </summary>
public sealed record CleanTarget(
    string Id, string Label, IReadOnlyList<string> Paths,
    bool NeedsAdmin = false, TimeSpan? MinAge = null,
    string? FilePattern = null, string[]? BlockingProcesses = null, string? Detail = null);
