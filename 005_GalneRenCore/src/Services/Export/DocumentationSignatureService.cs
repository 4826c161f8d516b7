using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Saves and loads documentation entry signatures.
///
/// Storing the image bytes and the record is a single, consistent operation,
/// so it lives here.
/// </summary>
public sealed class DocumentationSignatureService
{
    private readonly IDataStore _store;
    private readonly ISignatureBlobStore? _blobs;
    private readonly IClock _clock;

    public DocumentationSignatureService(IDataStore store, ISignatureBlobStore? blobs, IClock clock)
    {
        _store = store;
        _blobs = blobs;
        _clock = clock;
    }

    /// <summary>
    /// Signature state of a documentation entry as shown to the user: how many
    /// signatures are on record, whether they cover the current contents, and
    /// whether a change discarded earlier ones.
    /// </summary>
    public async Task<DocumentationSignatureState> GetStateAsync(
        Domain.Documentation documentation,
        CancellationToken ct = default)
    {
        var sections = await _store.GetSectionsForDocumentationAsync(documentation.Id, ct).ConfigureAwait(false);
        // Signatures that no longer match the current sections report as zero and unsigned, even
        // though they are still attached.
        var isSigned = DocumentationSignatureGuard.HasValidSignatures(documentation, sections);
        return new DocumentationSignatureState(
            isSigned ? documentation.Signatures.Count : 0,
            isSigned,
            documentation.SignaturesInvalidatedAt is not null,
            isSigned ? documentation.SignedAt : null);
    }

    /// <summary>
    /// Loads the images on record for an entry, checking each against its
    /// recorded hash. Missing blobs are skipped rather than failing the load.
    /// </summary>
    public async Task<IReadOnlyList<CapturedSignature>> LoadAsync(Guid documentationId, CancellationToken ct = default)
    {
        var documentation = await _store.Documentations.GetAsync(documentationId, ct).ConfigureAwait(false);
        return documentation is null ? [] : await LoadAsync(documentation, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads the signatures that still cover the entry as printed. Signatures whose
    /// image is missing or corrupt are skipped rather than failing the whole load.
    /// </summary>
    public async Task<IReadOnlyList<CapturedSignature>> LoadAsync(Documentation documentation, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        // With no blob store configured, no images can be read, so the result is always empty.
        if (_blobs is null)
        {
            return [];
        }

        var sections = await _store.GetSectionsForDocumentationAsync(documentation.Id, ct).ConfigureAwait(false);
        // Only signatures that still cover the entry as printed are presented as
        // signed.
        if (!DocumentationSignatureGuard.HasValidSignatures(documentation, sections))
        {
            return [];
        }

        var result = new List<CapturedSignature>();
        foreach (var signature in documentation.Signatures)
        {
            byte[] bytes;
            try
            {
                // A failing read of one blob skips only that signature, and the rest of the load
                // carries on.
                bytes = await _blobs.ReadAsync(signature.BlobName, ct).ConfigureAwait(false);
            }
            catch
            {
                continue;
            }
            if (bytes is not { Length: > 0 })
            {
                continue;
            }
            // A signature stored without a hash is accepted unchecked; otherwise hex case is
            // ignored in the comparison.
            if (!string.IsNullOrEmpty(signature.BlobSha256)
                && !string.Equals(
                    DocumentSignatureBlock.ImageHash(bytes),
                    signature.BlobSha256,
                    StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            result.Add(new CapturedSignature(
                signature.SignerName,
                signature.Role,
                signature.SignedAt,
                bytes,
                signature.ConsentText));
        }
        return result;
    }

    /// <summary>
    /// Stores signature images, records them on the documentation and persists it.
    /// Stale images from a previous signing are deleted so no orphaned blobs
    /// survive a re-sign.
    /// </summary>
    /// <returns>How many signatures were stored.</returns>
    public async Task<int> StoreAsync(Documentation documentation, IReadOnlyList<CapturedSignature> captured, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        ArgumentNullException.ThrowIfNull(captured);
        if (_blobs is null)
        {
            return 0;
        }

        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var sections = await _store.GetSectionsForDocumentationAsync(documentation.Id, ct).ConfigureAwait(false);
        var stored = new List<DocumentSignature>();
        foreach (var signature in captured)
        {
            if (signature.ImagePng is not { Length: > 0 })
            {
                continue;
            }
            // All images are written before the entry changes, so a write failure leaves the old
            // signatures and record untouched.
            var blobName = await _blobs.WriteAsync(signature.ImagePng, ct).ConfigureAwait(false);
            stored.Add(DocumentSignatureBlock.ToStored(signature, blobName, settings.ServerUserId, settings.ServerDeviceId));
        }

        // The old signatures are removed first so their blobs can be deleted; Apply with an empty
        // list would not return them.
        var removed = DocumentationSignatureGuard.Invalidate(documentation, _clock.Now);
        DocumentationSignatureGuard.Apply(documentation, sections, stored, _clock.Now);
        // The old blobs are deleted only after the upsert succeeds, so a failed save never leaves
        // the stored record pointing at deleted images.
        await _store.Documentations.UpsertAsync(documentation, ct).ConfigureAwait(false);
        await DeleteBlobsAsync(removed, ct).ConfigureAwait(false);
        return stored.Count;
    }

    /// <summary>
    /// Discards the stored signatures when they no longer cover the entry's
    /// current contents and persists the entry. Returns true when they were
    /// discarded.
    /// </summary>
    public async Task<bool> RefreshAsync(Documentation documentation, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        var sections = await _store.GetSectionsForDocumentationAsync(documentation.Id, ct).ConfigureAwait(false);
        if (!DocumentationSignatureGuard.ShouldInvalidate(documentation, sections))
        {
            return false;
        }

        // The time of the discard is recorded so the user-facing state can show that a change
        // invalidated the signatures.
        var removed = DocumentationSignatureGuard.Invalidate(documentation, _clock.Now);
        await _store.Documentations.UpsertAsync(documentation, ct).ConfigureAwait(false);
        await DeleteBlobsAsync(removed, ct).ConfigureAwait(false);
        return true;
    }

    // An image nothing points at any more is dead weight, but failing to remove it
    // must not fail the operation that superseded it.
    private async Task DeleteBlobsAsync(IReadOnlyList<DocumentSignature> signatures, CancellationToken ct)
    {
        if (_blobs is null)
        {
            return;
        }
        foreach (var signature in signatures.Where(s => !string.IsNullOrWhiteSpace(s.BlobName)))
        {
            try
            {
                // Errors are swallowed, so a blob that fails to delete is left behind without
                // failing the save that replaced it.
                await _blobs.DeleteAsync(signature.BlobName, ct).ConfigureAwait(false);
            }
            catch
            {
            }
        }
    }
}
