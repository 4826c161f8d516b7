using System.Security.Cryptography;
using System.Text.Json;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

// Repeats OfflineGrantTrustedKey, OfflineGrantTrustAnchor and OfflineGrantExpectations, built from their own files.
#if false
/// <summary>
/// A key the client TRUSTS: its public key PEM plus an optional validity start and key id.
/// These are established OUT OF BAND — never taken from a grant, which is the whole point
/// of trust-anchoring.
/// </summary>
public sealed record OfflineGrantTrustedKey(
    string PublicKeyPem,
    DateTimeOffset? ValidFrom = null,
    string? KeyId = null);

/// <summary>
/// The client's out-of-band trust anchor for offline grants: the server instance it is paired
/// with and the public keys it will believe. The anchor is the ONLY source of trusted keys.
/// </summary>
public sealed record OfflineGrantTrustAnchor(
    string ServerInstanceId,
    IReadOnlyList<OfflineGrantTrustedKey> Keys);

/// <summary>
/// What the validator demands of a grant beyond signature validity: it must describe THIS
/// server instance, organization, user and device, and its policy must not predate what this
/// client requires (a downgraded policy grant is refused rather than honored).
/// </summary>
public sealed record OfflineGrantExpectations(
    string ServerInstanceId,
    Guid OrganizationId,
    Guid UserId,
    Guid DeviceId,
    int MinimumPolicyVersion);
#endif

