namespace Vitals.Core.Remedies
{
    /// <summary>Runs one command and returns its text output.</summary>
    public interface ICommandRunner
    {
        /// <summary>
        /// The returned Output holds everything printed, whether or not onLine is given.
        /// </summary>
        CommandResult Run(string exe, string arguments, Action<string>? onLine = null,
            CancellationToken cancel = default);
    }

    /// <summary>How a command ended and everything it printed.</summary>
    public sealed record CommandResult(int ExitCode, string Output);
}
