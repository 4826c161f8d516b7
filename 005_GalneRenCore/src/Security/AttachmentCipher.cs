using System.Buffers.Binary;
using System.Security.Cryptography;

namespace GalneRen.Core.Security;

/// <summary>
/// Chunked AES-GCM for attachment bytes: encrypt-after-compress, so the ciphertext (which the
/// server only ever stores, serves back and download-rejects) reveals nothing compressible and
/// nothing structural.
/// </summary>
/// <remarks>
/// <para>
/// Why chunked rather than one GCM over the whole file: a property-sheet PDF is easily ten to
/// fifty megabytes, and buffering that on a phone is the part that hurts, not the cipher. Each
/// 64 KiB chunk is authenticated on its own — <c>index</c> is bound into the AAD and xored into
/// the per-file salt to form the nonce — so a truncated, reordered or spliced stream fails
/// at the chunk it touches rather than at the end.
/// </para>
/// <para>
/// Wire layout: <c>"FFATT2\0"</c> · 4-byte big-endian key id · 12-byte salt · then chunks of
/// <c>[4-byte big-endian length][ciphertext][16-byte tag]</c>. A chunk shorter than 64 KiB —
/// including a zero-length one that terminates an exactly-64KiB-aligned file — is the final
/// chunk; its AAD marks it so it cannot be swapped for a full-size one. The key id lets a
/// download pick the right ring entry after a rotation instead of trial-decrypting. A reader
/// still accepts the abandoned <c>"FFATT1\0"</c> layout, which has no key id.
/// </para>
/// <para>
/// Platform-neutral: <see cref="AesGcm"/> is hardware-accelerated on every platform this ships on
/// (AES-NI, the ARMv8 Crypto Extensions, Apple CryptoKit on iOS), so this stays in Core rather
/// than sliding into the per-platform <c>SecureStorage</c> wrappers.
/// </para>
/// </remarks>
public static class AttachmentCipher
{
    private static readonly byte[] LegacyMagic = "FFATT1\0"u8.ToArray();
    private static readonly byte[] Magic = "FFATT2\0"u8.ToArray();
    private const int KeyIdSize = 4;
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int ChunkSize = 64 * 1024;

    /// <summary>
    /// Whether <paramref name="stream"/> opens with the magic bytes, in either the current or
    /// the abandoned layout. A file that does is <b>always</b> run through the cipher when
    /// downloaded, even by a build too old to know about the scheme — see <c>AttachmentService</c>
    /// for why we never let a downgrade hand someone gibberish instead of their PDF.
    /// </summary>
    /// <remarks>The stream's position is restored so this can sit in front of a real read.</remarks>
    public static bool LooksEncrypted(Stream stream)
    {
        if (!stream.CanSeek)
        {
            // Without seeking the position could not be restored, so a non-seekable stream is
            // reported as not encrypted.
            return false;
        }

        var start = stream.Position;
        try
        {
            Span<byte> header = stackalloc byte[Magic.Length];
            // A stream shorter than the seven-byte magic reads short and is reported as not
            // encrypted.
            return stream.Read(header) == Magic.Length
                   && (header.SequenceEqual(Magic) || header.SequenceEqual(LegacyMagic));
        }
        finally
        {
            stream.Position = start;
        }
    }

    /// <summary>
    /// The key id an encrypted file was sealed under, or <c>null</c> if it is not in the current
    /// layout (a legacy <c>FFATT1</c> file, or not encrypted at all). Cheap enough to call per
    /// download; restores the stream's position.
    /// </summary>
    public static string? KeyIdOf(Stream stream)
    {
        if (!stream.CanSeek)
        {
            return null;
        }

        var start = stream.Position;
        try
        {
            Span<byte> header = stackalloc byte[Magic.Length + KeyIdSize];
            if (stream.Read(header) != header.Length)
            {
                return null;
            }

            // Only the current magic carries a key id. A legacy header also returns null here,
            // although LooksEncrypted accepts it.
            return header[..Magic.Length].SequenceEqual(Magic)
                ? Convert.ToHexStringLower(header.Slice(Magic.Length, KeyIdSize))
                : null;
        }
        finally
        {
            stream.Position = start;
        }
    }

