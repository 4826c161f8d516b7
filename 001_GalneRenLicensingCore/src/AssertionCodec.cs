/*
 * Builds and checks compact three-segment ES256 tokens that carry a user assertion. Sign
 * serializes a fixed header and the claims, base64url-encodes each through LeaseTokenCodec and
 * signs the joined text with the private key. A receiver first peeks at the unverified issuer to
 * find the right public key, then calls TryVerify. TryVerify checks the signature through
 * EcdsaSignatures before it parses the claims. ReadClaims and Base64UrlDecode hold the parsing
 * shared by both readers.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Licensing.Core;

/// <summary>
/// Compact user-presence envelope (<c>base64url(header) "." base64url(claims) "." base64url(sig)</c>,
/// P-256 JWS) signed with the device's installation private key. Verified against the public
/// installation key — offline, no server roundtrip.
/// </summary>
public static class AssertionCodec
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and a null Aud is left out
    /// of the JSON rather than written as null.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static string Sign(UserAssertion assertion, ECDsa installationPrivateKey)
    {
        var header = new Header("ES256", "FFA");
        // Timestamps become whole Unix seconds, so sub-second parts are dropped and a verified
        // assertion comes back truncated. The user and organization ids are written as Guid
        // strings, which TryVerify must parse back.
        var claims = new Claims(assertion.InstallationId, assertion.UserId.ToString(),
            assertion.OrganizationId.ToString(), assertion.IssuedAtUtc.ToUnixTimeSeconds(),
            assertion.ExpiresAtUtc.ToUnixTimeSeconds(), assertion.Nonce, assertion.Audience);

        var headerPart = LeaseTokenCodec.Base64Url(JsonSerializer.SerializeToUtf8Bytes(header, Json));
        var claimsPart = LeaseTokenCodec.Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims, Json));
        // The signature covers the ASCII of the two encoded segments joined by a dot, exactly as
        // sent. TryVerify can therefore rebuild the same input from the token text without
        // serializing again.
        var signingInput = Encoding.ASCII.GetBytes($"{headerPart}.{claimsPart}");
        // Uses the fixed-length r‖s encoding, which is the first format EcdsaSignatures.Verify
        // tries.
        var sig = installationPrivateKey.SignData(signingInput, HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return $"{headerPart}.{claimsPart}.{LeaseTokenCodec.Base64Url(sig)}";
    }

    /// <summary>
    /// Reads the issuing installation id out of a token <i>without</i> verifying the signature — the
    /// caller must then look up that installation's public key and call <see cref="TryVerify"/>.
    /// The claims are never trusted on their own.
    /// </summary>
    public static bool TryPeekInstallationId(string token, out string installationId)
    {
        installationId = "";
        var claims = ReadClaims(token);
        if (claims is null) return false;
        installationId = claims.Iss;
        // A token that decodes but has a blank or missing iss still returns false.
        return !string.IsNullOrWhiteSpace(installationId);
    }

    public static bool TryVerify(string token, string installationPublicKeyPem, out UserAssertion? assertion)
    {
        assertion = null;
        var parts = token?.Split('.');
        if (parts is null || parts.Length != 3) return false;

        var signingInput = Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}");
        byte[] sig;
        try { sig = Base64UrlDecode(parts[2]); }
        catch (FormatException) { return false; }
        // A bad signature or an unreadable key PEM returns false before any claim is read, and
        // assertion stays null.
        if (!EcdsaSignatures.Verify(installationPublicKeyPem, signingInput, sig)) return false;

        var c = ReadClaims(token);
        // Even with a valid signature, sub or org that is not a Guid rejects the whole token.
        if (c is null || !Guid.TryParse(c.Sub, out var userId) || !Guid.TryParse(c.Org, out var orgId)) return false;
        assertion = new UserAssertion(c.Iss, userId, orgId,
            DateTimeOffset.FromUnixTimeSeconds(c.Iat), DateTimeOffset.FromUnixTimeSeconds(c.Exp), c.Nonce, c.Aud);
        return true;
    }

    private static Claims? ReadClaims(string? token)
    {
        var parts = token?.Split('.');
        if (parts is null || parts.Length != 3) return null;
        try
        {
            return JsonSerializer.Deserialize<Claims>(Base64UrlDecode(parts[1]), Json);
        }
        catch (Exception ex) when (ex is JsonException or FormatException)
        {
            return null;
        }
    }

    private static byte[] Base64UrlDecode(string value)
    {
        var converted = value.Replace('-', '+').Replace('_', '/');
        // base64url drops padding, so it is put back from the length. A 6-character segment (6 % 4
        // = 2) gets "==", and a 7-character one gets "=". A remainder of 1 can never be valid
        // base64 and throws FormatException, which the callers turn into false.
        return (converted.Length % 4) switch
        {
            2 => Convert.FromBase64String(converted + "=="),
            3 => Convert.FromBase64String(converted + "="),
            0 => Convert.FromBase64String(converted),
            _ => throw new FormatException("Invalid base64url length.")
        };
    }

    private sealed record Header(string alg, string typ);

    private sealed record Claims(
        [property: JsonPropertyName("iss")] string Iss,
        [property: JsonPropertyName("sub")] string Sub,
        [property: JsonPropertyName("org")] string Org,
        [property: JsonPropertyName("iat")] long Iat,
        [property: JsonPropertyName("exp")] long Exp,
        [property: JsonPropertyName("nonce")] string Nonce,
        [property: JsonPropertyName("aud")] string? Aud = null);
}
