namespace Vitals.Core.Remedies
{
    /// <summary>What the helper is asked to do.</summary>
    public enum HelperAction
    {
        Scan,
        Apply,
        Undo,
    }

    /// <summary>Creates system restore points.</summary>
    public interface IRestorePoints
    {
        /// <summary>
        /// This backs UndoKind.RestorePoint, where undoing means returning to a point made here.
        /// </summary>
        RestorePointResult Create(string description);
    }

    /// <summary>Reads and switches scheduled tasks on or off.</summary>
    public interface ITaskSwitch
    {
        /// <summary>
        /// Calling SetEnabled with the value read here restores the prior state.
        /// </summary>
        bool IsEnabled(string path);
        void SetEnabled(string path, bool enabled);
    }

    /// <summary>What Undo can restore; not a confirmation of success.</summary>
    public enum UndoKind
    {
        Full,        // Undo restores the previous state
        NotNeeded,   // Nothing to restore (advice)
        RestorePoint // Undo is the system restore, described in Changes
    }
}
