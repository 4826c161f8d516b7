using System.Net;
using System.Security.Cryptography;
using GalneRen.Core.Localization;

namespace GalneRen.Ai.Onnx;

/// <summary>
/// Checksum-verified downloader for on-device AI models.
///
/// Every model passes the SAME code path before it is trusted: expected
/// SHA-256 from the model metadata → URL allow-list (https + known hosts only) →
/// content downloaded to a temporary file while hashing INCREMENTALLY (never a
/// second full-file read, so peak storage stays temp + final) → size AND hash
/// compared → move to the final path. Anything that fails is deleted.
/// Storage is staged per model. The caller owns the model inputs and the
/// active-storage root.
///
/// <para><b>Storage layout (one directory per model):</b></para>
/// <para>
/// <c>&lt;root&gt;/&lt;modelId&gt;/integrity.verified</c> — a marker recording
/// the EXACT revision + every file's size and expected SHA-256. Completeness
/// requires this marker to equal the model's CURRENT metadata, so installed
/// bytes that were verified against different metadata (an older revision, a
/// different hash) are recognised as a different set, and changing the
/// revision or any hash forces a re-download.
/// </para>
/// </summary>
public sealed class ModelDownloadManager
{
    private readonly string _rootDirectory;
    private readonly HttpMessageInvoker _http;
    private readonly Func<string, long> _availableFreeSpace;

