using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;
using Microsoft.Extensions.Options;

namespace GalneRen.Client.Core;

/// <summary>A non-successful licensing API response.</summary>
public sealed class LicensingApiException : Exception
{
    public LicensingApiException(int statusCode, string code, string? detail)
        : base(detail ?? code)
    {
        StatusCode = statusCode;
        Code = code;
    }

    public int StatusCode { get; }

    public string Code { get; }

    /// <summary>
    /// True for rate limiting, circuit breaks, 5xx responses and every other
    /// "the provider could not be evaluated now" condition. Only these may fall
    /// back to the validly signed cached lease; definitive rejections (revoked
    /// device, invalid user, replay, expiry, anonymous...) must never do so.
    /// </summary>
    public bool IsProviderUnavailable =>
        Code == "provider.unavailable" || StatusCode >= 500;
}