/// <summary>
/// Static helper with no state beyond a shared serializer options instance; every call is
/// independent and returns the first failing check as a status.
/// </summary>
public static class OfflineGrantValidator
{
    /// <summary>Grants issued further ahead than this (relative to client time) are refused.</summary>
    public static readonly TimeSpan MaxIssuedAtClockSkew = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Web defaults give camelCase, case-insensitive property matching, so payload field names need
    /// not match the record's casing.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Verifies an opaque detached-ECDSA grant (<c>Base64Url(payload).Base64Url(signature)</c>)
    /// fully OFFLINE: no network call, no clock beyond the injected <paramref name="now"/>. Checks run
    /// in a fixed order — trust anchor → structure → signature → instance/org/user/device → issuance →
    /// policy → expiry — and EXPIRY IS STRICTLY LAST, so a malformed or forged artifact always reports
    /// its real reason even after its expiry. The first failing check is returned;
    /// <see cref="OfflineGrantValidationResult.ExpiresAt"/> and
    /// <see cref="OfflineGrantValidationResult.PolicyVersion"/> are populated only for the policy,
    /// expiry and valid outcomes.
    /// </summary>
    public static OfflineGrantValidationResult Validate(
        OfflineGrantResponse grant,
        OfflineGrantTrustAnchor trustAnchor,
        OfflineGrantExpectations expected,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(grant);
        ArgumentNullException.ThrowIfNull(trustAnchor);
        ArgumentNullException.ThrowIfNull(expected);

        // An anchor with no keys can never verify anything, so it is reported as an untrusted key
        // before the token is even parsed.
        if (trustAnchor.Keys.Count == 0)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.UntrustedKey, null, 0);
        }

        // Catches a client paired with one instance but asked to validate for another before any
        // decoding work is done.
        if (!string.Equals(trustAnchor.ServerInstanceId, expected.ServerInstanceId, StringComparison.Ordinal))
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.WrongServer, null, 0);
        }

        var separator = grant.Token.IndexOf('.');
        // Requires non-empty text on both sides of the first dot: ".sig" and "payload." are
        // malformed. Further dots land in the signature part and fail decoding or verification.
        if (separator <= 0 || separator == grant.Token.Length - 1)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.Malformed, null, 0);
        }

        byte[] payloadBytes;
        byte[] signature;
        try
        {
            payloadBytes = Base64UrlDecode(grant.Token[..separator]);
            signature = Base64UrlDecode(grant.Token[(separator + 1)..]);
        }
        catch (FormatException)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.Malformed, null, 0);
        }

        GrantPayload? payload;
        try
        {
            // A JSON literal null deserializes to a null payload rather than throwing, hence the
            // separate null check below.
            payload = JsonSerializer.Deserialize<GrantPayload>(payloadBytes, Json);
        }
        catch (JsonException)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.Malformed, null, 0);
        }

        if (payload is null)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.Malformed, null, 0);
        }

        // Only the client's OWN pinned keys are admissible, never keys from the grant.
        // Scheduled keys are trusted only from ValidFrom (a forged future-dated artifact must not
        // be honored as current under a key scheduled to start only later).
        var activeKeys = trustAnchor.Keys.Where(k => k.ValidFrom is null || k.ValidFrom <= now).ToList();
        if (activeKeys.Count == 0)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.UntrustedKey, null, 0);
        }

        // KeyId, when present, is a SELECTOR only: the ValidFrom filter above still applies to the
        // key with that id, and selection is STRICT (unknown KeyId selects no key → UntrustedKey,
        // no fallthrough); without a KeyId any active key may verify the signature.
        IReadOnlyList<OfflineGrantTrustedKey> candidateKeys;
        if (!string.IsNullOrEmpty(payload.KeyId))
        {
            // The first active key with a matching id wins; duplicate ids among active keys make
            // later ones unreachable for that grant.
            var selected = activeKeys.FirstOrDefault(k => string.Equals(k.KeyId, payload.KeyId, StringComparison.Ordinal));
            if (selected is null)
            {
                return new OfflineGrantValidationResult(OfflineGrantStatus.UntrustedKey, null, 0);
            }

            candidateKeys = [selected];
        }
        else
        {
            candidateKeys = activeKeys;
        }

        // Verify the detached ECDSA signature over the payload bytes (any candidate key may verify).
        if (!VerifiesWithAnyKey(payloadBytes, signature, candidateKeys))
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.SignatureInvalid, null, 0);
        }

        if (!string.Equals(payload.ServerInstanceId, expected.ServerInstanceId, StringComparison.Ordinal))
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.WrongServer, null, 0);
        }

        if (payload.OrganizationId != expected.OrganizationId)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.WrongOrganization, null, 0);
        }

        if (payload.UserId != expected.UserId)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.WrongUser, null, 0);
        }

        if (payload.DeviceId != expected.DeviceId)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.WrongDevice, null, 0);
        }

        // Allows a client clock running behind the issuer by up to the skew: issued 10:04 is
        // accepted at 10:00, issued 10:06 is refused.
        if (payload.IssuedAt > now + MaxIssuedAtClockSkew)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.IssuedInFuture, null, 0);
        }

        if (payload.PolicyVersion < expected.MinimumPolicyVersion)
        {
            // Downgrade reports the grant's expiry and version so callers can show what the grant
            // actually carried.
            return new OfflineGrantValidationResult(OfflineGrantStatus.PolicyDowngraded, payload.ExpiresAt, payload.PolicyVersion);
        }

        // Expiry is enforced STRICTLY LAST: a malformed or forged artifact must keep reporting its
        // real reason (untrusted key, wrong server/org/user/device, bad signature, future — or
        // downgrade) even after its expiry timestamp passes.
        if (payload.ExpiresAt <= now)
        {
            return new OfflineGrantValidationResult(OfflineGrantStatus.Expired, payload.ExpiresAt, payload.PolicyVersion);
        }

        return new OfflineGrantValidationResult(OfflineGrantStatus.Valid, payload.ExpiresAt, payload.PolicyVersion);
    }

    private static bool VerifiesWithAnyKey(byte[] payloadBytes, byte[] signature, IReadOnlyList<OfflineGrantTrustedKey> keys)
    {
        foreach (var key in keys)
        {
            // A fresh instance per key, disposed each iteration, so a key imported earlier never
            // leaks into the next verification.
            using var ecdsa = ECDsa.Create();
            try
            {
                ecdsa.ImportFromPem(key.PublicKeyPem.AsSpan());
            }
            catch (Exception ex) when (ex is ArgumentException or CryptographicException)
            {
                // An unparseable pinned key is skipped, not fatal, so one bad entry cannot block
                // verification by the remaining keys.
                continue;
            }

            // VerifyData expects the IEEE P1363 fixed-width r||s signature format by default, not
            // DER.
            if (ecdsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256))
            {
                return true;
            }
        }

        return false;
    }

    private static byte[] Base64UrlDecode(string value)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');
        // Restores padding stripped by base64url: length 6 gets "==", length 7 gets "=". A
        // remainder of 1 can never be valid base64.
        switch (base64.Length % 4)
        {
            case 2:
                base64 += "==";
                break;
            case 3:
                base64 += "=";
                break;
            case 1:
                throw new FormatException("Invalid base64url length.");
        }

        return Convert.FromBase64String(base64);
    }

    private sealed record GrantPayload(
        string ServerInstanceId,
        Guid OrganizationId,
        Guid UserId,
        Guid DeviceId,
        DateTimeOffset IssuedAt,
        DateTimeOffset ExpiresAt,
        int PolicyVersion,
        string? KeyId = null);
}
