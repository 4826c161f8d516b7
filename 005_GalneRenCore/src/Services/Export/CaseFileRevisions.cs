using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Which case file documents are the current revision of their matter.
///
/// Re-generating a document that carries a <see cref="TemplateFillRecord"/> links
/// the new copy back at its predecessor through
/// <see cref="TemplateFillRecord.PreviousDocumentId"/>, so the fill trail forms
/// one chain per matter rather than an unordered pile of exports.
///
/// Documents without a fill are never revisions and stand on their own.
/// </summary>
public static class CaseFileRevisions
{
    /// <summary>Ids of every document that has been superseded by a newer one.</summary>
    public static IReadOnlySet<Guid> SupersededIds(IEnumerable<StoredDocument> documents)
    {
        // A document can be named as predecessor by several successors, and the set collapses
        // those duplicates into one id.
        var superseded = new HashSet<Guid>();
        foreach (var document in documents)
        {
            // Only documents with a fill can point back at a predecessor, so a document without
            // one never supersedes anything.
            if (document.TemplateFill?.PreviousDocumentId is Guid previous)
            {
                // The id is added even when no document with it is among the inputs, so the set
                // can hold ids that match nothing.
                superseded.Add(previous);
            }
        }
        return superseded;
    }

    /// <summary>True when some later revision of the same matter replaced it.</summary>
    public static bool IsSuperseded(IEnumerable<StoredDocument> documents, Guid documentId) =>
        documents.Any(d => d.TemplateFill?.PreviousDocumentId == documentId);

    /// <summary>Only the current revision of each matter.</summary>
    public static IReadOnlyList<StoredDocument> Latest(IEnumerable<StoredDocument> documents)
    {
        // The input is enumerated twice, once for the set and once for the filter, so a lazy
        // sequence is materialised first.
        var all = documents as IReadOnlyCollection<StoredDocument> ?? documents.ToList();
        var superseded = SupersededIds(all);
        return all.Where(d => !superseded.Contains(d.Id)).ToList();
    }

    /// <summary>
    /// Every revision belonging to the same matter as
    /// <paramref name="documentId"/>, newest first. Empty when the id is unknown.
    /// </summary>
    public static IReadOnlyList<StoredDocument> History(IEnumerable<StoredDocument> documents, Guid documentId)
    {
        var all = new Dictionary<Guid, StoredDocument>();
        foreach (var document in documents)
        {
            // When an id appears twice, the first document wins and later duplicates are ignored.
            all.TryAdd(document.Id, document);
        }
        if (!all.ContainsKey(documentId))
        {
            return Array.Empty<StoredDocument>();
        }

        // successor[p] = every document filled from p (normally just one)
        var successors = new Dictionary<Guid, List<StoredDocument>>();
        foreach (var document in all.Values)
        {
            if (document.TemplateFill?.PreviousDocumentId is Guid previous)
            {
                if (!successors.TryGetValue(previous, out var list))
                {
                    successors[previous] = list = new List<StoredDocument>();
                }
                list.Add(document);
            }
        }

        // Walk to the head of the chain, guarding against a cycle.
        var head = documentId;
        // The start id counts as seen, so a chain that loops back to it stops instead of walking
        // forever.
        var seen = new HashSet<Guid> { head };
        while (all.TryGetValue(head, out var current) && current.TemplateFill?.PreviousDocumentId is Guid previous)
        {
            // Stop at a predecessor that is absent from the input or already visited, leaving the
            // last known document as the head.
            if (!all.ContainsKey(previous) || !seen.Add(previous))
            {
                break;
            }
            head = previous;
        }

        var members = new List<StoredDocument>();
        var visited = new HashSet<Guid>();
        var pending = new Queue<Guid>();
        pending.Enqueue(head);
        while (pending.Count > 0)
        {
            var id = pending.Dequeue();
            // The visited set keeps a document reached through two branches, or through a cycle,
            // from being listed twice.
            if (!visited.Add(id) || !all.TryGetValue(id, out var document))
            {
                continue;
            }
            members.Add(document);
            if (successors.TryGetValue(id, out var next))
            {
                foreach (var successor in next)
                {
                    pending.Enqueue(successor.Id);
                }
            }
        }

        // Generation time breaks ties between revisions that carry the same version number.
        return members.OrderByDescending(d => d.Version).ThenByDescending(d => d.GeneratedAt).ToList();
    }
}
