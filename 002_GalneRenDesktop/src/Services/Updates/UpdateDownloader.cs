using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>Verified outcome of downloading an installer package.</summary>
/// <param name="Build">The exact canonical build associated with a successful result.</param>
public sealed record UpdateDownloadResult(
    UpdateDownloadError Error,
    string? InstallerPath,
    string? SignatureText = null,
    int Build = 0)
{
    /// <summary>True when a signature-verified installer package is ready to launch.</summary>
    public bool Succeeded => Error == UpdateDownloadError.None && InstallerPath is not null;
}

/// <summary>
/// Downloads an installer beside a detached signature. Bytes are checked against an allowed
/// release origin and a size ceiling, streamed only into a private staging directory,
/// and verified before any path is returned to a launcher.
/// </summary>
public sealed class UpdateDownloader
{
    /// <summary>
    /// Values live for the whole instance; the handler is shared by every download this instance
    /// performs.
    /// </summary>
    private readonly DesktopUpdateOptions _options;
    private readonly HttpMessageHandler _handler;
    private readonly UpdateSignatureVerifier _verifier;
    private readonly string _cacheRoot;

    public UpdateDownloader(DesktopUpdateOptions options, string cacheRoot, HttpMessageHandler? handler = null)
    {
        _options = options;
        _cacheRoot = cacheRoot;
        // Redirects are not followed, so only the URI checked by policy is ever requested.
        _handler = handler ?? new SocketsHttpHandler { AllowAutoRedirect = false, PooledConnectionLifetime = TimeSpan.FromMinutes(5) };
        _verifier = new UpdateSignatureVerifier(options.TrustedPublicKeyPems);
    }

    /// <summary>False in unsigned builds, where no installer may be downloaded.</summary>
    public bool CanVerify => _verifier.HasTrustedKeys;

