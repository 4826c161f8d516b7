/*
 * Checks that UpdateDownloader hands on an installer only when its detached signature verifies
 * against a trusted key. Each test builds a downloader over a temp cache and a Feed handler that
 * serves a random 4096-byte installer at Url and a base64 signature at Url plus .sig. The signed
 * message comes from UpdateSignatureVerifier.BuildMessage over the file name, the build number and
 * the installer's SHA-256. Because of this, a key outside TrustedPublicKeyPems or a wrong build
 * must be reported as SignatureInvalid.
 */
using System.Net;
using System.Security.Cryptography;
using GalneRen.Desktop.Services.Updates;

namespace GalneRen.Tests.Desktop.Services;

/// <summary>J30: an installer is handed on only with a signature from a trusted update key.</summary>
public sealed class UpdateDownloaderTests : IDisposable
{
    private const string Url = "https://updates.test/FocusFamily-2.0.0-amd64.deb";
    private readonly string _cache = Directory.CreateTempSubdirectory("updates-").FullName;
    private readonly ECDsa _trusted = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// Fresh random bytes each run, so only a signature made over these exact bytes can match.
    /// </summary>
    private readonly byte[] _installer = RandomNumberGenerator.GetBytes(4096);

    public void Dispose()
    {
        _trusted.Dispose();
        Directory.Delete(_cache, true);
    }

    /// <summary>
    /// Default options with the trusted key, the allowed host and the current version 1.0.0 build 1
    /// overridden.
    /// </summary>
    private UpdateDownloader Downloader(string signatureText) => new(
        DesktopUpdateOptions.CreateDefault() with
        {
            TrustedPublicKeyPems = [_trusted.ExportSubjectPublicKeyInfoPem()],
            AllowedDownloadHosts = ["updates.test"],
            CurrentVersion = "1.0.0",
            CurrentBuild = 1,
        },
        _cache,
        new Feed(_installer, signatureText));

    private string Sign(ECDsa key, int build)
    {
        // The message binds the file name, build and hash together; a signature made for build 6
        // therefore fails for an offer of build 7.
        var message = UpdateSignatureVerifier.BuildMessage("FocusFamily-2.0.0-amd64.deb", build, SHA256.HashData(_installer));
        // DER-encoded ECDSA over SHA-256, turned into base64 text as the feed serves it.
        return Convert.ToBase64String(key.SignData(message, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
    }

    /// <summary>
    /// Platform linux_deb, version 2.0.0, build 7, downloaded from Url.
    /// </summary>
    private static readonly UpdateOffer Offer = new("linux_deb", "2.0.0", 7, Url);

    [Fact]
    public async Task A_trusted_signature_yields_the_verified_installer()
    {
        var result = await Downloader(Sign(_trusted, 7)).DownloadAsync(Offer, null, CancellationToken.None);

        Assert.Equal(UpdateDownloadError.None, result.Error);
        Assert.Equal(_installer, await File.ReadAllBytesAsync(result.InstallerPath!));
    }

    [Fact]
    public async Task A_signature_from_another_key_is_refused_and_nothing_stays_staged()
    {
        using var stranger = ECDsa.Create(ECCurve.NamedCurves.nistP256);

        var result = await Downloader(Sign(stranger, 7)).DownloadAsync(Offer, null, CancellationToken.None);

        Assert.Equal(UpdateDownloadError.SignatureInvalid, result.Error);
        Assert.Null(result.InstallerPath);
        // A refused download must delete whatever it staged, searched through subfolders too.
        Assert.Empty(Directory.EnumerateFiles(_cache, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task A_trusted_signature_made_for_another_build_is_refused()
    {
        // The key is trusted, but the signed build is 6 while the offer says 7.
        var result = await Downloader(Sign(_trusted, 6)).DownloadAsync(Offer, null, CancellationToken.None);

        Assert.Equal(UpdateDownloadError.SignatureInvalid, result.Error);
    }

    /// <summary>Serves the installer at <see cref="Url"/> and the signature beside it.</summary>
    private sealed class Feed(byte[] installer, string signature) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Matches on the full URI; any other address, including other hosts, gets 404.
            var body = request.RequestUri!.AbsoluteUri switch
            {
                Url => new ByteArrayContent(installer),
                Url + ".sig" => new StringContent(signature),
                _ => null,
            };
            return Task.FromResult(body is null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = body });
        }
    }
}
