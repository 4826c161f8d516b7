/*
 * Encodes and checks compact signed lease tokens. Sign serializes a fixed header and the lease,
 * base64url-encodes both and signs the joined ASCII text. TryVerify reverses this, choosing the
 * public key by the header's kid, and returns false instead of throwing for malformed input,
 * unknown keys or bad signatures.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// The signed lease token itself: base64url(header).base64url(payload).base64url(signature), ES256
/// over the ASCII bytes of header.payload.
/// </summary>
public static class LeaseTokenCodec
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and both directions share
    /// this instance so the payload round-trips.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static string Sign(LicenseLease lease, ECDsa privateKey, string kid)
    {
        var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(
            new Header("ES256", kid, "FFL"), Json));
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(lease, Json));
        var signingInput = Encoding.ASCII.GetBytes($"{header}.{payload}");

        // P1363 format yields a fixed-length r-then-s signature rather than DER, as ES256 in JWS
        // expects; verification must use the same format.
        var signature = privateKey.SignData(signingInput, HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

        return $"{header}.{payload}.{Base64Url(signature)}";
    }

    /// <summary>Verifies the signature and parses the payload; false for anything that doesn't check out.</summary>
    public static bool TryVerify(string token, IReadOnlyDictionary<string, ECDsa> publicKeysByKid,
        out LicenseLease? lease)
    {
        lease = null;

        if (string.IsNullOrWhiteSpace(token))
        {
            return false;
        }

        // Exactly three segments are required, so "a.b" or "a.b.c.d" fails here.
        var parts = token.Split('.');
        if (parts.Length != 3)
        {
            return false;
        }

        Header header;
        try
        {
            header = JsonSerializer.Deserialize<Header>(Base64UrlDecode(parts[0]), Json)!;
        }
        catch (JsonException)
        {
            return false;
        }
        catch (FormatException)
        {
            return false;
        }

        // Only ES256 is accepted, and the key is picked solely by kid, so a missing or unknown kid
        // rejects the token before any signature work.
        if (header is null
            || !string.Equals(header.alg, "ES256", StringComparison.Ordinal)
            || header.kid is null
            || !publicKeysByKid.TryGetValue(header.kid, out var publicKey))
        {
            return false;
        }

        // The signed text is rebuilt from the segments as received rather than re-encoded, so it
        // matches byte for byte what Sign produced.
        var signingInput = Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}");
        byte[] signature;
        byte[] payload;
        try
        {
            signature = Base64UrlDecode(parts[2]);
            payload = Base64UrlDecode(parts[1]);
        }
        catch (FormatException)
        {
            return false;
        }

        if (!publicKey.VerifyData(signingInput, signature, HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
        {
            return false;
        }

        // The payload is parsed only after the signature has checked out.
        try
        {
            lease = JsonSerializer.Deserialize<LicenseLease>(payload, Json);
        }
        catch (JsonException)
        {
            return false;
        }

        // A payload of JSON null deserializes to null and is rejected here.
        return lease is not null;
    }

    public static string Base64Url(byte[] data)
    {
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static byte[] Base64UrlDecode(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        // Padding is restored from length mod 4: 2 needs "==", 3 needs "=", 0 none. A remainder of
        // 1 cannot come from whole bytes. For example, one byte encodes to 2 characters and is
        // padded back to 4.
        return (padded.Length % 4) switch
        {
            2 => Convert.FromBase64String(padded + "=="),
            3 => Convert.FromBase64String(padded + "="),
            0 => Convert.FromBase64String(padded),
            _ => throw new FormatException("Invalid base64url length."),
        };
    }

    private sealed record Header(string alg, string kid, string typ);
}
