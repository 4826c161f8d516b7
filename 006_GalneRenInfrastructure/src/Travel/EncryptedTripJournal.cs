using GalneRen.Core.Abstractions;
using GalneRen.Core.Services.Travel;

namespace GalneRen.Infrastructure.Travel;

/// <summary>
/// The trip in progress, on disk.
///
/// <para><b>Why it exists:</b> a trip is recorded while the phone is asleep. Holding it
/// only in memory means a sleeping process is a destroyed trip. The journal gets
/// every fix to storage before the process may be killed.</para>
///
/// <para><b>Why append-only with a terminal record:</b> a crash mid-write corrupts
/// a snapshot rewritten in place. Appends lose at most the single line in flight,
/// and <see cref="LoadAsync"/> skips lines it cannot verify instead of
/// failing the whole file. <see cref="TripJournalCodec.Replay"/> turns the accepted
/// lines into the recording; <see cref="RepairAsync"/> writes back only what was
/// accepted, so a torn tail cannot re-enter at the next restart. The end record lets
/// a finished trip be recognised rather than resurrected.</para>
///
/// <para><b>The file is encrypted, not signed.</b> Every line is sealed by the
/// encryption service before it is written.</para>
/// </summary>
public sealed class EncryptedTripJournal
{
    /// <summary>
    /// Name of the folder the journal is meant to live in.
    /// </summary>
    public const string FolderName = "trip-recording";
    /// <summary>
    /// The fixed name means one journal per directory: StartAsync for a new trip replaces whatever
    /// trip the file held.
    /// </summary>
    private const string FileName = "active.fftrip";

    private readonly IEncryptionService _encryption;
    private readonly string _directory;
    /// <summary>
    /// All file work except Exists runs under this gate, so appends, rewrites, loads and deletes
    /// never interleave.
    /// </summary>
    private readonly SemaphoreSlim _gate;

    /// <summary>
    /// <paramref name="directory"/> is supplied by the host, which decides where the
    /// journal is kept.
    /// </summary>
    public EncryptedTripJournal(IEncryptionService encryption, string directory)
    {
        _encryption = encryption;
        _directory = directory;
        _gate = new SemaphoreSlim(1, 1);
    }

    public string FilePath => Path.Combine(_directory, FileName);

    /// <summary>
    /// Opens (or re-opens after a process death) the journal and writes its header,
    /// replacing any file a previous run left behind.
    /// </summary>
    public async Task StartAsync(TripRecording recording, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(recording);

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // This runs on every start, so the host may pass a directory that does not exist yet.
            Directory.CreateDirectory(_directory);

            var header = await ProtectAsync(TripJournalCodec.Header(recording), ct).ConfigureAwait(false);
            // The header goes to a temporary file that is then moved over the journal, so a reader
            // sees either the old file or the complete new one, never half a header.
            var temp = FilePath + ".tmp";
            await File.WriteAllTextAsync(temp, header + '\n', System.Text.Encoding.UTF8, ct).ConfigureAwait(false);
            File.Move(temp, FilePath, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Durably records a batch of fixes. The flush completes before the call returns,
    /// because the next fix may arrive on a backgrounded process that is about to die.
    /// </summary>
    public Task AppendAsync(IReadOnlyList<RecordedPoint> points, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(points);
        // An empty batch writes nothing, so no journal line ever holds zero points.
        if (points.Count == 0) return Task.CompletedTask;
        // Appends before StartAsync, or after DeleteAsync, are dropped silently rather than
        // raising an error.
        return AppendLineAsync(TripJournalCodec.Points(points), requireFile: false, ct);
    }

    /// <summary>
    /// Records that the trip ended. Once this line is on disk the recording can no
    /// longer be restored as live, whatever happens to the save that follows.
    /// </summary>
    public Task MarkEndAsync(DateTimeOffset endedAt, bool automatic = false, CancellationToken ct = default)
        => AppendLineAsync(TripJournalCodec.End(endedAt, automatic), requireFile: true, ct);

    /// <summary>
    /// Writes the file out again as the trip ended: header, the given points,
    /// then the closing record, in one publish.
    ///
    /// <para>The whole content goes to a temporary file first and replaces the journal
    /// only once it is flushed, so nothing is written halfway.</para>
    /// </summary>
    public async Task RewriteFinishedAsync(
        TripRecording recording,
        IReadOnlyList<RecordedPoint> points,
        DateTimeOffset endedAt,
        bool automatic = false,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(recording);
        ArgumentNullException.ThrowIfNull(points);

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(_directory);

            var content = new System.Text.StringBuilder();
            content.Append(await ProtectAsync(TripJournalCodec.Header(recording), ct).ConfigureAwait(false)).Append('\n');
            // Zero points produce no points line, matching AppendAsync, which never writes an
            // empty batch.
            if (points.Count > 0)
                content.Append(await ProtectAsync(TripJournalCodec.Points(points), ct).ConfigureAwait(false)).Append('\n');
            // Each record is sealed on its own, so at load every line can be verified and skipped
            // independently.
            content.Append(await ProtectAsync(TripJournalCodec.End(endedAt, automatic), ct).ConfigureAwait(false)).Append('\n');

            var temp = FilePath + ".tmp";
            await using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(content.ToString()), ct).ConfigureAwait(false);
                await stream.FlushAsync(ct).ConfigureAwait(false);
                // FlushAsync only empties the managed buffer; this asks the OS to put the bytes on
                // the device before the move publishes the file.
                stream.Flush(flushToDisk: true);
            }

            // The journal is replaced only after the content is on disk, so it is never the
            // partial file.
            File.Move(temp, FilePath, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task AppendLineAsync(string plaintext, bool requireFile, CancellationToken ct)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!File.Exists(FilePath))
            {
                // An end record with no trip to close would be lost silently, so MarkEndAsync
                // throws instead of returning.
                if (requireFile)
                    throw new FileNotFoundException("The trip journal does not exist.", FilePath);

                // Points recorded after the journal was deleted: there is no active
                // trip to belong to, so there is nowhere for them to go.
                return;
            }

            var line = await ProtectAsync(plaintext, ct).ConfigureAwait(false);
            // Example: a file ending in a torn fragment with no trailing newline gets "\n" first,
            // so the fragment stays its own bad line and the new record remains a good one.
            var separator = await EndsWithNewLineAsync(ct).ConfigureAwait(false) ? "" : "\n";

            // FileShare.Read lets another reader open the file while this append is in progress.
            await using var stream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            var bytes = System.Text.Encoding.UTF8.GetBytes(separator + line + '\n');
            await stream.WriteAsync(bytes, ct).ConfigureAwait(false);
            await stream.FlushAsync(ct).ConfigureAwait(false);

            // Without this, a fix survives a process death only if the OS chose to
            // have already written it back.
            stream.Flush(flushToDisk: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns the recovered recording, or <see langword="null"/> when there is none:
    /// no file, or one whose first line cannot be read.
    /// </summary>
    public async Task<TripRecording?> LoadAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!File.Exists(FilePath)) return null;

            // After a restart the key may not have been loaded yet.
            await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);

