using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Security;
using GalneRen.Infrastructure.Persistence.Sync;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Moves the files of stored documents between this device and the organisation server. A file
/// is uploaded once (its server id and hash are then kept on the document, which the next sync
/// pass carries to the server) and downloaded where a document arrived without its bytes; a
/// downloaded file must match the recorded hash before it is kept, wrapped under the attachment key.
/// </summary>
public sealed class BlobSyncCoordinator
{
    private const string DefaultMimeType = "application/octet-stream";

    private readonly IDataStore _store;
    private readonly AttachmentProtectorProvider _protection;
    private readonly IClock _clock;
    private readonly DesktopBlobPaths _paths;
    private readonly Action<Exception, string>? _report;
    /// <summary>The last failed transfer per document in this run of the app.</summary>
    private readonly Dictionary<Guid, BlobTransferIssue> _issues = new();

    public BlobSyncCoordinator(IDataStore store, AttachmentProtectorProvider protection, IClock clock, string root,
        Action<Exception, string>? report = null)
    {
        _store = store;
        _protection = protection;
        _clock = clock;
        _paths = new DesktopBlobPaths(root);
        _report = report;
    }

    /// <summary>Uploads the not yet uploaded files of one case's documents.</summary>
    public Task<BlobSyncRunResult> UploadCaseAsync(IServerApiClient api, Guid caseId, CancellationToken ct = default) =>
        UploadPendingAsync(api, [caseId], ct);

