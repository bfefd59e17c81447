namespace Vitals.Core.Explain
{
    /// <summary>How this finding compares to the previous run on the same machine.</summary>
    public enum TrendKind
    {
        Once,
        /// <summary>Present every time, with no added wording.</summary>
        Steady,
        Worse,
        Better,
        New,
    }
}
