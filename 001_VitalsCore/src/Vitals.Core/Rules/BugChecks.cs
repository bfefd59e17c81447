using Vitals.Core.Explain;

namespace Vitals.Core.Rules;

/// <summary>Stop codes and live kernel codes named through the <see cref="ErrorCatalog"/>.</summary>
public static class BugChecks
{
    /// <summary>The stop code's name, "" when the catalog doesn't know it.</summary>
    public static string Describe(string code) => ErrorCatalog.Find(ErrorKind.StopCode, code)?.Name ?? "";

    /// <summary>"graphics" for the catalog's VIDEO_* live kernel codes, "" otherwise.</summary>
    public static string LiveKernelComponent(string code) =>
        ErrorCatalog.Find(ErrorKind.LiveKernel, code)?.Name.StartsWith("VIDEO_", StringComparison.Ordinal) == true
            ? "graphics" : "";
}
