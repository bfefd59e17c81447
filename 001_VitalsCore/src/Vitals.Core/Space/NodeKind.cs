namespace Vitals.Core.Space
{
    /// <summary>What a tree entry is.</summary>
    public enum NodeKind { Folder, File, SmallFiles, Unreadable }
}
