namespace GalneRen.Server.Contracts;

/// <summary>
/// The public half of the offline license-grant signing key, so clients can
/// verify grant signatures without a network round trip.
/// </summary>
public sealed record OfflineGrantKeysetResponse
{
    /// <summary>The serialized keyset.</summary>
    public required string Payload { get; init; }
    /// <summary>Signature over the raw <see cref="Payload"/>.</summary>
    public required string Signature { get; init; }
    /// <summary>Key ID (SHA-256 of the SPKI DER) of the key that signed this keyset.</summary>
    public required string SignedByKeyId { get; init; }
}
