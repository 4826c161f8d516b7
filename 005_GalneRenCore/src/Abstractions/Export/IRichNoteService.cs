using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>Saves a rich note draft as a stored document.</summary>
public interface IRichNoteService
{
    Task<StoredDocument> SaveAsync(RichNoteDraft draft, CancellationToken ct = default);
}
