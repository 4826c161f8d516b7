using System.Security.Cryptography;

namespace GalneRen.Core.Security;

/// <summary>
/// Reads, writes and deletes attachment files.
///
/// <para>
/// Callers work with plaintext; whether the bytes on disk are encrypted is decided by
/// checking the file's own magic header, never by its name. Every operation therefore
/// works regardless of whether the file is currently encrypted, decrypts transparently to
/// a temp file when a viewer needs a real path, and deletes cleanly.
/// </para>
/// </summary>
public sealed class LocalAttachmentProtector
{
    /// <summary>
    /// Resolved on every use rather than captured once, so a ring swapped in after construction is
    /// picked up by the next operation.
    /// </summary>
    private readonly Func<KeyRing> _ring;
    private readonly KeyUsageGate _gate;
    private readonly FileWriteCoordinator _files;

    /// <summary>For tests and callers that bring their own key. The ring is fixed and nothing is deferred.</summary>
    public LocalAttachmentProtector(KeyRing ring)
        : this(Fixed(ring), new KeyUsageGate(), new FileWriteCoordinator())
    {
    }

    /// <remarks>
    /// Production supplies the three shared collaborators so that attachment writes go through the
    /// shared key usage gate and per-file locks.
    /// </remarks>
    public LocalAttachmentProtector(Func<KeyRing> ring, KeyUsageGate gate, FileWriteCoordinator files)
    {
        ArgumentNullException.ThrowIfNull(ring);
        ArgumentNullException.ThrowIfNull(gate);
        ArgumentNullException.ThrowIfNull(files);
        _ring = ring;
        _gate = gate;
        _files = files;
    }

    /// <summary>
    /// Wraps a single ring in a delegate that always returns the same instance; the null check runs
    /// here because the chained constructor only sees the wrapper.
    /// </summary>
    private static Func<KeyRing> Fixed(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        return () => ring;
    }

    public string ActiveKeyId => _ring().ActiveKeyId;

    /// <summary>Seam for tests: invoked once an update has been fully staged, immediately before replacing.</summary>
    internal Func<string, CancellationToken, Task>? BeforeReplace { get; set; }

    /// <summary>
    /// A file whose header carries no key id is treated as written before ids existed and is opened
    /// with the legacy key; a named id that the ring lacks is left to Require.
    /// </summary>
    private static byte[] KeyFor(KeyRing ring, Stream stream)
    {
        var id = AttachmentCipher.KeyIdOf(stream);
        return id != null ? ring.Require(id) : ring.LegacyKey;
    }

    /// <summary>Classifies an existing attachment file without changing it.</summary>
    public async Task<RewrapState> InspectAsync(string path, CancellationToken ct = default)
    {
        try
        {
            // A missing or plaintext file has nothing to move to a new key, so both count as up to
            // date rather than as errors.
            if (!System.IO.File.Exists(path)) return RewrapState.UpToDate;
            await using var fs = System.IO.File.OpenRead(path);
            if (!AttachmentCipher.LooksEncrypted(fs)) return RewrapState.UpToDate;
            var id = AttachmentCipher.KeyIdOf(fs);
            // A missing key id never matches, so legacy files are always reported as needing a
            // rewrap.
            return id is not null && string.Equals(id, _ring().ActiveKeyId, StringComparison.Ordinal)
                ? RewrapState.UpToDate : RewrapState.Rewrap;
        }
        catch (OperationCanceledException)
        {
            // Cancellation must reach the caller; the IO filter below would otherwise not see it,
            // but the explicit rethrow keeps it out of any broader handler added later.
            throw;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            // Undetermined because the file cannot be read at all. The caller keeps the original.
            return RewrapState.Unknown;
        }
    }

