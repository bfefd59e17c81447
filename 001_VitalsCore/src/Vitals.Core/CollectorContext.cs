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

    public IReadOnlyList<CollectorNote> Notes { get { lock (_notes) return _notes.ToList(); } }
}
