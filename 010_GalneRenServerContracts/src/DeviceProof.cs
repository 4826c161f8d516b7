namespace GalneRen.Server.Contracts;

using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The X-Device-Proof header an enrolled device sends with each request: the device key signs
/// device id, method, path with query, the time and a fresh nonce, so a proof fits one request
/// and a replayed one can be told apart by its nonce.
/// </summary>
public static class DeviceProof
{
    /// <summary>
    /// Builds the header value <c>unixSeconds.nonce.signature</c> (nonce and signature in
    /// base64url). The signature is ECDSA with SHA-256 in the fixed-width r||s form over the
    /// lines <c>deviceId</c>, <c>METHOD</c>, <c>pathAndQuery</c>, <c>unixSeconds</c> and
    /// <c>nonce</c>, joined by line feeds.
    /// </summary>
    public static string Create(ECDsa key, Guid deviceId, string method, string pathAndQuery, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(key);
        var timestamp = now.ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture);
        var nonce = Base64Url(RandomNumberGenerator.GetBytes(16));
        var message = string.Join('\n', deviceId.ToString("D"), method.ToUpperInvariant(), pathAndQuery, timestamp, nonce);
        var signature = key.SignData(Encoding.UTF8.GetBytes(message), HashAlgorithmName.SHA256);
        return timestamp + "." + nonce + "." + Base64Url(signature);
    }

    private static string Base64Url(byte[] bytes)
        => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
