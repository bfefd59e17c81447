namespace Vitals.Core.Space
{
    /// <summary>How safe deleting the item is; not a measure of usefulness.</summary>
    public enum Safety
    {
        /// <summary>Rebuilt on demand; deleting it loses nothing that matters.</summary>
        Safe,
        /// <summary>Usually removable, but look first what it is.</summary>
        Review,
        /// <summary>Best solved at the source; see the explanation.</summary>
        Reduce,
        /// <summary>The whole system: do not delete.</summary>
        Keep,
    }
}