    /// <summary>Uploads the not yet uploaded files of the documents of <paramref name="cases"/>.</summary>
    public async Task<BlobSyncRunResult> UploadPendingAsync(IServerApiClient api, IReadOnlyCollection<Guid> cases, CancellationToken ct = default)
    {
        var result = BlobSyncRunResult.Empty;
        foreach (var caseId in cases)
        {
            foreach (var document in await _store.GetStoredDocumentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            {
                result = result.Merge(await UploadDocumentAsync(api, caseId, document, ct).ConfigureAwait(false));
                // The server has no room left; every further upload would be refused the same way.
                if (result.StorageFull) return result;
            }
        }
        return result;
    }

    /// <summary>Downloads the files that documents of <paramref name="cases"/> name but this device lacks.</summary>
    public async Task<BlobSyncRunResult> DownloadMissingAsync(IServerApiClient api, IReadOnlyCollection<Guid> cases, CancellationToken ct = default)
    {
        var result = BlobSyncRunResult.Empty;
        foreach (var caseId in cases)
        {
            foreach (var document in await _store.GetStoredDocumentsForCaseAsync(caseId, ct).ConfigureAwait(false))
                result = result.Merge(await DownloadDocumentAsync(api, document, ct).ConfigureAwait(false));
        }
        return result;
    }

    /// <summary>
    /// Checks every uploaded file against the server: one the server no longer holds is uploaded
    /// again from this device; then anything still missing here is downloaded.
    /// </summary>
    public async Task<BlobSyncRunResult> RepairAsync(IServerApiClient api, IReadOnlyCollection<Guid> cases, CancellationToken ct = default)
    {
        var result = BlobSyncRunResult.Empty;
        foreach (var caseId in cases)
        {
            foreach (var document in await _store.GetStoredDocumentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            {
                var lost = false;
                foreach (var file in document.Files)
                {
                    if (file.ServerBlobId is not { } blobId || !HasLocalCopy(file)) continue;
                    try
                    {
                        if (await api.BlobExistsAsync(blobId, ct).ConfigureAwait(false)) continue;
                        file.ServerBlobId = null;
                        file.BlobSha256 = null;
                        lost = true;
                    }
                    catch (SyncApiException ex)
                    {
                        result = result.Merge(Count(document.Id, BlobTransferDirection.Upload, ex));
                    }
                }
                if (lost) await SaveAsync(document, ct).ConfigureAwait(false);
                result = result.Merge(await UploadDocumentAsync(api, caseId, document, ct).ConfigureAwait(false));
                if (result.StorageFull) return result;
            }
        }
        return result.Merge(await DownloadMissingAsync(api, cases, ct).ConfigureAwait(false));
    }

    /// <summary>True when every file of the document is on this device.</summary>
    public bool IsLocallyAvailable(StoredDocument document) =>
        document.Files.Where(f => !string.IsNullOrEmpty(f.BlobName)).All(HasLocalCopy);

    /// <summary>Downloads the files of one document that this device lacks.</summary>
    public async Task EnsureDocumentAsync(IServerApiClient api, StoredDocument document, CancellationToken ct = default) =>
        await DownloadDocumentAsync(api, document, ct).ConfigureAwait(false);

    /// <summary>Where the document's files stand, without transferring anything.</summary>
    public Task<BlobFileState> DocumentStateAsync(StoredDocument document)
    {
        var files = document.Files.Where(f => !string.IsNullOrEmpty(f.BlobName)).ToList();
        var state = files.All(HasLocalCopy)
            ? files.Any(f => f.ServerBlobId is null) ? BlobLocalState.UploadPending : BlobLocalState.Available
            : files.Where(f => !HasLocalCopy(f)).All(f => f.ServerBlobId is not null)
                ? BlobLocalState.DownloadPending
                : BlobLocalState.AwaitingRemoteUpload;
        BlobTransferIssue? issue;
        lock (_issues) _issues.TryGetValue(document.Id, out issue);
        // No issue is recorded while transfers of this document succeed.
        return Task.FromResult(new BlobFileState(document.Id.ToString("D"), state, issue!));
    }

    private async Task<BlobSyncRunResult> UploadDocumentAsync(IServerApiClient api, Guid caseId, StoredDocument document, CancellationToken ct)
    {
        int uploaded = 0, deferred = 0;
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        try
        {
            foreach (var file in document.Files.Where(f => f.ServerBlobId is null && !string.IsNullOrEmpty(f.BlobName)))
            {
                // A file this device never had stays for the device that has it.
                if (!HasLocalCopy(file)) { deferred++; continue; }
                var bytes = await protector.ReadBytesAsync(_paths.DocumentPath(file.BlobName), ct).ConfigureAwait(false);
                var hash = Convert.ToHexStringLower(SHA256.HashData(bytes));
                file.ServerBlobId = await api.UploadBlobAsync(bytes,
                    string.IsNullOrEmpty(file.MimeType) ? DefaultMimeType : file.MimeType,
                    file.FileName, caseId, hash, ct: ct).ConfigureAwait(false);
                file.BlobSha256 = hash;
                uploaded++;
            }
            Clear(document.Id);
            return new BlobSyncRunResult(uploaded, 0, 0, 0, deferred, false);
        }
        catch (SyncApiException ex)
        {
            return Count(document.Id, BlobTransferDirection.Upload, ex).Merge(new BlobSyncRunResult(uploaded, 0, 0, 0, deferred, false));
        }
        finally
        {
            // The server ids of the files that did land are kept even when a later one failed.
            if (uploaded > 0) await SaveAsync(document, ct).ConfigureAwait(false);
        }
    }

    private async Task<BlobSyncRunResult> DownloadDocumentAsync(IServerApiClient api, StoredDocument document, CancellationToken ct)
    {
        int downloaded = 0, failed = 0, deferred = 0;
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        foreach (var file in document.Files.Where(f => !string.IsNullOrEmpty(f.BlobName) && !HasLocalCopy(f)))
        {
            // Not uploaded yet by the device that made it.
            if (file.ServerBlobId is not { } blobId) { deferred++; continue; }
            try
            {
                var bytes = await api.DownloadBlobAsync(blobId, ct).ConfigureAwait(false);
                if (file.BlobSha256 is { Length: > 0 } expected
                    && !string.Equals(Convert.ToHexStringLower(SHA256.HashData(bytes)), expected, StringComparison.OrdinalIgnoreCase))
                {
                    failed++;
                    Remember(document.Id, new BlobTransferIssue(BlobTransferDirection.Download, BlobIssueKind.Transient, null));
                    _report?.Invoke(new BlobIntegrityException("A downloaded file does not match its recorded hash."), "BlobSync.Download");
                    continue;
                }
                await protector.WriteBytesAsync(_paths.DocumentPath(file.BlobName), bytes, ct).ConfigureAwait(false);
                downloaded++;
            }
            catch (SyncApiException ex)
            {
                return Count(document.Id, BlobTransferDirection.Download, ex)
                    .Merge(new BlobSyncRunResult(0, downloaded, failed, 0, deferred, false));
            }
        }
        if (failed == 0) Clear(document.Id);
        return new BlobSyncRunResult(0, downloaded, failed, 0, deferred, false);
    }

    /// <summary>One refused transfer: a full server latches StorageFull, a denial or a missing
    /// object is permanent (Rejected), anything else is worth a retry (Failed).</summary>
    private BlobSyncRunResult Count(Guid documentId, BlobTransferDirection direction, SyncApiException ex)
    {
        _report?.Invoke(ex, direction == BlobTransferDirection.Upload ? "BlobSync.Upload" : "BlobSync.Download");
        var kind = ex.Kind switch
        {
            SyncErrorKind.AccessDenied or SyncErrorKind.Forbidden => BlobIssueKind.AccessDenied,
            SyncErrorKind.NotFound => BlobIssueKind.NotFound,
            SyncErrorKind.StorageFull => BlobIssueKind.Rejected,
            _ => BlobIssueKind.Transient,
        };
        Remember(documentId, new BlobTransferIssue(direction, kind, ex.Code));
        if (ex.Kind == SyncErrorKind.StorageFull) return BlobSyncRunResult.Empty with { StorageFull = true };
        return kind == BlobIssueKind.Transient
            ? BlobSyncRunResult.Empty with { Failed = 1 }
            : BlobSyncRunResult.Empty with { Rejected = 1 };
    }

    private bool HasLocalCopy(StoredDocumentFile file) => File.Exists(_paths.DocumentPath(file.BlobName));

    private async Task SaveAsync(StoredDocument document, CancellationToken ct)
    {
        document.UpdatedAt = _clock.Now;
        await _store.StoredDocuments.UpsertAsync(document, ct).ConfigureAwait(false);
    }

    private void Remember(Guid documentId, BlobTransferIssue issue)
    {
        lock (_issues) _issues[documentId] = issue;
    }

    private void Clear(Guid documentId)
    {
        lock (_issues) _issues.Remove(documentId);
    }
}
