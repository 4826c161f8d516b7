using System.Text;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Where calendar text comes from: a calendar address (http/https, webcal already rewritten) or
/// a file. Reading stops at <see cref="SchedulingWorkspace.MaxCalendarChars"/> characters; a
/// failed download gives null instead of an exception.
/// </summary>
public static class CalendarSource
{
    /// <summary>How long one download may take.</summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>An absolute http or https address.</summary>
    public static bool IsFetchable(string? url) =>
        !string.IsNullOrWhiteSpace(url)
        && Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

    /// <summary>A client for calendar downloads with <see cref="Timeout"/>.</summary>
    public static HttpClient NewClient() => new() { Timeout = Timeout };

    /// <summary>The text of a calendar file (UTF-8, a byte order mark is honoured).</summary>
    public static async Task<string> ReadAsync(Stream stream, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var buffer = new char[SchedulingWorkspace.MaxCalendarChars + 1];
        var read = 0;
        while (read < buffer.Length)
        {
            var n = await reader.ReadAsync(buffer.AsMemory(read), ct).ConfigureAwait(false);
            if (n == 0) break;
            read += n;
        }
        // One character more than allowed is kept, so the caller sees the calendar as too long.
        return new string(buffer, 0, read);
    }

    /// <summary>The calendar text at the address, or null when it cannot be fetched.</summary>
    public static async Task<string?> DownloadAsync(HttpClient http, string? url, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(http);
        if (!IsFetchable(url)) return null;
        try
        {
            using var response = await http.GetAsync(url!.Trim(), HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;
            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            return await ReadAsync(stream, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException or InvalidOperationException)
        {
            return null;
        }
    }
}
