/*
 * Gathers notes from collectors about reads that failed or need admin, under a lock so several
 * threads can add them, and carries the shared options. Try turns one failing read into a note so
 * the collector continues.
 */
using System.Collections.Generic;
using System.Linq;
using Vitals.Core.Model;

namespace Vitals.Core;

public sealed class CollectorContext
{
    private readonly List<CollectorNote> _notes = new();
    public CollectorContext(CheckupOptions options) => Options = options;

    public CheckupOptions Options { get; }

    public void Note(string collector, string message, bool needsAdmin = false)
    {
        lock (_notes) _notes.Add(new CollectorNote(collector, message, needsAdmin));
    }

    /// <summary>Runs one read; when it fails, notes "&lt;what&gt; unreadable" and the collector goes on.</summary>
    internal void Try(string collector, string what, Action read)
    {
        try { read(); }
        catch (Exception ex) { Note(collector, what + " unreadable: " + ex.Message); }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while notes are still being
    /// added.
    /// </summary>
    public IReadOnlyList<CollectorNote> Notes { get { lock (_notes) return _notes.ToList(); } }
}
