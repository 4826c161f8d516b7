/*
 * Checks for a client update over HTTP and turns the answer into an offer only after local checks.
 * CheckAsync picks one of two paths. With a usable server base URL, it asks the server's
 * client-updates endpoint. If that endpoint answers 404 or 405, it reads server-info and then
 * posts that server's version to the static feed. Without a server URL, it posts to the feed
 * directly. Every body passes through a byte-capped reader before JSON parsing. ToOffer then
 * applies the prerelease, newer-than and download-URL rules from UpdateArtifactPolicy. The message
 * handler is shared by all checks; each check builds and disposes its own HttpClient.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// Succeeded false means the check itself failed. Succeeded true with a null Offer means the answer
/// arrived but nothing acceptable was offered, including every case ToOffer rejects.
/// </summary>
public sealed record UpdateCheckResult(bool Succeeded, UpdateOffer? Offer)
{
    public static UpdateCheckResult Failed { get; } = new(false, null);
    public static UpdateCheckResult NoUpdate { get; } = new(true, null);
}

/// Asks a server for an update. A configured server answers through its `client-updates`
/// endpoint; an older server is identified through `server-info` and the static feed is
/// asked on its behalf; without a server the static feed is asked directly. Only version,
/// build, target and download URL decide acceptance.
public sealed class UpdateChecker
{
    static readonly JsonSerializerOptions WebJson = new(JsonSerializerDefaults.Web);
    // The static feed is matched case-insensitively.
    static readonly JsonSerializerOptions FeedJson = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Matches a leading version followed by a build in parentheses. Example: "2.4.1 (812) extra"
    /// gives version "2.4.1" and build 812, and the text after the parenthesis is ignored. At most
    /// nine build digits keeps int.TryParse from overflowing.
    /// </summary>
    static readonly Regex ServerVersionPattern = new(
        @"^\s*(?<version>[0-9][0-9A-Za-z.\-]*)\s*\((?<build>[0-9]{1,9})\)",
        RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Redirects are not followed, so a 3xx answer is handled like any other non-OK status. Pooled
    /// connections are recycled after five minutes.
    /// </summary>
    readonly HttpMessageHandler _handler;
    readonly DesktopUpdateOptions _options;

    /// The limit only has to stop a misbehaving endpoint from exhausting memory before the
    /// JSON parser ever sees the body.
    internal const int MaxResponseBytes = 256 * 1024;

    public UpdateChecker(DesktopUpdateOptions options, HttpMessageHandler? handler = null)
    {
        _options = options;
        _handler = handler ?? new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        };
    }

    public async Task<UpdateCheckResult> CheckAsync(string target, string? serverBaseUrl, CancellationToken ct)
    {
        try
        {
            // disposeHandler false keeps the shared handler usable after this per-check client is
            // disposed.
            using var http = new HttpClient(_handler, disposeHandler: false) { Timeout = _options.RequestTimeout };
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // One deadline covers the whole check, including both fallback requests, while still
            // following the caller's token.
            deadline.CancelAfter(_options.RequestTimeout);

            // Without a server URL the static feed is asked directly.
            var fromPanel = false;
            ClientUpdateInfo? info;
            // A blank URL, an unparsable URL or a non-http(s) URL gives null, which selects the
            // direct feed path.
            var baseUrl = NormalizeBaseUrl(serverBaseUrl);
            if (baseUrl is not null)
            {
                (info, fromPanel) = await QueryServerAsync(http, baseUrl, target, deadline.Token);
            }
            else
            {
                info = await QueryFeedAsync(http, target, null, deadline.Token);
            }
            // A null answer comes from a non-OK status or an unreadable body and counts as Failed.
            return info is null
                ? UpdateCheckResult.Failed
                : new UpdateCheckResult(true, ToOffer(info, target, fromPanel));
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException
            or JsonException or IOException or NotSupportedException or InvalidOperationException)
        {
            // Caller cancellation propagates; a timeout, connection failure or malformed
            // response is an ordinary failed outcome.
            if (ct.IsCancellationRequested)
            {
                // The deadline token also raises OperationCanceledException. Testing ct rather
                // than the exception's token tells caller cancellation apart from a timeout.
                throw;
            }
            return UpdateCheckResult.Failed;
        }
    }

    /// Turns an update answer into an offer naming exactly the validated download.
    internal UpdateOffer? ToOffer(ClientUpdateInfo info, string target, bool prereleaseAllowedBySource = false)
    {
        // Available false, a missing build or a missing version all give no offer.
        if (!info.Available || info.Build is not { } build || info.Version is not { } version)
        {
            return null;
        }
        // A prerelease is offered only when the source allows it or this client is itself
        // a prerelease.
        if (UpdateArtifactPolicy.IsPrerelease(version)
            && !prereleaseAllowedBySource
            && !UpdateArtifactPolicy.IsPrerelease(_options.CurrentVersion))
        {
            return null;
        }
        // Example: the current build is 1.4.0 (120). Offered 1.4.0 (121) passes. Offered 1.3.9
        // (130) fails because the version is older. Offered 1.5.0 (120) fails because the build is
        // not greater.
        if (!UpdateArtifactPolicy.IsNewer(version, build, _options.CurrentVersion, _options.CurrentBuild))
        {
            return null;
        }
        // The file name in the URL must carry exactly this version string and the suffix for this
        // target, so the metadata and the artifact cannot disagree.
        if (!UpdateArtifactPolicy.TryValidateDownloadUrl(
                info.DownloadUrl, target, version, _options.AllowedDownloadHosts,
                _options.AllowLoopbackHttp, out var uri, out _))
        {
            return null;
        }
        return new UpdateOffer(target, version, build, uri.AbsoluteUri);
    }

    // ----- per-server feed ----------------------------------------------------------------
    // Whatever the server returns is re-validated in ToOffer exactly like the static feed.
    async Task<(ClientUpdateInfo? Info, bool FromPanel)> QueryServerAsync(HttpClient http, Uri baseUrl, string target, CancellationToken ct)
    {
        var platform = ClientUpdateTargets.PlatformOf(target);
        var request = new Uri(baseUrl, $"api/v1/client-updates?platform={Uri.EscapeDataString(platform)}&target={Uri.EscapeDataString(target)}");
        using var response = await http.GetAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        // These two statuses mark a server without the endpoint. Whatever the fallback returns
        // never grants prerelease permission.
        if (response.StatusCode is System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.MethodNotAllowed)
        {
            return (await QueryFeedForLegacyServerAsync(http, baseUrl, target, ct), false);
        }
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            return (null, false);
        }
        var parsed = await ReadBoundedJsonAsync<ClientUpdateInfo>(response, WebJson, ct);
        // Prerelease permission comes from the server only when it was reached over https. An http
        // server's answer is judged like the feed's.
        return (parsed, baseUrl.Scheme == Uri.UriSchemeHttps);
    }

    async Task<ClientUpdateInfo?> QueryFeedForLegacyServerAsync(HttpClient http, Uri baseUrl, string target, CancellationToken ct)
    {
        using var response = await http.GetAsync(new Uri(baseUrl, "api/v1/server-info"), HttpCompletionOption.ResponseHeadersRead, ct);
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            return null;
        }
        var info = await ReadBoundedJsonAsync<ServerInfoResponse>(response, WebJson, ct);
        // A missing or unparsable server version gives ClientUpdateInfo.None rather than null, so
        // CheckAsync reports a completed check instead of Failed.
        var server = ParseServerVersion(info?.ServerVersion);
        if (server is null)
        {
            return ClientUpdateInfo.None;
        }
        // The parsed version and build are sent as the Admin field of the feed request.
        return await QueryFeedAsync(http, target, server, ct);
    }

    // ----- static feed ------------------------------------------------------------------
    async Task<ClientUpdateInfo?> QueryFeedAsync(HttpClient http, string target, FeedApp? admin, CancellationToken ct)
    {
        // Admin is left out when null, so a direct check posts an empty JSON object.
        using var request = new HttpRequestMessage(HttpMethod.Post, _options.FeedEndpoint)
        {
            Content = JsonContent.Create(new FeedRequest { Admin = admin }, options: FeedJson),
        };
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            return null;
        }
        var feed = await ReadBoundedJsonAsync<FeedResponse>(response, FeedJson, ct);
        if (feed is null)
        {
            return null;
        }

        // Null entries stay null in the converted map, and a missing map stays null.
        var latest = feed.LatestCompatible?.ToDictionary(
            pair => pair.Key,
            pair => pair.Value is null ? null : new ClientUpdateFeedEntry(pair.Value.Version, pair.Value.Build));
        return ClientUpdateTargets.Evaluate(
            latest,
            feed.DownloadUrls,
            target,
            false);
    }

    // ----- bounded reading ---------------------------------------------------------------
    /// Reads a body up to `MaxResponseBytes` before any parsing; a missing `Content-Length` is
    /// not trusted, the read itself is bounded.
    internal static async Task<T?> ReadBoundedJsonAsync<T>(HttpResponseMessage response, JsonSerializerOptions options, CancellationToken ct)
    {
        // A declared length over the limit fails before any byte is read. A smaller or missing
        // declared length is still bounded by the read itself.
        if (response.Content.Headers.ContentLength is { } length && length > MaxResponseBytes)
        {
            throw new InvalidOperationException("update response too large");
        }
        // The too-large case throws InvalidOperationException, which CheckAsync's filter turns
        // into Failed. A literal JSON null body deserializes to null.
        return JsonSerializer.Deserialize<T>(await ReadBoundedAsync(response.Content, MaxResponseBytes, ct)
            ?? throw new InvalidOperationException("update response too large"), options);
    }

    /// <summary>
    /// Reads in 8 KiB chunks and stops as soon as the total would exceed maxBytes. A body of
    /// exactly maxBytes is accepted. With the 262,144-byte limit, a body of 262,145 bytes returns
    /// null.
    /// </summary>
    internal static async Task<byte[]?> ReadBoundedAsync(HttpContent content, int maxBytes, CancellationToken ct)
    {
        await using var stream = await content.ReadAsStreamAsync(ct);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct)) > 0)
        {
            if (buffer.Length + read > maxBytes)
            {
                return null;
            }
            buffer.Write(chunk, 0, read);
        }
        return buffer.ToArray();
    }

    internal static FeedApp? ParseServerVersion(string? serverVersion)
    {
        if (string.IsNullOrWhiteSpace(serverVersion))
        {
            return null;
        }
        var match = ServerVersionPattern.Match(serverVersion);
        // A build of zero is rejected, so "1.0 (0)" gives null.
        if (!match.Success || !int.TryParse(match.Groups["build"].Value, out var build) || build <= 0)
        {
            return null;
        }
        return new FeedApp { Version = match.Groups["version"].Value, Build = build };
    }

    internal static Uri? NormalizeBaseUrl(string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return null;
        }
        if (!Uri.TryCreate(baseUrl.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return null;
        }
        return uri;
    }

    /// <summary>
    /// The attributes fix the PascalCase names written into the feed request.
    /// </summary>
    internal sealed class FeedRequest
    {
        [JsonPropertyName("Admin")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public FeedApp? Admin { get; set; }
    }
    internal sealed class FeedApp
    {
        [JsonPropertyName("Version")] public string Version { get; set; } = "";
        [JsonPropertyName("Build")] public int Build { get; set; }
    }
    /// <summary>
    /// The lowercase names match the feed's fields. FeedJson's case-insensitive reading would
    /// accept other casings too.
    /// </summary>
    internal sealed class FeedVersion
    {
        [JsonPropertyName("version")] public string? Version { get; set; }
        [JsonPropertyName("build")] public int Build { get; set; }
    }
    internal sealed class FeedResponse
    {
        [JsonPropertyName("latest_compatible")] public Dictionary<string, FeedVersion>? LatestCompatible { get; set; }
        [JsonPropertyName("download_urls")] public Dictionary<string, string>? DownloadUrls { get; set; }
    }
}
