using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Core.Security;

/// <summary>
/// One entry of the local <see cref="KeyRing"/>: a key id and the raw key bytes. The identifier is
/// normally derived from the key material itself (<see cref="KeyRing.DeriveKeyId"/>).
/// </summary>
/// <param name="KeyId">The eight lowercase-hex digits; <see cref="KeyRing.IsKeyId"/> is the shape gate.</param>
/// <param name="Key">The raw key bytes.</param>
public sealed record KeyRingEntry(string KeyId, byte[] Key);

/// <summary>
/// The complete set of encryption keys the local data has been written with, together with the one
/// key that is used for new encryptions.
/// </summary>
/// <remarks>
/// <para>
/// A key is not simply replaced, because data written with it would become unreadable. The ring keeps
/// every key and offers reading through each of them; rotation (<see cref="WithNewActiveKey"/>) only
/// adds a key and makes it the <see cref="ActiveKeyId"/>. Old keys are removed explicitly via
/// <see cref="Without"/>.
/// </para>
/// <para>
/// The key id is derived from the key bytes with a fixed domain separator (<see cref="DeriveKeyId"/>),
/// so the same key always carries the same id and no counter has to be persisted.
/// </para>
/// <para>
/// Creation is split from persistence: <see cref="WithNewActiveKey"/> produces the new ring without
/// touching any store, leaving it to the caller to persist it.
/// </para>
/// </remarks>
public sealed class KeyRing
{
    /// <summary>Length in bytes of every key the ring may hold (AES-256).</summary>
    public const int KeySize = 32;

    /// <summary>Length in hex characters of a derived key id.</summary>
    public const int KeyIdLength = 8;

    private readonly Dictionary<string, byte[]> _byId;
    private readonly List<string> _order;

    /// <param name="entries">Entries in the order they appear in the ring, oldest first.</param>
    /// <param name="activeKeyId">Id of the entry used for new encryptions.</param>
    public KeyRing(IEnumerable<KeyRingEntry> entries, string activeKeyId)
    {
        ArgumentNullException.ThrowIfNull(entries);
        _byId = new Dictionary<string, byte[]>();
        _order = new List<string>();
        foreach (var entry in entries)
        {
            // A wrongly sized key fails the whole ring, even if the same id appears again later
            // with a valid key.
            if (entry.Key.Length != KeySize)
                throw new ArgumentException($"Key '{entry.KeyId}' must be {KeySize} bytes.", nameof(entries));
            if (_byId.ContainsKey(entry.KeyId))
                continue; // first occurrence wins
            // Copied so later changes to the caller's array cannot alter the ring.
            _byId[entry.KeyId] = (byte[])entry.Key.Clone();
            _order.Add(entry.KeyId);
        }

        // Checked after the loop, so an empty ring and a missing active id both fail before any
        // object is returned.
        if (_order.Count == 0)
            throw new ArgumentException("A key ring needs at least one key.", nameof(entries));
        if (!_byId.ContainsKey(activeKeyId))
            throw new ArgumentException("The active key is not part of the ring.", nameof(activeKeyId));

        ActiveKeyId = activeKeyId;
    }

    /// <summary>A single-key ring with its id derived from the key — used to import legacy material.</summary>
    public static KeyRing Single(byte[] key)
    {
        var id = DeriveKeyId(key);
        return new KeyRing([new KeyRingEntry(id, key)], id);
    }

    /// <summary>Id of the key new data is encrypted with.</summary>
    public string ActiveKeyId { get; }

    /// <summary>Every key id the ring holds, oldest first.</summary>
    public IReadOnlyList<string> KeyIds => _order;

    /// <summary>The active key, e.g. for handing a recovery export to the user.</summary>
    public byte[] ActiveKey => (byte[])_byId[ActiveKeyId].Clone();

    /// <summary>
    /// The oldest key still in the ring, i.e. the key the data was first written with as long as it
    /// has not been removed.
    /// </summary>
    public byte[] LegacyKey => (byte[])_byId[_order[0]].Clone();

    /// <summary>Looks up a key by id. Unknown ids — including ids written by a newer app version — simply fail.</summary>
    public bool TryGet(string keyId, out byte[] key)
    {
        if (_byId.TryGetValue(keyId, out var found))
        {
            key = (byte[])found.Clone();
            return true;
        }

        // On a miss the out value is an empty array, never null.
        key = [];
        return false;
    }

    /// <summary>Looks up a key, failing if the ring does not hold it.</summary>
    public byte[] Require(string keyId) =>
        TryGet(keyId, out var key)
            ? key
            : throw new CryptographicException(
                $"No key with id '{keyId}' is present in the ring. Restore it before reading this data.");

    /// <summary>
    /// A new ring with a freshly generated key appended and made active. Existing keys stay in the ring
    /// and remain usable, so everything already on disk stays readable.
    /// </summary>
    /// <remarks>
    /// The new ring is returned rather than persisted. The id is derived from the new key's own bytes
    /// via <see cref="DeriveKeyId"/>, not a counter.
    /// </remarks>
    public KeyRing WithNewActiveKey(out KeyRingEntry added)
    {
        var key = RandomNumberGenerator.GetBytes(KeySize);
        var id = DeriveKeyId(key);
        added = new KeyRingEntry(id, key);

        // All existing keys are passed again in the same order, so the constructor recopies and
        // revalidates them; the new key ends up last, making it the newest.
        return new KeyRing(_order.Select(existing => new KeyRingEntry(existing, _byId[existing])).Append(added), id);
    }

    /// <summary>A new ring without the given key. The active key cannot be removed.</summary>
    public KeyRing Without(string keyId)
    {
        // Removing the active key would leave no key for new writes and fail the constructor
        // anyway; this gives a clearer error.
        if (string.Equals(keyId, ActiveKeyId, StringComparison.Ordinal))
            throw new InvalidOperationException("The active key cannot be removed from the ring.");

        // Removing an id the ring does not hold returns an equal ring rather than failing;
        // removing the last non-active key still leaves the active one.
        return new KeyRing(
            _order.Where(id => !string.Equals(id, keyId, StringComparison.Ordinal))
                .Select(id => new KeyRingEntry(id, _byId[id])),
            ActiveKeyId);
    }

    /// <summary>Id of a single key. Pure function of the key bytes; never changes for the same key.</summary>
    public static string DeriveKeyId(byte[] key)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (key.Length != KeySize)
            throw new ArgumentException($"A key must be {KeySize} bytes.", nameof(key));

        // The domain prefix makes the hash specific to key ids, so the id is not the bare SHA-256
        // of the key.
        Span<byte> material = stackalloc byte[KeyIdDomain.Length + KeySize];
        KeyIdDomain.CopyTo(material);
        key.CopyTo(material[KeyIdDomain.Length..]);

        // Only the first 8 of the 64 hex characters are kept; the 4 bytes of hash give a short id,
        // and the constructor keeps the first entry if two keys ever share one.
        return Convert.ToHexStringLower(SHA256.HashData(material))[..KeyIdLength];
    }

    /// <summary>Whether <paramref name="value"/> could be a key id of this scheme.</summary>
    public static bool IsKeyId(string? value) =>
        value is { Length: KeyIdLength } && value.All(static c => c is (>= '0' and <= '9') or (>= 'a' and <= 'f'));

    private static readonly byte[] KeyIdDomain = Encoding.ASCII.GetBytes("ffkeyid1");
}
