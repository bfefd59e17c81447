namespace Vitals.Core.Drivers
{
    /// <summary>Whether a newer driver is worthwhile.</summary>
    public enum DriverAdvice
    {
        /// <summary>
        /// Unlike Optional, updating is advised rather than left to choice.
        /// </summary>
        Recommended,
        /// <summary>Newer exists but the installed one works; updating is optional.</summary>
        Optional,
    }
}
