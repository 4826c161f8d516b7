using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;
using GalneRen.Core.Services;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Entfernt alle lokalen verschlüsselten Dateien auf einmal (Zurücksetzen des Geräts). Läuft als
/// Wartung: Hintergrundarbeit ruht, bis die Löschung durch ist.
/// </summary>
public sealed class LocalBlobWiper
{
    private static readonly TimeSpan QuietTimeout = TimeSpan.FromSeconds(30);

    private readonly AttachmentProtectorProvider _protection;
    private readonly ILocalBlobEraser _blobs;
    private readonly LocalMaintenanceGate _maintenance;

    public LocalBlobWiper(AttachmentProtectorProvider protection, ILocalBlobEraser blobs, LocalMaintenanceGate maintenance)
    {
        _protection = protection;
        _blobs = blobs;
        _maintenance = maintenance;
    }

    /// <summary>
    /// Marks the full wipe first, so an interrupted run finishes on the next pass, then erases.
    /// No write may be in flight while the files go.
    /// </summary>
    public async Task<BlobEraseSummary> WipeAllAsync(CancellationToken ct = default)
    {
        using (await _maintenance.BeginMaintenanceAsync(QuietTimeout, ct).ConfigureAwait(false))
        using (await _protection.Writes.BeginExclusiveAsync(QuietTimeout, ct).ConfigureAwait(false))
        using (await _blobs.BeginOperationAsync(ct).ConfigureAwait(false))
        {
            await _blobs.MarkFullWipeAsync(ct).ConfigureAwait(false);
            return await _blobs.ProcessPendingAsync((_, _) => Task.FromResult(false), ct).ConfigureAwait(false);
        }
    }
}
