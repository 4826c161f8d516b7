using System.Security.Cryptography;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Default-Implementation von <see cref="IDeviceProofSigner"/>. Der private
/// Schlüssel wird über den Platform-Provider <see cref="IDeviceProofKeyStorage"/>
/// abgelegt. Fehlt ein gespeicherter Schlüssel, wird ein neuer ECDSA-P-256-Key
/// erzeugt und persistiert.
/// </summary>
public sealed class DeviceProofSigner(IDeviceProofKeyStorage storage) : IDeviceProofSigner
{
    private IDeviceProofKeyStorage _storage = storage;
    private ECDsa? _key;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task<string> GetPublicKeyPemAsync(CancellationToken ct = default)
    {
        var key = await GetOrCreateKeyAsync(ct);
        return new string(PemEncoding.Write("PUBLIC KEY", key.ExportSubjectPublicKeyInfo()));
    }

    public async Task<string> CreateProofAsync(
        Guid deviceId, string method, string pathAndQuery,
        DateTimeOffset now, CancellationToken ct = default)
    {
        var key = await GetOrCreateKeyAsync(ct);
        return DeviceProof.Create(key, deviceId, method, pathAndQuery, now);
    }

    public async Task<string> SignChallengeAsync(string nonce, CancellationToken ct = default)
    {
        var key = await GetOrCreateKeyAsync(ct);
        var bytes = System.Text.Encoding.UTF8.GetBytes(nonce);
        // The signature covers the UTF-8 bytes of the nonce with SHA-256. With `SignData`'s
        // default format, a P-256 signature is the 64-byte r||s, so 88 Base64 characters.
        return Convert.ToBase64String(key.SignData(bytes, HashAlgorithmName.SHA256));
    }

    private async Task<ECDsa> GetOrCreateKeyAsync(CancellationToken ct)
    {
        // Unsynchronisierter Fast-Path: `_key` ist erst nach vollständiger
        // Einrichtung gesetzt und danach unveränderlich (der Import-Fehlerpfad
        // ersetzt ihn *unter* dem Gate, vor der Veröffentlichung).
        var fast = _key;
        if (fast is not null) return fast;

        // The wait sits outside the try, so a wait cancelled before the gate is taken never
        // reaches Release and cannot free a gate held by another caller.
        await _gate.WaitAsync(ct);
        try
        {
            // Checked again under the gate: a caller that waited here would otherwise create and
            // persist a second key, overwriting the one just stored.
            if (_key is not null) return _key;

            var pem = await _storage.GetAsync(ct);
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            if (!string.IsNullOrWhiteSpace(pem))
            {
                // Gespeicherter Key ist korrupt: mit einem frischen
                // ECDSA-P-256-Key statt mit einer Ausnahme starten und diesen
                // persistieren — die Geräte-Pairung gehört dann erneuert.
                try { key.ImportFromPem(pem); }
                catch (Exception e) when (e is ArgumentException or CryptographicException)
                {
                    // The key that failed to import is disposed before it is replaced, so only the
                    // published key stays alive.
                    key.Dispose();
                    key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                    await PersistAsync(key, ct);
                }
            }
            else
            {
                await PersistAsync(key, ct);
            }

            // Published only after the key is persisted, so the fast path never hands out a key
            // missing from storage. If persisting throws, `_key` stays null and the next call
            // starts over.
            _key = key;
            return key;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task PersistAsync(ECDsa key, CancellationToken ct)
    {
        var pem = new string(PemEncoding.Write("PRIVATE KEY", key.ExportPkcs8PrivateKey()));
        await _storage.SetAsync(pem, ct);
    }
}
