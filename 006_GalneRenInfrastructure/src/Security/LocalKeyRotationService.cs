using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;
using SQLite;

namespace GalneRen.Infrastructure.Security;

/// <summary>What one participant re-wrapped during a rotation, and what it could not.</summary>
public sealed record KeyRotationParticipantResult(long Rewrapped, long Failed);

/// <summary>What a whole rotation did: the new active key and the counts per store.</summary>
public sealed record KeyRotationResult(
    string ActiveKeyId,
    long RowsRewrapped,
    long FilesRewrapped,
    long FilesFailed,
    IReadOnlyList<KeyRotationParticipantResult> Participants);

/// <summary>
/// Schlüsselrotation des Geräts: ein neuer Schlüssel wird in den Ring aufgenommen und aktiv,
/// danach werden die Datenbankzeilen, die verschlüsselten Dateien und jeder weitere Teilnehmer
/// (etwa der Sync-Speicher) unter ihm neu verschlüsselt.
/// <para>Die alten Schlüssel bleiben im Ring, damit alles, was (noch) nicht neu verschlüsselt
/// wurde, lesbar bleibt; der Ring wird gespeichert, bevor der erste Wert unter dem neuen
/// Schlüssel entsteht.</para>
/// </summary>
public sealed class LocalKeyRotationService
{
    /// <summary>How long a rotation waits for running writes before it gives up.</summary>
    private static readonly TimeSpan QuietTimeout = TimeSpan.FromSeconds(30);

    private readonly SQLiteAsyncConnection _database;
    private readonly AesGcmEncryptionService _encryption;
    private readonly ISecureKeyStore _keyStore;
    private readonly AttachmentProtectorProvider _attachments;
    private readonly IReadOnlyList<string> _encryptedDirectories;
    private readonly IReadOnlyList<IKeyRotationParticipant> _participants;
    private readonly SemaphoreSlim _rotation = new(1, 1);

    public LocalKeyRotationService(
        SQLiteAsyncConnection database,
        AesGcmEncryptionService encryption,
        ISecureKeyStore keyStore,
        AttachmentProtectorProvider attachments,
        IEnumerable<string> encryptedDirectories,
        IReadOnlyList<IKeyRotationParticipant> participants)
    {
        _database = database;
        _encryption = encryption;
        _keyStore = keyStore;
        _attachments = attachments;
        _encryptedDirectories = encryptedDirectories.ToList();
        _participants = participants;
    }

    /// <summary>Rows, files and participant items not yet under the active key.</summary>
    public async Task<long> CountPendingRewrapAsync(CancellationToken ct = default)
    {
        await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);
        long pending = 0;
        foreach (var table in await PayloadTablesAsync().ConfigureAwait(false))
            pending += (await ReadPayloadsAsync(table).ConfigureAwait(false)).Count(r => _encryption.NeedsRewrap(r.Payload));

        var protector = await _attachments.GetAsync(ct).ConfigureAwait(false);
        foreach (var file in Files())
            if (await protector.InspectAsync(file, ct).ConfigureAwait(false) == RewrapState.Rewrap) pending++;

        foreach (var participant in _participants)
            pending += await participant.CountPendingRewrapAsync(ct).ConfigureAwait(false);
        return pending;
    }

    /// <summary>
    /// Adds a fresh key, makes it active and re-encrypts everything under it. Only one rotation
    /// runs at a time.
    /// </summary>
    public async Task<KeyRotationResult> RotateAsync(CancellationToken ct = default)
    {
        await _rotation.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);
            await _attachments.GetAsync(ct).ConfigureAwait(false);
            var ring = await _keyStore.GetOrCreateKeyRingAsync(ct).ConfigureAwait(false);
            var rotated = ring.WithNewActiveKey(out _);

            // No write may be in flight while the key changes hands; the ring is stored first, so
            // a crash after this point never leaves data under a key the store does not hold.
            using (await _encryption.Writes.BeginExclusiveAsync(QuietTimeout, ct).ConfigureAwait(false))
            {
                await _keyStore.SaveKeyRingAsync(rotated, ct).ConfigureAwait(false);
                _encryption.UseRing(rotated);
                _attachments.UseRing(rotated);
            }

            var rows = await RewrapRowsAsync(ct).ConfigureAwait(false);

            long files = 0, failedFiles = 0;
            var protector = await _attachments.GetAsync(ct).ConfigureAwait(false);
            foreach (var file in Files())
            {
                ct.ThrowIfCancellationRequested();
                if (await protector.InspectAsync(file, ct).ConfigureAwait(false) != RewrapState.Rewrap) continue;
                if (await protector.RewrapAsync(file, ct).ConfigureAwait(false)) files++;
                else failedFiles++;
            }

            var results = new List<KeyRotationParticipantResult>();
            foreach (var participant in _participants)
                results.Add(await participant.RewrapAsync(ct).ConfigureAwait(false));

            return new KeyRotationResult(rotated.ActiveKeyId, rows, files, failedFiles, results);
        }
        finally
        {
            _rotation.Release();
        }
    }

    /// <summary>
    /// Re-encrypts every payload that is not under the active key. Each row is replaced only if
    /// it still holds the value that was read, so a concurrent save is never overwritten.
    /// </summary>
    private async Task<long> RewrapRowsAsync(CancellationToken ct)
    {
        long rewrapped = 0;
        foreach (var table in await PayloadTablesAsync().ConfigureAwait(false))
        {
            ct.ThrowIfCancellationRequested();
            var stale = (await ReadPayloadsAsync(table).ConfigureAwait(false))
                .Where(r => _encryption.NeedsRewrap(r.Payload)).ToList();
            if (stale.Count == 0) continue;

            using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
            var fresh = stale.Select(r => (r.Id, Old: r.Payload, New: _encryption.EncryptString(_encryption.DecryptString(r.Payload))))
                .ToList();
            await _database.RunInTransactionAsync(db =>
            {
                foreach (var (id, old, updated) in fresh)
                    rewrapped += db.Execute($"UPDATE \"{table}\" SET Payload = ? WHERE Id = ? AND Payload = ?", updated, id, old);
            }).ConfigureAwait(false);
        }
        return rewrapped;
    }

    /// <summary>Every table of the database that carries an encrypted payload column.</summary>
    private async Task<List<string>> PayloadTablesAsync()
    {
        var tables = await _database.QueryScalarsAsync<string>(
            "SELECT name FROM sqlite_master WHERE type = ? AND name NOT LIKE ?", "table", "sqlite_%").ConfigureAwait(false);
        var withPayload = new List<string>();
        await _database.RunInTransactionAsync(db =>
        {
            foreach (var table in tables)
            {
                var columns = db.GetTableInfo(table);
                if (columns.Any(c => c.Name == "Payload") && columns.Any(c => c.Name == "Id")) withPayload.Add(table);
            }
        }).ConfigureAwait(false);
        return withPayload;
    }

    private Task<List<PayloadRow>> ReadPayloadsAsync(string table)
        => _database.QueryAsync<PayloadRow>($"SELECT Id, Payload FROM \"{table}\"");

    private IEnumerable<string> Files()
        => _encryptedDirectories.Where(Directory.Exists)
            .SelectMany(d => Directory.EnumerateFiles(d, "*", SearchOption.AllDirectories))
            // Work files of an interrupted write are not attachments.
            .Where(f => !f.EndsWith(".enc", StringComparison.Ordinal));

    private sealed class PayloadRow
    {
        public string Id { get; set; } = string.Empty;
        public string Payload { get; set; } = string.Empty;
    }
}
