using System.Net.Http.Json;

namespace GalneRen.Core.Support;

/// <summary>
/// Sendet eine geprüfte Supportanfrage an den Supportdienst der Organisation
/// (<c>POST api/v1/support/requests</c>). Die Adresse des Dienstes kommt aus der Einstellung
/// <see cref="EnvironmentVariable"/>; ohne sie erreicht die Anfrage niemanden und gilt als
/// nicht zugestellt (<see cref="SupportSendOutcome.Offline"/>), sodass der Mailweg bleibt.
/// </summary>
public sealed class SupportRequestSender
{
    /// <summary>Absolute base address of the support service, for example a server on this machine.</summary>
    public const string EnvironmentVariable = "FF_SUPPORT_BASE_URL";

    private readonly HttpClient _http;

    public SupportRequestSender(HttpClient http)
    {
        _http = http;
    }

    /// <summary>
    /// Sends the draft as reviewed. Network failures, timeouts and gateway errors count as
    /// offline; a refusal of the request itself is rejected; 429 is rate limited.
    /// </summary>
    public async Task<SupportSendResult> SendAsync(SupportRequestDraft draft, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (!Uri.TryCreate(Environment.GetEnvironmentVariable(EnvironmentVariable)?.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var baseUri)
            || (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps))
            return new SupportSendResult(SupportSendOutcome.Offline, draft.Reference);

        var body = new
        {
            reference = draft.Reference,
            kind = draft.Kind.ToString(),
            subject = draft.Subject,
            body = draft.Body,
            replyEmail = draft.ReplyEmail,
            composedAt = draft.ComposedAt,
            fields = draft.TechnicalFields.Select(f => new { key = f.Key, value = f.Value }).ToList(),
        };
        try
        {
            using var response = await _http.PostAsJsonAsync(new Uri(baseUri, "api/v1/support/requests"), body, ct).ConfigureAwait(false);
            var outcome = (int)response.StatusCode switch
            {
                >= 200 and < 300 => SupportSendOutcome.Sent,
                429 => SupportSendOutcome.RateLimited,
                502 or 503 or 504 => SupportSendOutcome.Offline,
                >= 400 and < 500 => SupportSendOutcome.Rejected,
                _ => SupportSendOutcome.ServerError,
            };
            return new SupportSendResult(outcome, draft.Reference);
        }
        catch (HttpRequestException)
        {
            return new SupportSendResult(SupportSendOutcome.Offline, draft.Reference);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            // The client's own timeout: the server did not answer in time.
            return new SupportSendResult(SupportSendOutcome.Offline, draft.Reference);
        }
    }
}
