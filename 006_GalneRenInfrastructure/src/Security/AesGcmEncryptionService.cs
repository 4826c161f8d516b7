using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Authentifizierte Ver-/Entschlüsselung mit AES-GCM über den 32-Byte-Master-Key.
///
/// <para><b>Gespeichertes Format (UTF-8):</b>
/// <c>ffenc2:{KEY-ID}:{BASE64(Nonce||Tag||Ciphertext)}</c>. Die frühere Form
/// (<c>ffenc1:{BASE64(...)}</c>) bleibt lesbar und gilt als neu zu verschlüsseln.</para>
///
/// <para><b>AAD:</b> derzeit nicht eingesetzt.</para>
/// </summary>
public sealed class AesGcmEncryptionService : IEncryptionService
{
    /// <summary>Erkennungsmarke für kanonische v2-Werte.</summary>
    public const string Prefix = "ffenc2:";
    /// <summary>Marke der älteren, keinem Schlüssel zuordenbaren v1-Form.</summary>
    public const string LegacyPrefix = "ffenc1:";
    /// <summary>
    /// A fresh random 12-byte nonce is drawn for every value, which is the standard AES-GCM nonce
    /// size.
    /// </summary>
    private const int NonceSize = 12;
    /// <summary>
    /// The 16-byte tag makes decryption throw CryptographicException if any byte of the nonce, tag
    /// or ciphertext has changed.
    /// </summary>
    private const int TagSize = 16;
    /// <summary>
    /// A 32-byte key means AES-256.
    /// </summary>
    private const int KeySize = 32;

    private readonly ISecureKeyStore _keyStore;
    private readonly KeyUsageGate _writes;
    /// <summary>
    /// Null until EnsureReadyAsync loads it or a test constructor supplies it; encrypting or
    /// decrypting before then throws.
    /// </summary>
    private KeyRing? _ring;
    private readonly SemaphoreSlim _initGate = new(1, 1);

    /// <summary>Produktvariante: der Master-Key kommt aus dem sicheren Speicher.</summary>
    public AesGcmEncryptionService(ISecureKeyStore keyStore)
        : this(keyStore, new KeyUsageGate())
    {
    }

    /// <summary>
    /// Produktvariante mit geteiltem Tor.
    ///
    /// <para><b>Warum geteilt:</b> mehrere Instanzen dieses Dienstes können sich
    /// so ein Tor teilen und stehen damit in derselben Ordnung zu einer Rotation.</para>
    /// </summary>
    public AesGcmEncryptionService(ISecureKeyStore keyStore, KeyUsageGate writes)
    {
        ArgumentNullException.ThrowIfNull(writes);
        _keyStore = keyStore;
        _writes = writes;
    }

