/*
 * Holds one device identity per slot in a secure key-value store: a random Guid and an ECDSA P-256
 * private key as PKCS#8 PEM. GetOrCreateAsync reuses or generates that pair and returns the id
 * with the derived public key; SignAsync signs with the stored key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Client.Core;

public sealed class SoftwareDeviceKeyStore : IDeviceKeyStore
{
    public const string LegacyDeviceIdKey = "ffl.device.id";
    public const string LegacyPrivateKeyKey = "ffl.device.privatekey";

    private ISecureKeyValueStore _store;
    private readonly string _deviceIdKey;
    private readonly string _privateKeyKey;

    public SoftwareDeviceKeyStore(ISecureKeyValueStore store, string? slot = null)
    {
        _store = store;
        // A null slot uses the legacy keys; slot "org" gives "ffl.org.device.id" and
        // "ffl.org.device.privatekey".
        _deviceIdKey = slot is null ? LegacyDeviceIdKey : "ffl." + slot + ".device.id";
        _privateKeyKey = slot is null ? LegacyPrivateKeyKey : "ffl." + slot + ".device.privatekey";
    }

    public async Task<DeviceKeyInfo> GetOrCreateAsync(CancellationToken ct = default)
    {
        var existingId = await _store.GetAsync(_deviceIdKey, ct);
        var existingPrivatePem = await _store.GetAsync(_privateKeyKey, ct);

        // Reuse needs a parseable id and a non-blank key; otherwise a new pair is generated and
        // both entries are overwritten.
        if (existingId is not null && Guid.TryParse(existingId, out var existingGuid) && !string.IsNullOrWhiteSpace(existingPrivatePem))
        {
            using var importer = ECDsa.Create();
            // The curve comes from the imported PEM, and the public key is re-derived on every
            // call rather than stored.
            importer.ImportFromPem(existingPrivatePem);
            var existingPublicPem = new string(PemEncoding.Write("PUBLIC KEY", importer.ExportSubjectPublicKeyInfo()));
            return new DeviceKeyInfo(existingGuid, existingPublicPem);
        }

        var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        try
        {
            var privatePem = new string(PemEncoding.Write("PRIVATE KEY", ecdsa.ExportPkcs8PrivateKey()));
            var publicPem = new string(PemEncoding.Write("PUBLIC KEY", ecdsa.ExportSubjectPublicKeyInfo()));
            var deviceId = Guid.NewGuid();

            // If the second write fails, the next call finds no key and generates a fresh pair.
            await _store.SetAsync(_deviceIdKey, deviceId.ToString("D"), ct);
            await _store.SetAsync(_privateKeyKey, privatePem, ct);

            return new DeviceKeyInfo(deviceId, publicPem);
        }
        finally
        {
            ecdsa?.Dispose();
        }
    }

    public async Task<DeviceKeyInfo> RecreateAsync(CancellationToken ct = default)
    {
        await _store.RemoveAsync(_deviceIdKey, ct);
        await _store.RemoveAsync(_privateKeyKey, ct);
        return await GetOrCreateAsync(ct);
    }

    public async Task ForgetAsync(CancellationToken ct = default)
    {
        await _store.RemoveAsync(_deviceIdKey, ct);
        await _store.RemoveAsync(_privateKeyKey, ct);
    }

    /// <summary>
    /// Throws until a key has been stored; the id entry is not checked.
    /// </summary>
    public async Task<string> SignAsync(string data, CancellationToken ct = default)
    {
        var privatePem = await _store.GetAsync(_privateKeyKey, ct)
                         ?? throw new InvalidOperationException("Device key not initialised; call GetOrCreateAsync first.");

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(privatePem);
        // Signs SHA-256 of the UTF-8 bytes; .NET's default ECDSA format concatenates r and s, 64
        // bytes for P-256, giving 88 base64 characters.
        var signature = ecdsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256);
        return Convert.ToBase64String(signature);
    }
}