    public ModelDownloadManager(
        string rootDirectory,
        HttpMessageInvoker? http = null,
        Func<string, long>? availableFreeSpace = null)
    {
        // The root is normalised once, so all containment checks compare full paths against the
        // same string.
        _rootDirectory = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootDirectory));
        _http = http ?? SharedHttp;
        // By default, free space is read from the drive that holds the given path.
        _availableFreeSpace = availableFreeSpace ?? (path => new DriveInfo(path).AvailableFreeSpace);
    }

    // Connection pool shared across instances.
    private static readonly HttpMessageInvoker SharedHttp = CreateClient();

    private static HttpClient CreateClient()
    {
        // Redirects are resolved manually so every hop is validated against
        // the allow-list (see GetFollowingRedirectsAsync).
        var handler = new HttpClientHandler { AllowAutoRedirect = false };
        // The long timeout allows a multi-GB model to finish on a slow connection. It applies to
        // every request made through the shared client.
        var client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(45) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("BraroRen/1.0 (+offline-ai)");
        client.DefaultRequestHeaders.Accept.ParseAdd("*/*");
        return client;
    }

    /// <summary>The staging directory for a model's files.</summary>
    public string ModelDirectory(OnnxModelInfo model)
    {
        // The id is validated before it is combined into a path, and EnsureContained then keeps it
        // a single entry below the root.
        if (!AiModelValidation.IsValidModelId(model.Id))
            throw new ModelIntegrityException(AiStrings.Format("Ai_Err_InvalidModelId", model.Id));

        return EnsureContained(_rootDirectory, Path.Combine(_rootDirectory, model.Id));
    }

    /// <summary>True if every file exists with the expected size AND the set
    /// verifiably matches this metadata (see the storage-layout remarks).
    /// Directories without a matching integrity marker are never treated as
    /// complete.</summary>
    public bool IsComplete(OnnxModelInfo model)
    {
        // Metadata that fails validation is reported as incomplete here instead of throwing, while
        // DownloadAsync throws for the same input.
        if (AiModelValidation.Validate(model) != null) // placeholders are never models
            return false;
        if (!model.HasIntegrityMetadata)
            return false;

        var dir = ModelDirectory(model);
        foreach (var file in model.Files)
        {
            // A RelativePath that resolves outside the model directory throws instead of returning
            // false.
            var path = EnsureContained(dir, Path.Combine(dir, file.RelativePath));
            if (!File.Exists(path))
                return false;
            if (new FileInfo(path).Length != file.SizeBytes)
                return false;
        }
        // The marker is compared last, after the cheap existence and size checks have passed. File
        // contents are not re-hashed here.
        return VerifiedManifestMatches(model, dir);
    }

    /// <summary>Downloads all files and verifies size + SHA-256 for each.
    /// Progress is 0..1 across the whole bundle. Storage is staged per model,
    /// an existing file with matching size and hash is kept, and leftover
    /// .part files from an interrupted earlier download are deleted.</summary>
    public async Task DownloadAsync(OnnxModelInfo model, IProgress<double>? progress, CancellationToken ct)
    {
        var invalid = AiModelValidation.Validate(model);
        if (invalid != null)
            throw new ModelIntegrityException(invalid);
        if (!model.HasIntegrityMetadata)
            throw new ModelIntegrityException(AiStrings.Get("Ai_Err_IntegrityMissing"));

        var dir = ModelDirectory(model);
        // The directory must exist before the link check, because the check only tests directories
        // that exist.
        Directory.CreateDirectory(dir);
        EnsureNoSymlinksBelowRoot(dir);

        // Preflight: pending = everything not already in place with the right
        // size; headroom = temp file + final file coexist during the move.
        var pending = PendingBytes(model, dir);
        // Nothing is pending when every file already has the right size, so the free-space probe
        // is skipped in that case.
        if (pending > 0)
            EnsureFreeSpaceFor(pending, dir);

        // Existing files with the right size are re-hashed below; anything
        // else is downloaded again. Sweep stray *.part files first so crash
        // leftovers never need clearing by hand.
        DeleteStrayPartFiles(dir);
        try
        {
            // Math.Max keeps the divisor at least 1, so a bundle whose TotalBytes is 0 cannot
            // divide by zero in the progress math.
            var total = Math.Max(1, model.TotalBytes);
            long done = 0;

            foreach (var file in model.Files)
            {
                var target = EnsureContained(dir, Path.Combine(dir, file.RelativePath));
                var directory = Path.GetDirectoryName(target)!;
                Directory.CreateDirectory(directory);
                EnsureNoSymlinksBelowRoot(directory);

                // Reject targets that are links/reparse points: a symlink at a
                // file path could otherwise redirect the write when the
                // verified .part is moved into place.
                if (IsLinkEntry(target))
                    throw new ModelIntegrityException($"Zieldatei '{file.RelativePath}' ist ein symbolischer Link und wird abgelehnt.");

                // The hash is computed only when the size already matches, because &&
                // short-circuits. A file of the wrong size is downloaded again without being read.
                var existingOk = File.Exists(target) && new FileInfo(target).Length == file.SizeBytes
                    && await HashMatchesAsync(target, file.Sha256Hex, ct).ConfigureAwait(false);

                if (existingOk)
                {
                    // Kept files still advance progress by their full size, so the reported
                    // fraction covers the whole bundle.
                    done += file.SizeBytes;
                    progress?.Report(Math.Min(1, done / (double)total));
                    continue;
                }

                // The current file is taken out of the remaining total before it is fetched, so
                // the recheck before its move asks only for the files still to come. Files with a
                // matching size but a bad hash were never counted in pending, and Math.Max keeps
                // the total from going below zero.
                pending = Math.Max(0, pending - file.SizeBytes);
                done = await DownloadOneAsync(model, file, target, done, total, pending, progress, ct).ConfigureAwait(false);
            }

            // Recorded ONLY after every file verified — so an interruption
            // (or changed metadata) can never be mistaken for a complete set.
            WriteVerifiedManifest(model, dir);
        }
        finally
        {
            // Leave no *.part behind, whatever happened above.
            DeleteStrayPartFiles(dir);
        }

        progress?.Report(1.0);
    }

    // ── Path containment ────────────────────────────────────────────────────

    private static string EnsureContained(string root, string candidate)
    {
        var full = Path.GetFullPath(candidate);
        var prefix = root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar;
        // The separator-terminated prefix keeps a sibling such as "<root>2" from passing as
        // contained, and the length test rejects the root itself, so every accepted path names an
        // entry strictly below the root. The comparison is ordinal, so differences in case count
        // as outside.
        if (!full.StartsWith(prefix, StringComparison.Ordinal) || full.Length <= prefix.Length)
            throw new ModelIntegrityException(AiStrings.Format("Ai_Err_PathEscapes", candidate));
        return full;
    }

    /// <summary>EnsureContained is a purely lexical string check: a
    /// pre-existing <c>&lt;root&gt;/&lt;modelId&gt;/subdir</c> symlink
    /// pointing outside the root lexically contains fine and would let the
    /// download write out of the managed tree. Walks every directory from
    /// <paramref name="directory"/> up to (excluding) the root and refuses
    /// any that is a link.</summary>
    private void EnsureNoSymlinksBelowRoot(string directory)
    {
        var full = EnsureContained(_rootDirectory, directory);
        // Both sides are full paths from GetFullPath, so the walk ends exactly at the root and the
        // root itself is never tested for being a link.
        while (!string.Equals(full, _rootDirectory, StringComparison.Ordinal))
        {
            if (Directory.Exists(full) && Directory.ResolveLinkTarget(full, returnFinalTarget: true) != null)
                throw new ModelIntegrityException($"Verzeichnis '{full}' ist ein symbolischer Link und wird abgelehnt.");

            var parent = Path.GetDirectoryName(full);
            // A parent that is null or not shorter means the walk can no longer make progress
            // toward the root, so it stops with an error rather than looping.
            if (parent == null || parent.Length >= full.Length)
                throw new ModelIntegrityException(AiStrings.Format("Ai_Err_PathEscapes", directory));

            full = parent;
        }
    }

    /// <summary>Bytes that must actually be transferred: every file not
    /// already present with the expected size counts in full. Matching-size
    /// but corrupt files are invisible in advance — the headroom margin
    /// absorbs those.</summary>
    private static long PendingBytes(OnnxModelInfo model, string dir)
    {
        long pending = 0;
        foreach (var file in model.Files)
        {
            var path = EnsureContained(dir, Path.Combine(dir, file.RelativePath));
            if (!File.Exists(path) || new FileInfo(path).Length != file.SizeBytes)
                pending += file.SizeBytes;
        }
        return pending;
    }

    /// <summary>Fails when the volume cannot plausibly host the pending
    /// temp+final files plus headroom. A probe failure skips the check when
    /// the pending bytes are small — but never for model-sized byte counts:
    /// a volume that yields no capacity answer must not waive the headroom
    /// contract for a multi-GB model.</summary>
    private void EnsureFreeSpaceFor(long pendingBytes, string path)
    {
        long free;
        try
        {
            free = _availableFreeSpace(path);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // ≤ 256 MB of pending work passes; larger downloads fail closed.
            if (pendingBytes <= 256L << 20)
                return;
            throw new ModelStorageException(AiStrings.Format("Ai_Err_DiskUnknown", ex.GetType().Name, 256L << 20, pendingBytes));
        }

        // Headroom is 2 GiB (2L << 30) on top of the pending bytes. For example, 3 GiB pending
        // requires at least 5 GiB free.
        var required = pendingBytes + (2L << 30);
        if (free < required)
            throw new ModelStorageException(AiStrings.Format("Ai_Err_DiskFull", required, free));
    }

    /// <summary>True for symbolic links and other link entries, whether the
    /// path is a file or a directory. Probe failures count as links, so the
    /// check fails closed.</summary>
    private static bool IsLinkEntry(string path)
    {
        try
        {
            if (new FileInfo(path).LinkTarget != null) // null for regular files
                return true;

            return Directory.Exists(path) && new DirectoryInfo(path).LinkTarget != null;
        }
        catch (IOException)
        {
            // Any I/O error while probing counts as a link, so an uncertain entry is refused.
            return true;          // fail closed
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
    }

    /// <summary>Deletes every .part left behind by an interrupted or rejected
    /// download. Reparse points are skipped during enumeration, so a
    /// subdirectory link out of the managed tree is never followed; files
    /// that cannot be deleted are left untouched.</summary>
    private void DeleteStrayPartFiles(string dir)
    {
        if (!Directory.Exists(dir))
            return;

        // If the directory path contains a link, the sweep is skipped entirely rather than
        // enumerating through it.
        try { EnsureNoSymlinksBelowRoot(dir); }
        catch (ModelIntegrityException) { return; }

        var options = new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint };
        foreach (var part in Directory.EnumerateFiles(dir, "*.part", options))
        {
            try { File.Delete(part); }
            catch (IOException) { /* locked leftover: leave it */ }
            catch (UnauthorizedAccessException) { }
        }
    }

    private async Task<long> DownloadOneAsync(
        OnnxModelInfo model, OnnxModelFile file, string target, long done, long total,
        long pendingAfterFile, IProgress<double>? progress, CancellationToken ct)
    {
        var parent = Path.GetDirectoryName(target)!;
        // The random GUID keeps each attempt's temporary name unique, and the .part suffix lets
        // DeleteStrayPartFiles find and remove it later.
        var tmp = target + "." + Guid.NewGuid().ToString("N") + ".part";
        var fileStart = done;             // progress is computed relative to this
                                          // file's own baseline
        try
        {
            using var response = await GetFollowingRedirectsAsync(model.FileUrl(file), ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Download von '{file.RelativePath}' fehlgeschlagen: HTTP {(int)response.StatusCode} {response.ReasonPhrase}.");

            using var sha = SHA256.Create();
            long written = 0;
            // CreateNew fails if the .part already exists, so an existing
            // file or planted link at the temporary name is never written to.
            var streamOptions = new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write,
                Share = FileShare.None,
                Options = FileOptions.Asynchronous,
            };

            // Last gate before creating the file.
            EnsureNoSymlinksBelowRoot(parent);
            await using (var hashingInput = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await using (var output = new FileStream(tmp, streamOptions))
            {
                // Gate between Create and Write: a concurrent actor can still
                // swap an ancestor between the check above and the open. The
                // handle is open, so Name is the path the write actually lands
                // on: it must resolve under _rootDirectory with no link below
                // it, else we refuse before writing.
                EnsureContained(_rootDirectory, output.Name);
                EnsureNoSymlinksBelowRoot(parent);

                if (File.ResolveLinkTarget(output.Name, returnFinalTarget: true) != null)
                    throw new ModelIntegrityException(AiStrings.Format("Ai_Err_TempSymlink", file.RelativePath));

                var buffer = new byte[1_048_576];
                int n;
                while ((n = await hashingInput.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
                {
                    written += n;
                    // Aborting as soon as the stream runs past the expected size limits how much
                    // an oversized response can write to disk.
                    if (written > file.SizeBytes)
                        throw new ModelIntegrityException(AiStrings.Format("Ai_Err_ExceedsExpected", file.RelativePath));

                    sha.TransformBlock(buffer, 0, n, null, 0);
                    await output.WriteAsync(buffer.AsMemory(0, n), ct).ConfigureAwait(false);

                    done = fileStart + written;
                    // Clamping done to total keeps the reported progress within 0..1 even when the
                    // metadata total understates the real file sizes.
                    progress?.Report(Math.Min(1, Math.Min(done, total) / (double)total));
                }
                sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            }

            if (written != file.SizeBytes)
                throw new ModelIntegrityException(AiStrings.Format("Ai_Err_UnexpectedSize", file.RelativePath, written, file.SizeBytes));

            // Size is checked before the hash, so a truncated download is reported as a size
            // mismatch.
            var actual = Convert.ToHexString(sha.Hash!).ToLowerInvariant(); // SHA256.Hash cannot be null here — TransformFinalBlock ran above
            // Both hex strings are lowercase before the fixed-time compare, so the letter case
            // used in the metadata hash does not matter.
            if (!CryptographicOperations.FixedTimeEquals(
                    System.Text.Encoding.ASCII.GetBytes(actual),
                    System.Text.Encoding.ASCII.GetBytes(file.Sha256Hex.ToLowerInvariant())))
                throw new ModelIntegrityException(AiStrings.Format("Ai_Err_BadChecksum", file.RelativePath));

            // A file already sitting at the target would make
            // File.Move(overwrite:false) fail after the whole download
            // completed, so remove it first.
            EnsureNoSymlinksBelowRoot(parent);
            if (IsLinkEntry(target))
                throw new ModelIntegrityException($"Zieldatei '{file.RelativePath}' ist ein symbolischer Link und wird abgelehnt.");
            if (File.Exists(target))
                File.Delete(target);

            // Final gate just before the non-overwriting rename: link entries,
            // still-present files and planted directories all refuse here.
            if (IsLinkEntry(target) || File.Exists(target) || Directory.Exists(target))
                throw new ModelIntegrityException($"Zielpfad '{file.RelativePath}' ist unerwartet belegt; Download verworfen.");

            // Re-assert headroom for the rest of the batch: the disk may
            // have shrunk during a long download.
            EnsureFreeSpaceFor(pendingAfterFile, parent);
            File.Move(tmp, target, overwrite: false);

            done = fileStart + file.SizeBytes;
            progress?.Report(Math.Min(1, done / (double)total));
            return done;
        }
        finally
        {
            // After a successful move the temporary name no longer exists, so this cleanup only
            // matters on failure or cancellation.
            TryDeletePartFile(tmp);
        }
    }

    private static void TryDeletePartFile(string tmp)
    {
        try
        {
            // A link at the temporary name is left alone, so a delete never acts on the link's
            // target.
            if (new FileInfo(tmp).LinkTarget != null) // never follow a link to delete
                return;
            if (File.Exists(tmp))
                File.Delete(tmp);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Follows up to six redirects by hand, validating every hop
    /// against the URL allow-list first. Relative Location values resolve
    /// against the CURRENT hop.</summary>
    private async Task<HttpResponseMessage> GetFollowingRedirectsAsync(string url, CancellationToken ct)
    {
        Uri current = EnsureAllowedUrl(url);

        // At most six requests are sent. If the last one still answers with a redirect, the method
        // throws.
        for (var hop = 0; hop < 6; hop++)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, current);
            // For an HttpClient, ResponseHeadersRead returns once the headers arrive, so a
            // multi-GB body is streamed rather than buffered in memory. Other invokers use the
            // plain SendAsync.
            var response = _http is HttpClient client
                ? await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false)
                : await _http.SendAsync(request, ct).ConfigureAwait(false);

            if (!IsRedirect(response.StatusCode))
                return response;

            var location = response.Headers.Location;
            // The redirect response is disposed before the next hop so its connection goes back to
            // the pool.
            response.Dispose();
            if (location == null)
                throw new HttpRequestException(AiStrings.Format("Ai_Err_RedirectNoTarget", url));

            // The next hop re-runs the same parser as the initial URL, via
            // OriginalString.
            var resolved = location.IsAbsoluteUri ? location : new Uri(current, location);
            // Every hop, relative ones included, goes through the same scheme and host checks as
            // the first URL.
            current = EnsureAllowedUrl(resolved.OriginalString); // enforce allow-list on every hop
        }

        throw new HttpRequestException(AiStrings.Format("Ai_Err_TooManyRedirects", url));
    }

    private static bool IsRedirect(HttpStatusCode code) =>
        (int)code is 301 or 302 or 303 or 307 or 308;

    /// <summary>Hosts we are willing to fetch model artifacts from.</summary>
    private static readonly string[] AllowedHostSuffixes =
    [
        ".huggingface.co",
        "huggingface.co",
        ".hf.co",
        "hf.co",
    ];

    internal static Uri EnsureAllowedUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            throw new ModelIntegrityException(AiStrings.Format("Ai_Err_InvalidUrl", url));
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            throw new ModelIntegrityException(AiStrings.Format("Ai_Err_HttpsOnly", uri.Scheme));

        // IP literals and hosts outside the allow-list are rejected.
        if (IsDisallowedHost(uri))
            throw new ModelIntegrityException(AiStrings.Format("Ai_Err_HostNotAllowed", uri.Host));
        return uri;
    }

    private static bool IsDisallowedHost(Uri uri)
    {
        var host = uri.Host;
        // Hosts given as IP literals are refused outright, whatever the allow-list holds.
        if (IPAddress.TryParse(host, out _))
            return true;

        // Suffix rule: match the host exactly or require a proper ".suffix"
        // boundary, so "huggingface.co.evil.example" and "evil-hf.co" fail.
        return !AllowedHostSuffixes.Any(suffix => suffix.StartsWith('.')
            ? host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
            : host.Equals(suffix, StringComparison.OrdinalIgnoreCase));
    }

    private static async Task<bool> HashMatchesAsync(string path, string expectedHex, CancellationToken ct)
    {
        await using var fs = File.OpenRead(path);
        var actual = Convert.ToHexString(await SHA256.HashDataAsync(fs, ct).ConfigureAwait(false)).ToLowerInvariant();
        return string.Equals(actual, expectedHex.ToLowerInvariant(), StringComparison.Ordinal);
    }

    // ── Verified-installation marker ────────────────────────────────────────
    // Lists the revision and every file's size + expected SHA-256 exactly as
    // this path verified them. It is written only after every file was
    // checked, and completeness compares it to the model's CURRENT metadata,
    // so a changed revision or hash can never be mistaken for an intact set.

    private static string ManifestPath(string dir) => Path.Combine(dir, "integrity.verified");

    /// <summary>
    /// Format: the revision on the first line, then one "path&lt;TAB&gt;size&lt;TAB&gt;hash" line
    /// per file in Files order. For example, "r1\nmodel.onnx\t1024\t&lt;hash&gt;". Reordering the
    /// files or changing any hash changes the text, so the set no longer counts as complete.
    /// </summary>
    private static string ManifestContent(OnnxModelInfo model) =>
        model.Revision + "\n"
        + string.Join("\n", model.Files.Select(f => $"{f.RelativePath}\t{f.SizeBytes}\t{f.Sha256Hex.ToLowerInvariant()}"));

    // An unwritable marker throws; the set then stays incomplete.
    private static void WriteVerifiedManifest(OnnxModelInfo model, string dir)
    {
        // The marker is written only after the loop finishes, so a failure on any file leaves the
        // set incomplete.
        File.WriteAllText(ManifestPath(dir), ManifestContent(model));
    }

    private static bool VerifiedManifestMatches(OnnxModelInfo model, string dir)
    {
        var path = ManifestPath(dir);
        // The marker must equal the current metadata character for character (ordinal). A missing
        // marker means not complete.
        return File.Exists(path) && string.Equals(File.ReadAllText(path), ManifestContent(model), StringComparison.Ordinal);
    }
}
