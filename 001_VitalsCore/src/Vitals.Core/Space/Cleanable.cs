/*
 * Describes a place on disk that can be emptied and the result of measuring one. A location's
 * display text is looked up by its Id, and a finding records the size, file count and paths found
 * there.
 */
using Vitals.Core.Text;

namespace Vitals.Core.Space;

/// <summary>
/// A place that accretes bytes and that may be emptied.
/// </summary>
public sealed record CleanableLocation(
    string Id,
    Safety Safety,
    string[] Paths,
    string? FilePattern = null,
    bool NeedsAdmin = false,
    string? ProRemedy = null)
{
    public string Title(System.Globalization.CultureInfo c) => Texts.Get($"space.{Id}.title", c);
    public string What(System.Globalization.CultureInfo c) => Texts.Get($"space.{Id}.what", c);

    /// <summary>
    /// Each line of the "how" text becomes one step, with blank lines dropped and the rest trimmed,
    /// so "a\n\n b " gives ["a", "b"].
    /// </summary>
    public IReadOnlyList<string> How(System.Globalization.CultureInfo c) =>
        Texts.Get($"space.{Id}.how", c).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}

public sealed record CleanableFinding(
    CleanableLocation Location,
    long Size,
    long Files,
    IReadOnlyList<string> Paths,
    bool PartlyUnreadable);