    /// <summary>
    /// Testvariante: nutzt einen direkt übergebenen 32-Byte-Master-Key und
    /// daraus einen Ring mit einem Schlüssel.
    /// </summary>
    public AesGcmEncryptionService(byte[] key)
    {
        _writes = new KeyUsageGate();
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length != KeySize)
            throw new ArgumentException($"Master key must be {KeySize} bytes.", nameof(key));
        _ring = KeyRing.Single(key);
    }

    /// <summary>Testvariante mit beliebig vielen Schlüsseln.</summary>
    public AesGcmEncryptionService(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        _writes = new KeyUsageGate();
        _ring = ring;
    }

    /// <summary>Schlüssel, mit dem neu geschriebene Datensätze verschlüsselt werden.</summary>
    public string ActiveKeyId => RequireRing().ActiveKeyId;

    /// <summary>Das Tor, das sich eine Schlüsselrotation und laufende Schreibvorgänge teilen.</summary>
    public KeyUsageGate Writes => _writes;

    /// <summary>Wartet, bis keine Rotation mehr läuft, und lässt bis zum Verwerfen schreiben.</summary>
    public Task<IDisposable> BeginWriteAsync(CancellationToken ct = default)
        => _writes.BeginWriteAsync(ct);

    public async Task EnsureReadyAsync(CancellationToken ct = default)
    {
        // Once the ring is set, callers return without touching the semaphore.
        if (_ring is not null) return;

        await _initGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Checked again inside the gate, so concurrent first calls load the ring from the
            // store only once.
            if (_ring is null)
            {
                // Reached only when the key-store constructor was given null.
                if (_keyStore is null)
                    throw new InvalidOperationException("No key store configured.");
                _ring = await _keyStore.GetOrCreateKeyRingAsync(ct).ConfigureAwait(false);
            }
        }
        finally
        {
            _initGate.Release();
        }
    }

    /// <summary>
    /// Ersetzt den Ring nachträglich.
    /// </summary>
    public void UseRing(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        _ring = ring;
    }

    public bool IsEncrypted(string value)
        => value is not null &&
           (value.StartsWith(Prefix, StringComparison.Ordinal) ||
            value.StartsWith(LegacyPrefix, StringComparison.Ordinal));

    /// <summary>
    /// <c>true</c>, wenn der Wert verschlüsselt ist, aber nicht unter dem aktiven
    /// Schlüssel steht: bei <c>ffenc1</c>, ohne erkennbare Kennung oder mit der
    /// Kennung eines anderen Schlüssels.
    /// </summary>
    public bool NeedsRewrap(string value)
    {
        if (!IsEncrypted(value)) return false;
        var keyId = KeyIdOf(value);
        // A value with no readable key id always counts as needing a rewrap.
        return keyId is null || !string.Equals(keyId, RequireRing().ActiveKeyId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Schlüsselkennung eines gespeicherten Werts, ohne zu entschlüsseln.
    /// <c>null</c> bei <c>ffenc1</c> und bei Zeichenketten ohne gültige Kennung.
    /// </summary>
    public static string? KeyIdOf(string storedValue)
    {
        if (!storedValue.StartsWith(Prefix, StringComparison.Ordinal)) return null;
        var rest = storedValue.AsSpan(Prefix.Length);
        var idx = rest.IndexOf(':');
        // A result of -1 means there is no colon after the prefix; 0 means the id is empty.
        if (idx <= 0) return null; // ffenc2:{base64} ohne Kennung, oder :Base64

        var candidate = rest[..idx].ToString();
        // For ffenc2:{id}:{payload}, the id is returned only if KeyRing.IsKeyId accepts it.
        return KeyRing.IsKeyId(candidate) ? candidate : null;
    }

    public string EncryptString(string plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);

        var ring = RequireRing();
        var key = ring.ActiveKey;
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var plainBytes = Encoding.UTF8.GetBytes(plaintext);
        // GCM keeps the length unchanged: the ciphertext is exactly as long as the UTF-8
        // plaintext.
        var cipher = new byte[plainBytes.Length];
        var tag = new byte[TagSize];

        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plainBytes, cipher, tag, null);

        // Example: a 10-byte plaintext packs to 12 + 16 + 10 = 38 bytes, which is 52 Base64
        // characters.
        var packed = new byte[NonceSize + TagSize + cipher.Length];
        Buffer.BlockCopy(nonce, 0, packed, 0, NonceSize);
        Buffer.BlockCopy(tag, 0, packed, NonceSize, TagSize);
        Buffer.BlockCopy(cipher, 0, packed, NonceSize + TagSize, cipher.Length);
        // The key id is stored in clear, so decryption can pick the key and NeedsRewrap can check
        // a value without decrypting it.
        return Prefix + ring.ActiveKeyId + ":" + Convert.ToBase64String(packed);
    }

    public string DecryptString(string storedValue)
    {
        ArgumentNullException.ThrowIfNull(storedValue);

        // Values with neither prefix are returned unchanged rather than rejected.
        if (!IsEncrypted(storedValue)) return storedValue;

        var ring = RequireRing();
        string payloadBase64;
        byte[] key;

        if (storedValue.StartsWith(Prefix, StringComparison.Ordinal))
        {
            var rest = storedValue[Prefix.Length..];
            var idx = rest.IndexOf(':', StringComparison.Ordinal);
            if (idx <= 0)
                throw new CryptographicException("Encrypted value carries no key id.");

            var keyId = rest[..idx];
            if (!KeyRing.IsKeyId(keyId))
                throw new CryptographicException("Encrypted value carries a malformed key id.");

            // The key is looked up by the stored id, not the active one, so values under older
            // keys decrypt while the ring holds them.
            key = ring.Require(keyId);
            payloadBase64 = rest[(idx + 1)..];
        }
        else
        {
            // Legacy values carry no id and are always decrypted with the ring's legacy key.
            key = ring.LegacyKey;
            payloadBase64 = storedValue[LegacyPrefix.Length..];
        }

        byte[] packed;
        try
        {
            packed = Convert.FromBase64String(payloadBase64);
        }
        catch (FormatException ex)
        {
            // Wrapped so callers see a single exception type for every malformed value.
            throw new CryptographicException("Encrypted value is not valid Base64.", ex);
        }

        // Fewer than 28 bytes cannot hold a nonce and a tag; an empty plaintext packs to exactly
        // 28 bytes.
        if (packed.Length < NonceSize + TagSize)
            throw new CryptographicException("Encrypted value is too short.");

        var nonce = packed.AsSpan(0, NonceSize);
        var tag = packed.AsSpan(NonceSize, TagSize);
        var cipher = packed.AsSpan(NonceSize + TagSize);
        var plainBytes = new byte[cipher.Length];

        using var aes = new AesGcm(key, TagSize);
        // Encryption passes no associated data, so none is expected here.
        aes.Decrypt(nonce, cipher, tag, plainBytes);
        return Encoding.UTF8.GetString(plainBytes);
    }

    private KeyRing RequireRing()
        => _ring ?? throw new InvalidOperationException("AesGcmEncryptionService is not initialised — call EnsureReadyAsync first.");
}
