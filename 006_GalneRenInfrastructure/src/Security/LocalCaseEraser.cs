using GalneRen.Core.Abstractions;
using GalneRen.Core.Services;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Löscht einen Fall vollständig vom Gerät: zuerst werden seine Dateien vorgemerkt, die kein
/// anderer Fall nutzt, dann die Datensätze gelöscht und zuletzt die vorgemerkten Dateien entfernt.
/// Bricht der Lauf ab, setzt die Warteschlange die Dateilöschung beim nächsten Mal fort.
/// </summary>
public sealed class LocalCaseEraser
{
    private readonly IDataStore _store;
    private readonly ILocalBlobEraser _blobs;

    public LocalCaseEraser(IDataStore store, ILocalBlobEraser blobs)
    {
        _store = store;
        _blobs = blobs;
    }

    public async Task<BlobEraseSummary> EraseAsync(Guid caseId, CancellationToken ct = default)
    {
        var plan = await CaseBlobInventory.PlanAsync(_store, caseId, ct).ConfigureAwait(false);
        using (await _blobs.BeginOperationAsync(ct).ConfigureAwait(false))
        {
            await _blobs.EnqueueAsync(plan.Deletable, ct).ConfigureAwait(false);
            await _store.DeleteCaseCascadeAsync(caseId, ct).ConfigureAwait(false);
        }
        return await _blobs.ProcessPendingAsync(
            (blob, token) => CaseBlobInventory.IsReferencedAsync(_store, blob, null, token), ct).ConfigureAwait(false);
    }
}