    /// <summary>Encrypts <paramref name="input"/> to <paramref name="output"/> under <paramref name="key"/>.</summary>
    public static async Task EncryptAsync(Stream input, Stream output, byte[] key, string keyId, CancellationToken ct = default)
    {
        RequireKey(key);
        if (!KeyRing.IsKeyId(keyId))
        {
            throw new ArgumentException($"A key id of {KeyIdSize * 2} hex characters is required.", nameof(keyId));
        }

        await output.WriteAsync(Magic, ct).ConfigureAwait(false);
        // Once KeyRing.IsKeyId has accepted the id, it is written as raw bytes. The header assumes
        // this is exactly KeyIdSize bytes.
        await output.WriteAsync(Convert.FromHexString(keyId), ct).ConfigureAwait(false);
        var salt = RandomNumberGenerator.GetBytes(NonceSize);
        // The salt is random per file, so two files under the same key never share a nonce
        // sequence.
        await output.WriteAsync(salt, ct).ConfigureAwait(false);

        using var aes = new AesGcm(key, TagSize);
        var plain = new byte[ChunkSize];
        var cipher = new byte[ChunkSize];
        var tag = new byte[TagSize];
        var nonce = new byte[NonceSize];
        var aad = new byte[9];

        long index = 0;
        bool last;
        do
        {
            var read = await ReadFullAsync(input, plain, ct).ConfigureAwait(false);
            // A short read marks the final chunk. Empty input, or input that ends exactly on a 64
            // KiB boundary, therefore ends with a zero-length chunk that still carries a tag.
            last = read < ChunkSize;

            BuildNonce(salt, index, nonce);
            BuildAad(index, last, aad);
            // Only the first read bytes are sealed. The reused buffers may hold stale data past
            // that point, but it is never encrypted or written.
            aes.Encrypt(nonce, plain.AsSpan(0, read), cipher.AsSpan(0, read), tag, aad);

            var lengthPrefix = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(lengthPrefix, read);
            await output.WriteAsync(lengthPrefix, ct).ConfigureAwait(false);
            await output.WriteAsync(cipher.AsMemory(0, read), ct).ConfigureAwait(false);
            await output.WriteAsync(tag, ct).ConfigureAwait(false);
            index++;
        }
        while (!last);
    }

