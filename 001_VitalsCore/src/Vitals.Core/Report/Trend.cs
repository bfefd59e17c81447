namespace Vitals.Core.Report
{
    /// <summary>How a finding compares to the previous run.</summary>
    public enum Trend
    {
        /// <summary>
        /// Unknown is kept apart from Same: it means no comparison could be made.
        /// </summary>
        Better, Same, Worse, Unknown,
    }
}