    /// <summary>Downloads and verifies an offer. Cancellation and partial downloads never escape staging.</summary>
    public async Task<UpdateDownloadResult> DownloadAsync(UpdateOffer offer, IProgress<double>? progress, CancellationToken ct)
    {
        // Without a trusted key nothing is fetched at all, not even the signature.
        if (!_verifier.HasTrustedKeys)
            return new UpdateDownloadResult(UpdateDownloadError.NoTrustedKey, null);
        // Both the URL policy and the newer-than-current check must pass. No staging directory
        // exists yet, so a rejected offer leaves nothing to clean up.
        if (!UpdateArtifactPolicy.TryValidateDownloadUrl(
            offer.DownloadUrl,
            offer.Target,
            offer.Version,
            _options.AllowedDownloadHosts,
            _options.AllowLoopbackHttp,
            out var uri,
            out var fileName)
            || !UpdateArtifactPolicy.IsNewer(
                offer.Version,
                offer.Build,
                _options.CurrentVersion,
                _options.CurrentBuild))
            return new UpdateDownloadResult(UpdateDownloadError.InvalidOffer, null);

        // Runs before the new directory is created, so the directory about to be used is never
        // removed by it.
        CleanupOldDownloads();
        var directory = CreatePrivateDirectory();
        var installerPath = Path.Combine(directory, fileName);
        // Bytes land under a .part name, so installerPath exists only once the whole body was
        // written within the ceiling.
        var partialPath = installerPath + ".part";
        try
        {
            // The handler is not disposed with this client, so it stays usable for later
            // downloads. The client's own timeout is off because each phase below sets its own
            // deadline through a linked token.
            using var http = new HttpClient(_handler, disposeHandler: false) { Timeout = Timeout.InfiniteTimeSpan };

            // The signature is fetched and decoded before the large transfer and verified
            // against the installer once it has been fully written.
            string signatureText;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // One deadline covers both the headers and the body of the signature request.
                timeout.CancelAfter(_options.RequestTimeout);
                using var sigResponse = await http.GetAsync(
                    new Uri(uri.AbsoluteUri + ".sig"),
                    HttpCompletionOption.ResponseHeadersRead,
                    timeout.Token);
                if (sigResponse.StatusCode != HttpStatusCode.OK)
                    return Fail(directory, UpdateDownloadError.SignatureMissing);
                var length = sigResponse.Content.Headers.ContentLength;
                // A declared length over 4096 is rejected before any body is read. The bounded
                // read also caps bodies that declare no length, and a null result is treated as
                // invalid.
                if (length is > 4096)
                    return Fail(directory, UpdateDownloadError.SignatureInvalid);
                var bytes = await UpdateChecker.ReadBoundedAsync(sigResponse.Content, 4096, timeout.Token);
                if (bytes is null) return Fail(directory, UpdateDownloadError.SignatureInvalid);
                signatureText = Encoding.UTF8.GetString(bytes);
            }
            // Malformed signature text fails here, before the large installer transfer starts.
            if (!UpdateSignatureVerifier.TryDecodeSignatures(signatureText, out _))
                return Fail(directory, UpdateDownloadError.SignatureInvalid);

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                HttpResponseMessage response;
                try
                {
                    // The header wait has its own limit, separate from the per-chunk stall limit.
                    timeout.CancelAfter(_options.DownloadHeadersTimeout);
                    response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    return Fail(directory, UpdateDownloadError.Stalled);
                }
                using (response)
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return Fail(directory, UpdateDownloadError.Network);
                    var total = response.Content.Headers.ContentLength;
                    // Applies only when a length is declared. The loop below enforces the same
                    // ceiling on the bytes actually received.
                    if (total is { } declared && declared > _options.MaxInstallerBytes)
                        return Fail(directory, UpdateDownloadError.TooLarge);

                    // A flag is used instead of returning inside the loop so the file stream is
                    // closed before Fail deletes the directory.
                    var oversized = false;
                    try
                    {
                        timeout.CancelAfter(_options.DownloadStallTimeout);
                        await using var source = await response.Content.ReadAsStreamAsync(timeout.Token);
                        // CreateNew fails if the path already exists. A fresh directory is made
                        // per download, so that only happens on a collision.
                        await using (var target = new FileStream(
                            partialPath,
                            FileMode.CreateNew,
                            FileAccess.Write,
                            FileShare.None,
                            bufferSize: 81920,
                            FileOptions.Asynchronous))
                        {
                            var buffer = new byte[81920];
                            long written = 0;
                            while (true)
                            {
                                // A fresh deadline before every receive makes idle chunks fail
                                // while preserving cancellation by the enclosing user or host.
                                timeout.CancelAfter(_options.DownloadStallTimeout);
                                var count = await source.ReadAsync(buffer.AsMemory(), timeout.Token);
                                if (count <= 0) break;
                                written += count;
                                // The check comes before the write, so the chunk that crosses the
                                // ceiling is never written to disk.
                                if (written > _options.MaxInstallerBytes) { oversized = true; break; }
                                // Disk writes use only the caller's token, so a slow disk is not
                                // reported as a network stall.
                                await target.WriteAsync(buffer.AsMemory(0, count), ct);

                                // Progress is reported only when a positive length was declared.
                                // It is capped at 1 for bodies longer than declared; 30,000,000 of
                                // 60,000,000 bytes reports 0.5.
                                if (total is > 0)
                                    progress?.Report(Math.Min(1, (double)written / total.Value));
                            }
                            await target.FlushAsync(ct);
                        }
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        return Fail(directory, UpdateDownloadError.Stalled);
                    }
                    if (oversized) return Fail(directory, UpdateDownloadError.TooLarge);
                }
            }
            // Promotion occurs only after both the declared and actual ceiling checks and the full body transfer.
            File.Move(partialPath, installerPath);

            if (!await _verifier.VerifyFileAsync(
                installerPath,
                fileName,
                offer.Build,
                signatureText,
                ct))
                return Fail(directory, UpdateDownloadError.SignatureInvalid);
            progress?.Report(1);
            return new UpdateDownloadResult(UpdateDownloadError.None, installerPath, signatureText, offer.Build);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException or UnauthorizedAccessException)
        {
            // On cancellation the staging directory is removed and the exception propagates. Other
            // listed failures are recorded and reported as Network.
            if (ct.IsCancellationRequested) { TryDelete(directory); throw; }
            DesktopDiagnostics.Record(ex, "Updates.Download");
            return Fail(directory, UpdateDownloadError.Network);
        }
    }

    /// <summary>
    /// Verifies again immediately before a launcher may consume a path.
    /// </summary>
    public async Task<bool> VerifyBeforeLaunchAsync(UpdateDownloadResult download, CancellationToken ct) =>
        await VerifiedDigestBeforeLaunchAsync(download, ct) is not null;

    /// <summary>
    /// Verifies the exact staged bytes and exposes their digest to launchers. Platform helpers use
    /// this digest to require an identical consume-time hash while preserving their specialized steps.
    /// </summary>
    public async Task<string?> VerifiedDigestBeforeLaunchAsync(UpdateDownloadResult download, CancellationToken ct)
    {
        // This requires a successful result that still carries its signature text, and a file that
        // still exists. Path.GetFileName yields the same name used at download, because the path
        // was built from it.
        if (download is { Succeeded: true, InstallerPath: { } path, SignatureText: { } signatureText } && File.Exists(path))
            return await _verifier.VerifiedDigestAsync(
                path,
                Path.GetFileName(path),
                download.Build,
                signatureText,
                ct);
        return null;
    }

    // Each download gets a uniquely named directory, restricted to the owner outside Windows.
    private string CreatePrivateDirectory()
    {
        Directory.CreateDirectory(_cacheRoot);
        var directory = Path.Combine(_cacheRoot, Guid.NewGuid().ToString("N"));
        if (OperatingSystem.IsWindows())
            Directory.CreateDirectory(directory);
        else Directory.CreateDirectory(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return directory;
    }

    /// <summary>
    /// Removes staging directories whose last write is more than two days old. Failures are
    /// swallowed so cleanup never blocks a download.
    /// </summary>
    private void CleanupOldDownloads()
    {
        try
        {
            if (!Directory.Exists(_cacheRoot)) return;
            foreach (var directory in Directory.EnumerateDirectories(_cacheRoot))
                if (Directory.GetLastWriteTimeUtc(directory) < DateTime.UtcNow.AddDays(-2))
                    TryDelete(directory);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Deletes the whole staging directory, including any .part file, and returns a result without
    /// a path.
    /// </summary>
    private static UpdateDownloadResult Fail(string directory, UpdateDownloadError error)
    {
        TryDelete(directory);
        return new UpdateDownloadResult(error, null);
    }

    private static void TryDelete(string directory)
    {
        try { Directory.Delete(directory, true); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