    /// <summary>Decrypts a stream in either layout under <paramref name="key"/>.</summary>
    public static async Task DecryptAsync(Stream input, Stream output, byte[] key, CancellationToken ct = default)
    {
        RequireKey(key);

        var header = new byte[Magic.Length];
        // Any input shorter than the magic is reported as a format error, not as truncation.
        if (await ReadFullAsync(input, header, ct).ConfigureAwait(false) != header.Length)
        {
            throw new CryptographicException("Attachment is not in the expected encrypted format.");
        }

        if (header.AsSpan().SequenceEqual(Magic))
        {
            // Current layout — the key id is skipped here; the caller already picked the key.
            var keyId = new byte[KeyIdSize];
            if (await ReadFullAsync(input, keyId, ct).ConfigureAwait(false) != KeyIdSize)
            {
                throw new CryptographicException("Truncated attachment header.");
            }
        }
        else if (!header.AsSpan().SequenceEqual(LegacyMagic))
        {
            throw new CryptographicException("Attachment is not in the expected encrypted format.");
        }

        // In the legacy layout the salt follows the magic directly. In the current layout it
        // follows the key id read above.
        var salt = new byte[NonceSize];
        if (await ReadFullAsync(input, salt, ct).ConfigureAwait(false) != NonceSize)
        {
            throw new CryptographicException("Truncated attachment header.");
        }

        using var aes = new AesGcm(key, TagSize);
        var lengthPrefix = new byte[4];
        var tag = new byte[TagSize];
        var nonce = new byte[NonceSize];
        var aad = new byte[9];

        long index = 0;
        bool last;
        do
        {
            var lengthRead = await ReadFullAsync(input, lengthPrefix, ct).ConfigureAwait(false);
            if (lengthRead == 0)
            {
                // EOF without a terminating (short) chunk: the stream was cut, not finished.
                throw new CryptographicException("Attachment ended before a final chunk marker.");
            }

            if (lengthRead != 4)
            {
                throw new CryptographicException("Truncated chunk length.");
            }

            var count = BinaryPrimitives.ReadInt32BigEndian(lengthPrefix);
            // The length is bounded before it is used to allocate, so a corrupt prefix cannot
            // request a buffer larger than 64 KiB.
            if (count is < 0 or > ChunkSize)
            {
                throw new CryptographicException("Invalid chunk length.");
            }

            var cipher = new byte[count];
            if (await ReadFullAsync(input, cipher, ct).ConfigureAwait(false) != count)
            {
                throw new CryptographicException("Truncated chunk body.");
            }

            if (await ReadFullAsync(input, tag, ct).ConfigureAwait(false) != TagSize)
            {
                throw new CryptographicException("Truncated chunk tag.");
            }

            // The final flag is recomputed from the length, matching the rule in EncryptAsync. A
            // short chunk presented as non-final, or the reverse, then fails authentication.
            last = count < ChunkSize;
            BuildNonce(salt, index, nonce);
            BuildAad(index, last, aad);

            var plain = new byte[count];
            // A tag mismatch throws here, before this chunk reaches output. Chunks already
            // verified have been written by then, so a caller may see partial plaintext before the
            // exception.
            aes.Decrypt(nonce, cipher, tag, plain, aad);
            await output.WriteAsync(plain, ct).ConfigureAwait(false);
            index++;
        }
        while (!last);
    }

    /// <summary>
    /// Xors the chunk index into the low eight bytes of the salt-derived nonce, so every chunk
    /// gets a distinct 96-bit nonce from a single random per-file salt.
    /// </summary>
    private static void BuildNonce(byte[] salt, long index, byte[] nonce)
    {
        salt.AsSpan(0, NonceSize).CopyTo(nonce);
        Span<byte> counter = stackalloc byte[8];
        BinaryPrimitives.WriteInt64BigEndian(counter, index);
        for (var i = 0; i < 8; i++)
        {
            // Only bytes 4 to 11 are changed, and the first four salt bytes are kept. For example,
            // index 1 flips the lowest bit of byte 11.
            nonce[4 + i] ^= counter[i];
        }
    }

    /// <summary>Binds the chunk's position and its final-ness into the tag, closing reorder/truncation/splice.</summary>
    private static void BuildAad(long index, bool last, byte[] aad)
    {
        // The AAD is 9 bytes: the index as big-endian in bytes 0 to 7, then the final-chunk flag
        // in byte 8.
        BinaryPrimitives.WriteInt64BigEndian(aad.AsSpan(0, 8), index);
        aad[8] = last ? (byte)1 : (byte)0;
    }

    /// <summary>Fills <paramref name="buffer"/>, returning the number of bytes read (fewer only at end of stream).</summary>
    private static async Task<int> ReadFullAsync(Stream stream, byte[] buffer, CancellationToken ct)
    {
        var total = 0;
        while (total < buffer.Length)
        {
            // ReadAsync may return fewer bytes than asked even before the end, so it is looped
            // until the buffer is full or it returns 0.
            var read = await stream.ReadAsync(buffer.AsMemory(total), ct).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            total += read;
        }

        return total;
    }

    private static void RequireKey(byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length != KeySize)
        {
            throw new ArgumentException($"Attachment key must be {KeySize} bytes.", nameof(key));
        }
    }
}