    /// <summary>
    /// Re-encrypts an attachment written under an older key with the current one.
    /// Returns <c>false</c> when the file is missing or unreadable, or when another writer has
    /// changed it since it was examined; the original is left as it was.
    /// </summary>
    public async Task<bool> RewrapAsync(string path, CancellationToken ct = default)
    {
        // Gate first, then the per-file lock, in the same order as every other writer here, so two
        // writers cannot each hold one and wait for the other.
        using (await _gate.BeginWriteAsync(ct).ConfigureAwait(false))
        using (await _files.LockAsync(path, ct).ConfigureAwait(false))
        {
            // Re-checked under the lock: a file replaced meanwhile must never be rewrapped on the
            // strength of an evaluation taken earlier.
            if (await InspectAsync(path, ct).ConfigureAwait(false) != RewrapState.Rewrap) return false;

            // Size and write time are captured after the re-check so the later comparison detects
            // any writer that slipped in while the work file was being produced.
            var examined = new System.IO.FileInfo(path);
            if (!examined.Exists) return false;
            var examinedLength = examined.Length;
            var examinedWritten = examined.LastWriteTimeUtc;

            // One ring snapshot for the whole operation, so decrypt and re-encrypt cannot straddle
            // a key change.
            var ring = _ring();
            var tmp = WorkPath(path);
            try
            {
                // The input is closed before the move below; an open handle on the original could
                // make the replace fail.
                await using (var input = System.IO.File.OpenRead(path))
                {
                    var key = KeyFor(ring, input);
                    // The whole plaintext is held in memory between decrypt and encrypt, so memory
                    // use grows with the attachment size.
                    using var plain = new MemoryStream();
                    await AttachmentCipher.DecryptAsync(input, plain, key, ct).ConfigureAwait(false);
                    plain.Position = 0;
                    await using var output = System.IO.File.Create(tmp);
                    await AttachmentCipher.EncryptAsync(plain, output, ring.ActiveKey, ring.ActiveKeyId, ct)
                        .ConfigureAwait(false);
                }

                // Copied to a local so a concurrent reset of the seam between the null check and
                // the call cannot throw.
                var beforeReplace = BeforeReplace;
                if (beforeReplace is not null) await beforeReplace(path, ct).ConfigureAwait(false);

                // Still the file that was examined? If its size or write time changed, another
                // writer got there first and its content wins.
                var now = new System.IO.FileInfo(path);
                // Only size and write time are compared; a same-size rewrite landing in the same
                // timestamp tick would not be detected.
                if (!now.Exists || now.Length != examinedLength || now.LastWriteTimeUtc != examinedWritten)
                    return false;

                // Replacing by rename means readers see either the old file or the complete new
                // one, never a partial write.
                System.IO.File.Move(tmp, path, overwrite: true);
                return true;
            }
            finally
            {
                // After a successful move the work file no longer exists and this does nothing; on
                // any early return or exception it removes the staged copy.
                Discard(tmp);
            }
        }
    }

    /// <summary>True when the file on disk is encrypted (per its magic header).</summary>
    public async Task<bool> IsEncryptedAsync(string path, CancellationToken ct = default)
    {
        if (!System.IO.File.Exists(path)) return false;
        await using var fs = System.IO.File.OpenRead(path);
        return AttachmentCipher.LooksEncrypted(fs);
    }

    /// <summary>
    /// Encrypts a plaintext file in place. No-op if it is missing or already encrypted.
    /// Writes to a temp file and renames over, so a failure never leaves a half-written file.
    /// </summary>
    public async Task EncryptInPlaceAsync(string path, CancellationToken ct = default)
    {
        using (await _gate.BeginWriteAsync(ct).ConfigureAwait(false))
        using (await _files.LockAsync(path, ct).ConfigureAwait(false))
        {
            // Checked again under the lock because the file may have been deleted or encrypted by
            // another writer since the caller looked.
            if (!System.IO.File.Exists(path)) return;
            if (await IsEncryptedAsync(path, ct).ConfigureAwait(false)) return;

            var ring = _ring();
            var tmp = WorkPath(path);
            try
            {
                await using (var input = System.IO.File.OpenRead(path))
                await using (var output = System.IO.File.Create(tmp))
                    await AttachmentCipher.EncryptAsync(input, output, ring.ActiveKey, ring.ActiveKeyId, ct).ConfigureAwait(false);
                System.IO.File.Move(tmp, path, overwrite: true);
            }
            finally
            {
                Discard(tmp);
            }
        }
    }

    /// <summary>Plaintext bytes of the file at <paramref name="path"/>; passes a still-plaintext file through untouched.</summary>
    public async Task<byte[]> ReadBytesAsync(string path, CancellationToken ct = default)
    {
        // Reads take no gate or file lock; a read racing a replace sees either the old or the new
        // file because writers only ever rename over it.
        var ring = _ring();
        await using var fs = System.IO.File.OpenRead(path);
        if (!AttachmentCipher.LooksEncrypted(fs))
        {
            using var raw = new MemoryStream();
            await fs.CopyToAsync(raw, ct).ConfigureAwait(false);
            return raw.ToArray();
        }

        using var plain = new MemoryStream();
        // The header check leaves the stream positioned where KeyFor and DecryptAsync expect to
        // read it.
        await AttachmentCipher.DecryptAsync(fs, plain, KeyFor(ring, fs), ct).ConfigureAwait(false);
        return plain.ToArray();
    }

    /// <summary>Stores <paramref name="bytes"/> at <paramref name="path"/>, encrypted.</summary>
    public async Task WriteBytesAsync(string path, byte[] bytes, CancellationToken ct = default)
    {
        using (await _gate.BeginWriteAsync(ct).ConfigureAwait(false))
        using (await _files.LockAsync(path, ct).ConfigureAwait(false))
        {
            var ring = _ring();
            var tmp = WorkPath(path);
            try
            {
                // Output goes to the work path and is renamed over the target only when encryption
                // completed, so a failed write leaves any earlier file intact.
                await using (var input = new MemoryStream(bytes))
                await using (var output = System.IO.File.Create(tmp))
                    await AttachmentCipher.EncryptAsync(input, output, ring.ActiveKey, ring.ActiveKeyId, ct).ConfigureAwait(false);
                System.IO.File.Move(tmp, path, overwrite: true);
            }
            finally
            {
                Discard(tmp);
            }
        }
    }

