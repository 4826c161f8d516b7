using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public sealed partial class ServerApiClient
{
    /// <summary>Navigation roots the caller holds a direct DataRoom grant on.</summary>
    public Task<IReadOnlyList<DataRoomSourceDto>> GetDataRoomSourcesAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<DataRoomSourceDto>("api/v1/dataroom/sources", ct);

    /// <summary>Lists a directory level below a root. An empty path is the root.</summary>
    public Task<IReadOnlyList<DataRoomEntryDto>> GetDataRoomEntriesAsync(Guid sourceId, string path,
        CancellationToken ct = default)
        => GetAuthorizedListAsync<DataRoomEntryDto>(
            $"api/v1/dataroom/sources/{sourceId}/entries" + DataRoomQuery(path), ct);

    /// <summary>
    /// Upper bound for how long one read may stall while a download is in flight.
    /// </summary>
    public TimeSpan DataRoomStallTimeout { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Streams a file into <paramref name="destination"/>; the content is never buffered
    /// whole, and <paramref name="destination"/> is left open.
    /// </summary>
    public async Task DownloadDataRoomFileAsync(Guid sourceId, string path, Stream destination,
        CancellationToken ct = default)
    {
        // Validated before the request is built so a null stream fails without spending a token
        // fetch or a round trip.
        ArgumentNullException.ThrowIfNull(destination);
        using var message = await BuildAsync(HttpMethod.Get,
            $"api/v1/dataroom/sources/{sourceId}/content" + DataRoomQuery(path), ct);
        // Each read gets its own deadline; the caller's token still cancels the whole transfer.
        using var stall = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // This first deadline covers the wait for response headers; the same source is re-armed
        // for each body read below.
        stall.CancelAfter(DataRoomStallTimeout);
        HttpResponseMessage response;
        try
        {
            // Headers-only completion lets the body be pulled piece by piece instead of being
            // buffered whole by HttpClient.
            response = await _http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, stall.Token);
        }
        catch (HttpRequestException ex)
        {
            throw new SyncApiException(SyncErrorKind.Network, ex.Message);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // A cancel the caller did not ask for can only come from the stall deadline, so it is
            // reported as a network failure.
            throw new SyncApiException(SyncErrorKind.Network, "The server did not answer in time.");
        }

        using (response)
        {
            // Passes the caller's token, not the stall token, so reading a problem body is not cut
            // short by the stall deadline.
            await EnsureSuccessAsync(response, ct);
            var buffer = new byte[81920];
            try
            {
                await using var body = await response.Content.ReadAsStreamAsync(stall.Token);
                while (true)
                {
                    // Re-arming before every read makes the limit apply per read, not to the whole
                    // transfer; a large file may take far longer than DataRoomStallTimeout
                    // overall.
                    stall.CancelAfter(DataRoomStallTimeout);
                    var read = await body.ReadAsync(buffer.AsMemory(), stall.Token);
                    if (read == 0)
                    {
                        break;
                    }

                    // Disarmed while writing so a slow destination is not counted as a stalled
                    // server.
                    stall.CancelAfter(Timeout.InfiniteTimeSpan);
                    await destination.WriteAsync(buffer.AsMemory(0, read), ct);
                }
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // Reached only when the stall deadline fired; a caller cancel passes through as
                // OperationCanceledException.
                throw new SyncApiException(SyncErrorKind.Network, "The download stalled.");
            }
            catch (HttpRequestException ex)
            {
                throw new SyncApiException(SyncErrorKind.Network, ex.Message);
            }
            catch (IOException ex) when (ex.InnerException is SocketException or HttpRequestException
                                         || ex is HttpIOException)
            {
                // Only IO errors that come from the socket or the HTTP layer are mapped; errors
                // from the destination stream propagate unchanged.
                throw new SyncApiException(SyncErrorKind.Network, ex.Message);
            }
        }
    }

    /// <summary>
    /// A null or empty path sends no query, which the server treats as the root; other paths are
    /// escaped whole, so "a/b" travels as "a%2Fb".
    /// </summary>
    private static string DataRoomQuery(string? path)
        => string.IsNullOrEmpty(path) ? string.Empty : "?path=" + Uri.EscapeDataString(path);
}
