/*
 * Wraps each licensing API endpoint as a typed async call over a shared HttpClient. Every public
 * method is a one-line forwarder to either GetAsync or PostAsync. Those build the request path
 * through P, send it, and pass the response to ReadAsync. ReadAsync either deserializes the
 * success body or turns the failure into a LicensingApiException carrying the status and a short
 * code. BaseUriOverride is read on every call, so changing it affects the next request without
 * rebuilding the client.
 */
using System.Net.Http.Json;
using System.Text.Json;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>Typed client for the licensing API.</summary>
public sealed class LicensingApiClient
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching; the same options
    /// serialize request bodies and read both success and problem bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    /// <summary>
    /// The HttpClient is used as given; with no override, relative paths depend on the client's own
    /// BaseAddress.
    /// </summary>
    public LicensingApiClient(HttpClient http)
    {
        _http = http;
    }

    /// <summary>
    /// Optional base-URI override; when set, request paths are resolved against it.
    /// </summary>
    public Uri? BaseUriOverride { get; set; }

    public Task<ServerInfoResponse> GetServerInfoAsync(CancellationToken ct)
        => GetAsync<ServerInfoResponse>("/api/v1/server-info", ct);

    public Task<StandaloneCreateResponse> CreateStandaloneAsync(StandaloneCreateRequest request, CancellationToken ct)
        => PostAsync<StandaloneCreateRequest, StandaloneCreateResponse>("/api/v1/standalone/create", request, ct);

    public Task<StandaloneRecoverResponse> RecoverStandaloneAsync(StandaloneRecoverRequest request, CancellationToken ct)
        => PostAsync<StandaloneRecoverRequest, StandaloneRecoverResponse>("/api/v1/standalone/recover", request, ct);

    public Task<StandaloneDeleteResponse> DeleteStandaloneAsync(StandaloneDeleteRequest request, CancellationToken ct)
        => PostAsync<StandaloneDeleteRequest, StandaloneDeleteResponse>("/api/v1/standalone/delete", request, ct);

    public Task<StandaloneDeletionStatusResponse> GetDeletionStatusAsync(
        StandaloneDeletionStatusRequest request,
        CancellationToken ct)
        => PostAsync<StandaloneDeletionStatusRequest, StandaloneDeletionStatusResponse>(
            "/api/v1/standalone/deletion-status",
            request,
            ct);

    public Task<StandaloneRecoveryRotateResponse> RotateRecoveryCodeAsync(
        StandaloneRecoveryRotateRequest request,
        CancellationToken ct)
        => PostAsync<StandaloneRecoveryRotateRequest, StandaloneRecoveryRotateResponse>(
            "/api/v1/standalone/recovery/rotate",
            request,
            ct);

    public Task<StandaloneRecoveryVerifyResponse> VerifyRecoveryCodeAsync(
        StandaloneRecoveryVerifyRequest request,
        CancellationToken ct)
        => PostAsync<StandaloneRecoveryVerifyRequest, StandaloneRecoveryVerifyResponse>(
            "/api/v1/standalone/recovery/verify",
            request,
            ct);

    public Task<DeviceChallengeResponse> CreateChallengeAsync(DeviceChallengeRequest request, CancellationToken ct)
        => PostAsync<DeviceChallengeRequest, DeviceChallengeResponse>("/api/v1/devices/challenge", request, ct);

    public Task<DeviceRegisterResponse> RegisterDeviceAsync(DeviceRegisterRequest request, CancellationToken ct)
        => PostAsync<DeviceRegisterRequest, DeviceRegisterResponse>("/api/v1/devices/register", request, ct);

    public Task<LicenseValidateResponse> ValidateAsync(LicenseValidateRequest request, CancellationToken ct)
        => PostAsync<LicenseValidateRequest, LicenseValidateResponse>("/api/v1/licenses/validate", request, ct);

    public Task<OrganizationUserDevicesResponse> ListDevicesAsync(StandaloneDeviceListRequest request, CancellationToken ct)
        => PostAsync<StandaloneDeviceListRequest, OrganizationUserDevicesResponse>("/api/v1/devices/list", request, ct);

    /// <summary>
    /// The device id goes into the URL path via its default Guid formatting, while the request body
    /// carries the remaining fields.
    /// </summary>
    public Task<RevokeDeviceResponse> RevokeDeviceAsync(
        Guid deviceId,
        StandaloneDeviceRevokeRequest request,
        CancellationToken ct)
        => PostAsync<StandaloneDeviceRevokeRequest, RevokeDeviceResponse>(
            $"/api/v1/devices/{deviceId}/revoke",
            request,
            ct);

    public Task<ProLinkResponse> LinkProAsync(ProLinkRequest request, CancellationToken ct)
        => PostAsync<ProLinkRequest, ProLinkResponse>("/api/v1/pro/link", request, ct);

    public Task<ProCheckoutResponse> StartProCheckoutAsync(ProCheckoutRequest request, CancellationToken ct)
        => PostAsync<ProCheckoutRequest, ProCheckoutResponse>("/api/v1/pro/checkout", request, ct);

    public Task<ProPortalResponse> CreateProPortalSessionAsync(ProBillingRequest request, CancellationToken ct)
        => PostAsync<ProBillingRequest, ProPortalResponse>("/api/v1/pro/portal", request, ct);

    public Task<ProStatusResponse> GetProStatusAsync(ProBillingRequest request, CancellationToken ct)
        => PostAsync<ProBillingRequest, ProStatusResponse>("/api/v1/pro/status", request, ct);

    /// <summary>
    /// The response is disposed only after ReadAsync has awaited the body, so the content stays
    /// readable while it is parsed.
    /// </summary>
    private async Task<TResponse> GetAsync<TResponse>(string path, CancellationToken ct)
    {
        using var response = await _http.GetAsync(P(path), ct);
        return await ReadAsync<TResponse>(response, ct);
    }

    private async Task<TResponse> PostAsync<TRequest, TResponse>(string path, TRequest body, CancellationToken ct)
    {
        using var response = await _http.PostAsJsonAsync(P(path), body, Json, ct);
        return await ReadAsync<TResponse>(response, ct);
    }

    private string P(string path)
        => BaseUriOverride is null ? path : new Uri(BaseUriOverride, path).ToString();

    private static async Task<TResponse> ReadAsync<TResponse>(HttpResponseMessage response, CancellationToken ct)
    {
        // A 2xx response whose body deserializes to null, such as a literal "null", is treated as
        // an error rather than returned.
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<TResponse>(Json, ct)
                ?? throw new LicensingApiException((int)response.StatusCode, "response.empty", "Empty response body.");
        }

        // Starts from a status-derived code, so a 503 with an unreadable body surfaces as
        // "http.503" with no detail.
        var code = "http." + (int)response.StatusCode;
        string? detail = null;
        try
        {
            var problem = await response.Content.ReadFromJsonAsync<ProblemPayload>(Json, ct);
            if (problem is not null)
            {
                // Precedence is the payload's Code, then its Title, then the status-derived code;
                // Detail is taken as-is and may be null.
                code = problem.Code ?? problem.Title ?? code;
                detail = problem.Detail;
            }
        }
        catch (Exception ex) when (ex is JsonException or HttpRequestException or NotSupportedException)
        {
            // Body wasn't a problem payload — fall back to the status-derived code.
        }

        // Reached for every non-success status, whether or not the body parsed, so callers never
        // receive a default value on failure.
        throw new LicensingApiException((int)response.StatusCode, code, detail);
    }

    /// <summary>
    /// Mirrors the problem-details shape; the Status field is read but not used, since the HTTP
    /// status code is used instead.
    /// </summary>
    private sealed record ProblemPayload(string? Title, string? Detail, string? Code, int? Status);
}
