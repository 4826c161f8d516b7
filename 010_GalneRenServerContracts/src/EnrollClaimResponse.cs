namespace GalneRen.Server.Contracts;

/// <summary>
/// The two opaque parts the joining device needs from the claim: the
/// nonce and the ciphertext.
/// </summary>
public sealed record EnrollClaimResponse
{
    /// <summary>
    /// Opaque to the server; returned alongside the ciphertext so the device can decrypt.
    /// </summary>
    public required string Nonce { get; init; }
    /// <summary>
    /// Opaque ciphertext; useless without the matching nonce from this response.
    /// </summary>
    public required string Ciphertext { get; init; }
}
