using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Core.Security;

/// <summary>
/// Turns a <see cref="KeyRing"/> into the single value the secret store holds and back again.
/// </summary>
/// <remarks>
/// <para>
/// The stored value is a JSON document (version 2): a version field, the id of the active key and a
/// map from key id to the base64 key bytes. JSON is used instead of a custom delimiter format so no
/// separator character can ever collide with key material or a key id.
/// </para>
/// <para>
/// A raw Base64 value — what the app stored before the ring existed — is still accepted and becomes a
/// single-entry ring with its id derived from the key.
/// </para>
/// </remarks>
public static class KeyRingSerializer
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = false };

    /// <summary>Serializes the ring for storage.</summary>
    public static string Serialize(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        Dictionary<string, string> keys = new(StringComparer.Ordinal);
        foreach (var id in ring.KeyIds)
            keys[id] = Convert.ToBase64String(ring.Require(id));

        // The version field is written as 2; Parse does not read it back.
        return JsonSerializer.Serialize(new StoredRing(2, ring.ActiveKeyId, keys), Options);
    }

    /// <summary>
    /// Reads a stored value back into a ring. Accepts both the JSON document and a bare Base64 key
    /// (see class remarks), so a legacy single key stays usable without a migration step.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value holds no usable key.</exception>
    public static KeyRing Parse(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
            throw new InvalidOperationException("The stored key material is empty.");

        var trimmed = stored.TrimStart();
        // Leading whitespace is ignored when choosing the format; any value not starting with '{'
        // is treated as a bare Base64 key.
        if (trimmed[0] != '{')
            return KeyRing.Single(DecodeKey(stored));

        var document = JsonSerializer.Deserialize<StoredRing>(stored, Options)
                       ?? throw new InvalidOperationException("The stored key ring could not be read.");
        // Guards a document with "keys" missing, null or empty, which the constructor would
        // otherwise report as a different error.
        if (document.Keys is null || document.Keys.Count == 0)
            throw new InvalidOperationException("The stored key ring contains no keys.");

        // Ids are taken as stored, without an IsKeyId check, and a wrong key length stops the
        // whole parse.
        var entries = document.Keys.Select(pair => new KeyRingEntry(pair.Key, DecodeKey(pair.Value)));
        // A missing or unknown "active" id is rejected by the KeyRing constructor with an
        // ArgumentException, not InvalidOperationException.
        return new KeyRing(entries, document.ActiveKeyId);
    }

    /// <summary>
    /// Whether a stored value is the current JSON ring format rather than a bare Base64 key.
    /// </summary>
    public static bool LooksLikeRing(string? stored) => stored?.TrimStart() is ['{', ..];

    private static byte[] DecodeKey(string value)
    {
        byte[] key;
        try { key = Convert.FromBase64String(value.Trim()); }
        catch (FormatException ex) { throw new InvalidOperationException("The stored key material is not valid base64.", ex); }
        // A valid Base64 value of the wrong length, e.g. 16 bytes, is rejected here as well.
        if (key.Length != KeyRing.KeySize)
            throw new InvalidOperationException($"A stored key must be {KeyRing.KeySize} bytes.");
        return key;
    }

    private sealed record StoredRing(
        [property: JsonPropertyName("v")] int Version,
        [property: JsonPropertyName("active")] string ActiveKeyId,
        [property: JsonPropertyName("keys")] Dictionary<string, string> Keys);
}
