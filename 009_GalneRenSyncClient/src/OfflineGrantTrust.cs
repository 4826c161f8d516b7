using System.Security.Cryptography;
using System.Text.Json;
using GalneRen.Core;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Bootstraps and rotates the client's pinned offline-grant trust anchor.
/// Every keyset is self-signed by a key it carries; the client verifies the
/// detached signature, requires the pinned server identity, and only accepts a
/// version increase — so keys are trusted-on-first-use, then advanced only by
/// a strictly newer, validly-signed keyset, and never by an in-grant key.
/// </summary>
public static class OfflineGrantTrust
{
    /// <summary>
    /// Retired keys remain verify-only for this long after retirement — enough
    /// for grants still in circulation, and never to sign new ones.
    /// </summary>
    public static readonly TimeSpan RetiredKeyRetention = TimeSpan.FromDays(60);

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive property matching for the keyset
    /// payload.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Bootstraps a pinned anchor from a keyset response. The first fetch is
    /// TOFU: the expected server identity must match the payload, but only
    /// decodable, validly-signed keysets are applied at all.
    /// </summary>
    public static (OfflineGrantTrustAnchor Anchor, OfflineGrantKeysetResult Result) CreateAnchorFromSignedKeyset(
        string serverInstanceId,
        OfflineGrantKeysetResponse keyset,
        DateTimeOffset now)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serverInstanceId);

        var empty = new OfflineGrantTrustAnchor { ServerInstanceId = serverInstanceId };
        // The first keyset has no prior anchor, so it is verified only against the signer key it
        // carries itself.
        var payload = DecodeAndVerify(keyset, requireSelfSigned: true, trustedKeys: null, out var result);
        if (payload is null)
        {
            // On failure the empty anchor keeps the requested identity and has no keys, so nothing
            // can verify with it.
            return (empty, result);
        }

        // This runs after signature verification, so the server id compared here comes from signed
        // bytes.
        if (!string.Equals(payload.ServerInstanceId, serverInstanceId, StringComparison.Ordinal))
        {
            return (empty, OfflineGrantKeysetResult.RejectedWrongServer);
        }

        var keys = ExtractValidKeys(payload, now);
        // A validly signed keyset with no usable active key would leave an anchor that trusts
        // nothing, so it is refused.
        if (keys.Count == 0)
        {
            return (empty, OfflineGrantKeysetResult.RejectedMalformed);
        }

        return (
            new OfflineGrantTrustAnchor
            {
                ServerInstanceId = serverInstanceId,
                Keys = keys,
                KeysetVersion = payload.KeysetVersion,
            },
            OfflineGrantKeysetResult.Applied);
    }

    /// <summary>
    /// Advances a pinned anchor from a newly fetched keyset. The payload must
    /// verify against a key of the *current* anchor (signature continuity), so
    /// a server db wipe/restore cannot silently swap the identity. Only a
    /// strictly greater version is accepted — rollbacks and replays are
    /// rejected.
    /// </summary>
    public static (OfflineGrantTrustAnchor Anchor, OfflineGrantKeysetResult Result) UpdateFromSignedKeyset(
        OfflineGrantTrustAnchor current,
        OfflineGrantKeysetResponse keyset,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(current);

        // Continuity: any key still held by the current anchor, retired ones included, may sign
        // the next keyset.
        var payload = DecodeAndVerify(keyset, requireSelfSigned: false, trustedKeys: current.Keys, out var result);
        if (payload is null)
        {
            return (current, result);
        }

        if (!string.Equals(payload.ServerInstanceId, current.ServerInstanceId, StringComparison.Ordinal))
        {
            // A foreign keyset must never replace the pinned server identity.
            return (current, OfflineGrantKeysetResult.RejectedWrongServer);
        }

        // Lower versions are refused even when validly signed, so an old keyset cannot be
        // replayed.
        if (payload.KeysetVersion < current.KeysetVersion)
        {
            return (current, OfflineGrantKeysetResult.RejectedDowngrade);
        }

        if (payload.KeysetVersion == current.KeysetVersion)
        {
            // Same version must carry the same non-retired key set (a
            // refreshed retired key still advances the wire body, so compare
            // key ids rather than raw bodies); anything else is a tampered
            // replay.
            var currentIds = current.Keys.Where(k => k.RetiredAt is null || k.RetiredAt > now).Select(k => k.KeyId).Order(StringComparer.Ordinal);
            var fetchedIds = ExtractValidKeys(payload, now).Select(k => k.KeyId).Order(StringComparer.Ordinal);
            return currentIds.SequenceEqual(fetchedIds, StringComparer.Ordinal)
                ? (current, OfflineGrantKeysetResult.Unchanged)
                : (current, OfflineGrantKeysetResult.RejectedDowngrade);
        }

        // Wire rule: a strictly greater version's Keys IS the complete
        // current key set. The verified self-signed keyset is adopted
        // wholesale — no merging, so the client converges to exactly the
        // server's non-retired keys and stops accumulating or force-fetching
        // forever. Only clock-retired entries the server has already dropped
        // are kept, for the local rotation retention window; they never sign
        // and verification skips them once due.
        var fetchedKeys = ExtractValidKeys(payload, now);
        // An empty verified set would replace every trusted key, so the current anchor is kept
        // instead.
        if (fetchedKeys.Count == 0)
        {
            return (current, OfflineGrantKeysetResult.RejectedMalformed);
        }

        var fetchedKeyIds = new HashSet<string>(fetchedKeys.Select(k => k.KeyId), StringComparer.Ordinal);
        var retained = new List<OfflineGrantTrustedKey>();
        foreach (var key in current.Keys)
        {
            // A local key is kept only if the new keyset no longer lists it, it has a retirement
            // time, and less than 60 days have passed since then; with a retirement 59 days ago it
            // stays, with one 60 days ago it goes.
            if (!fetchedKeyIds.Contains(key.KeyId)
                && key.RetiredAt is { } retiredAt
                && retiredAt + RetiredKeyRetention > now)
            {
                retained.Add(key with { RetiredAt = retiredAt });
            }
        }
        // Fetched keys go after the retained ones, and fetched ids never overlap retained ids.
        retained.AddRange(fetchedKeys);

        return (
            new OfflineGrantTrustAnchor
            {
                ServerInstanceId = current.ServerInstanceId,
                Keys = retained,
                KeysetVersion = payload.KeysetVersion,
            },
            OfflineGrantKeysetResult.Applied);
    }

    private static OfflineGrantKeysetPayload? DecodeAndVerify(
        OfflineGrantKeysetResponse keyset,
        bool requireSelfSigned,
        IReadOnlyList<OfflineGrantTrustedKey>? trustedKeys,
        out OfflineGrantKeysetResult result)
    {
        // Any early exit before verification reports malformed input.
        result = OfflineGrantKeysetResult.RejectedMalformed;
        if (keyset is null || string.IsNullOrWhiteSpace(keyset.Payload) || string.IsNullOrWhiteSpace(keyset.Signature))
        {
            return null;
        }

        byte[] payloadBytes;
        byte[] signature;
        try
        {
            payloadBytes = Base64UrlDecode(keyset.Payload);
            signature = Base64UrlDecode(keyset.Signature);
        }
        catch (FormatException)
        {
            return null;
        }

        OfflineGrantKeysetPayload payload;
        try
        {
            // The null-forgiving operator only silences the compiler; a JSON "null" body still
            // yields null and is caught below.
            payload = JsonSerializer.Deserialize<OfflineGrantKeysetPayload>(payloadBytes, Json)!;
        }
        catch (JsonException)
        {
            return null;
        }

        // A version of zero or below is refused, so every accepted keyset has a version of at
        // least 1.
        if (payload is null || payload.Keys is null || payload.KeysetVersion <= 0)
        {
            return null;
        }

        IEnumerable<string> verificationPems;
        if (requireSelfSigned)
        {
            // SignedByKeyId matters only on bootstrap; in the update path every trusted key is
            // tried regardless.
            var signer = payload.Keys.FirstOrDefault(k =>
                k is not null && string.Equals(k.KeyId, keyset.SignedByKeyId, StringComparison.Ordinal));
            if (signer is null)
            {
                result = OfflineGrantKeysetResult.RejectedSignature;
                return null;
            }

            verificationPems = [signer.PublicKeyPem];
        }
        else
        {
            verificationPems = (trustedKeys ?? Array.Empty<OfflineGrantTrustedKey>()).Select(k => k.PublicKeyPem);
        }

        // The first key that verifies wins, and a key that fails to import is skipped rather than
        // failing the whole keyset.
        foreach (var pem in verificationPems)
        {
            using var ecdsa = ECDsa.Create();
            try
            {
                ecdsa.ImportFromPem(pem.AsSpan());
            }
            catch (ArgumentException)
            {
                continue;
            }
            catch (CryptographicException)
            {
                continue;
            }

            // The ECDSA signature is checked over the raw decoded payload bytes with SHA-256.
            if (ecdsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256))
            {
                result = OfflineGrantKeysetResult.Applied;
                return payload;
            }
        }

        result = OfflineGrantKeysetResult.RejectedSignature;
        return null;
    }

    private static List<OfflineGrantTrustedKey> ExtractValidKeys(OfflineGrantKeysetPayload payload, DateTimeOffset now)
    {
        var keys = new List<OfflineGrantTrustedKey>();
        foreach (var entry in payload.Keys)
        {
            if (entry is null
                || string.IsNullOrWhiteSpace(entry.PublicKeyPem)
                || !string.Equals(entry.Status, "Active", StringComparison.OrdinalIgnoreCase)
                || (entry.RetireAt is { } retireAt && retireAt <= now))
            {
                continue;
            }

            // The key id is only a label, so recompute it from the PEM and
            // skip entries whose label disagrees — they would never match a
            // grant's keyId or continuity check anyway.
            var computedId = OfflineGrantKeyId.TryCompute(entry.PublicKeyPem);
            if (computedId is null
                || !string.Equals(computedId, entry.KeyId, StringComparison.Ordinal)
                || keys.Any(k => string.Equals(k.KeyId, computedId, StringComparison.Ordinal)))
            {
                continue;
            }

            // The key's added time is set to now and its retirement time to the scheduled one, if any.
            keys.Add(new OfflineGrantTrustedKey(computedId, entry.PublicKeyPem, now, entry.RetireAt, entry.ValidFrom));
        }

        return keys;
    }

    private static byte[] Base64UrlDecode(string value)
    {
        var converted = value.Replace('-', '+').Replace('_', '/');
        // Base64url omits padding: a remainder of 2 needs "==", 3 needs "=", and 1 can never be
        // valid base64.
        switch (converted.Length % 4)
        {
            case 2:
                converted += "==";
                break;
            case 3:
                converted += "=";
                break;
            case 1:
                throw new FormatException("Invalid base64url length.");
        }

        return Convert.FromBase64String(converted);
    }
}