    /// <summary>Streams the plaintext of the file at <paramref name="path"/> to <paramref name="destination"/> (e.g. a ZIP entry being exported).</summary>
    public async Task CopyPlaintextToAsync(string path, Stream destination, CancellationToken ct = default)
    {
        var ring = _ring();
        await using var fs = System.IO.File.OpenRead(path);
        if (AttachmentCipher.LooksEncrypted(fs))
            await AttachmentCipher.DecryptAsync(fs, destination, KeyFor(ring, fs), ct).ConfigureAwait(false);
        else
            await fs.CopyToAsync(destination, ct).ConfigureAwait(false);
    }

    /// <summary>Encrypts the plaintext read from <paramref name="content"/> to <paramref name="path"/> (e.g. an imported ZIP entry).</summary>
    public async Task WriteEncryptedAsync(string path, Stream content, CancellationToken ct = default)
    {
        using (await _gate.BeginWriteAsync(ct).ConfigureAwait(false))
        using (await _files.LockAsync(path, ct).ConfigureAwait(false))
        {
            var ring = _ring();
            var tmp = WorkPath(path);
            try
            {
                // The content stream is read from its current position and is neither rewound nor
                // disposed here; the caller owns it.
                await using (var output = System.IO.File.Create(tmp))
                    await AttachmentCipher.EncryptAsync(content, output, ring.ActiveKey, ring.ActiveKeyId, ct).ConfigureAwait(false);
                System.IO.File.Move(tmp, path, overwrite: true);
            }
            finally
            {
                Discard(tmp);
            }
        }
    }

    /// <summary>
    /// Deletes an attachment file. Missing files are a no-op; an undeletable one is reported,
    /// not thrown — deletion is cleanup, and must not abort the surrounding workflow.
    /// </summary>
    public async Task<bool> DeleteAsync(string path, CancellationToken ct = default)
    {
        // Only the per-file lock is taken, not the key gate, because deleting needs no key.
        using var guard = await _files.LockAsync(path, ct).ConfigureAwait(false);
        try
        {
            if (!System.IO.File.Exists(path)) return false;
            System.IO.File.Delete(path);
            return true;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Decrypts <paramref name="path"/> into a fresh, uniquely named file under
    /// <paramref name="tempDirectory"/> so a viewer can open it as a real file. The caller
    /// is responsible for removing it afterwards.
    /// </summary>
    public async Task<string> DecryptToTempAsync(string path, string tempDirectory, string extension, CancellationToken ct = default)
    {
        var ring = _ring();
        System.IO.Directory.CreateDirectory(tempDirectory);

        // A fresh GUID name means two viewers of the same attachment never collide, and a leading
        // dot on the extension is dropped so "pdf" and ".pdf" give the same name.
        var target = System.IO.Path.Combine(tempDirectory, $"{Guid.NewGuid():N}.{extension.TrimStart('.')}");
        await using var input = System.IO.File.OpenRead(path);
        await using var output = System.IO.File.Create(target);

        if (AttachmentCipher.LooksEncrypted(input))
            await AttachmentCipher.DecryptAsync(input, output, KeyFor(ring, input), ct).ConfigureAwait(false);
        else
            await input.CopyToAsync(output, ct).ConfigureAwait(false);

        return target;
    }

    /// <summary>
    /// Encrypts every plaintext file directly under <paramref name="directory"/>.
    /// Returns the number of files migrated. Files that are already encrypted are skipped.
    /// </summary>
    public async Task<int> MigrateDirectoryAsync(string directory, CancellationToken ct = default)
    {
        // A missing directory migrates nothing rather than throwing.
        if (!System.IO.Directory.Exists(directory)) return 0;

        var migrated = 0;
        foreach (var file in System.IO.Directory.EnumerateFiles(directory))
        {
            // The .enc suffix marks a work file (see WorkPath), not an attachment.
            if (file.EndsWith(".enc", StringComparison.Ordinal)) continue;
            // This pre-check only decides the count; EncryptInPlaceAsync repeats it under the
            // lock, so a file encrypted meanwhile is still counted but left untouched.
            if (await IsEncryptedAsync(file, ct).ConfigureAwait(false)) continue;

            await EncryptInPlaceAsync(file, ct).ConfigureAwait(false);
            migrated++;
        }

        return migrated;
    }

    /// <summary>
    /// The GUID keeps concurrent work files for the same attachment apart, and the ".enc" suffix is
    /// what MigrateDirectoryAsync skips.
    /// </summary>
    private static string WorkPath(string path) => path + "." + Guid.NewGuid().ToString("N") + ".enc";

    private static void Discard(string tmp)
    {
        if (!System.IO.File.Exists(tmp)) return;
        // Only IOException is swallowed; an access error during cleanup still propagates to the
        // caller.
        try { System.IO.File.Delete(tmp); } catch (IOException) { /* leave a stray work file */ }
    }
}