            // Splits on "\n" and "\r\n"; each line is also trimmed before decrypting.
            var lines = await File.ReadAllLinesAsync(FilePath, System.Text.Encoding.UTF8, ct).ConfigureAwait(false);

            var plain = new List<string>(lines.Length);
            var intact = new List<string>(lines.Length); // ciphertext of accepted lines
            var brokenTail = false;

            foreach (var line in lines)
            {
                // Blank lines are neither accepted nor counted as broken, so they never trigger a
                // repair.
                if (string.IsNullOrWhiteSpace(line)) continue;

                try
                {
                    // The same trimmed text is kept as ciphertext, so a repair writes back exactly
                    // what decrypted.
                    plain.Add(_encryption.DecryptString(line.Trim()));
                    intact.Add(line.Trim());
                }
                catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or FormatException or InvalidOperationException or KeyNotFoundException)
                {
                    // A half-written line, or one the running build cannot read.
                    // Skip it; do not lose the whole trip to one line. Without a
                    // readable first line there is nothing to recover.
                    if (plain.Count == 0) return null;
                    // This is set for any skipped line after the first readable one, not only the
                    // last, so a bad line in the middle is also dropped by the repair.
                    brokenTail = true;
                }
            }

            // Rewrite the file with only the lines that were accepted.
            if (brokenTail) await RepairAsync(intact, ct).ConfigureAwait(false);

            // Only lines that decrypted reach Replay, in the order they appear in the file.
            return TripJournalCodec.Replay(plain);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// <see langword="true"/> when a journal file exists on disk.
    ///
    /// <para>Lets callers distinguish "no journal" (<c>false</c>) from "a journal
    /// exists but could not be read" (<c>LoadAsync</c> returning <c>null</c> while
    /// this is <c>true</c>).</para>
    /// </summary>
    public bool Exists => File.Exists(FilePath);

    /// <summary>
    /// Removes the journal once its contents are safely recorded as a route, or
    /// discarded on purpose. Leaving it behind would resurrect stopped trips as
    /// recoverable ones on the next launch.
    /// </summary>
    public async Task DeleteAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (File.Exists(FilePath)) File.Delete(FilePath);
            // A temporary file left by an interrupted start, rewrite or repair is removed together
            // with the journal.
            TryDelete(FilePath + ".tmp");
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> ProtectAsync(string plaintext, CancellationToken ct)
    {
        await _encryption.EnsureReadyAsync(ct).ConfigureAwait(false);

        // Taken for the whole protection, so a point cannot be sealed with a key
        // that a running rotation is replacing.
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        return _encryption.EncryptString(plaintext);
    }

    private async Task<bool> EndsWithNewLineAsync(CancellationToken ct)
    {
        // Guards against a torn write: if the previous process died mid-line, an
        // append without this separator would splice a new record onto the fragment
        // and make a perfectly good line unreadable.
        await using var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // An empty file counts as ending with a newline, so the first append adds no leading
        // separator.
        if (stream.Length == 0) return true;

        // Only the last byte is read, however long the file is.
        stream.Seek(-1, SeekOrigin.End);
        var last = new byte[1];
        var read = await stream.ReadAsync(last, ct).ConfigureAwait(false);
        return read == 1 && last[0] == (byte)'\n';
    }

    /// <summary>
    /// Rewrites the file with only the lines that verified and decoded.
    ///
    /// <para>Without this the bad lines would come back at the next restart.
    /// Failure here is not fatal: the recording is already good in memory, so the
    /// caller still proceeds.</para>
    /// </summary>
    private async Task RepairAsync(IReadOnlyList<string> intact, CancellationToken ct)
    {
        // This shares the temporary name with StartAsync and RewriteFinishedAsync; the caller
        // holds the gate, so they never use it at the same time.
        var temp = FilePath + ".tmp";
        try
        {
            await using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Example: from lines A, B (broken) and C, this writes "A\nC\n".
                await stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(string.Join('\n', intact) + '\n'), ct).ConfigureAwait(false);
                await stream.FlushAsync(ct).ConfigureAwait(false);
                stream.Flush(flushToDisk: true);
            }

            File.Move(temp, FilePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The journal is left as it was; the bad lines stay on disk until a later load repairs
            // them successfully.
            TryDelete(temp);
        }
    }

    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); }
        catch (IOException) { } // best effort: a leftover temp file is not a data problem
        catch (UnauthorizedAccessException) { }
    }
}
