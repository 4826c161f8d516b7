namespace GalneRen.Client.Core;

/// <summary>
/// The outcome of a single <see cref="ISecureKeyValueStore.ReadAsync"/> — not merely found / not found.
/// </summary>
/// <remarks>
/// A value that cannot be read right now is reported as a distinct status rather than thrown.
/// </remarks>
public sealed record SecureStoreReadResult(SecureStoreReadStatus Status, string? Value)
{
    /// <summary>Found, returning its decrypted value.</summary>
    public static SecureStoreReadResult Found(string value) => new(SecureStoreReadStatus.Found, value);

    /// <summary>Successfully checked; no value exists for the key.</summary>
    public static readonly SecureStoreReadResult Missing = new(SecureStoreReadStatus.Missing, null);
}
