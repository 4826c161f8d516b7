using System.Security.Cryptography;

namespace GalneRen.Sync.Client;

/// <summary>
/// Signs device proofs and challenges. It never returns private-key material, only public keys
/// and signatures.
/// </summary>
public interface IDeviceProofSigner
{
    /// <summary>The device public key in SPKI PEM, for login and rebind binding.</summary>
    Task<string> GetPublicKeyPemAsync(CancellationToken ct = default);

    /// <summary>Builds the header block enrolled requests carry.</summary>
    Task<string> CreateProofAsync(Guid deviceId, string method, string pathAndQuery, DateTimeOffset now, CancellationToken ct = default);

    /// <summary>The device half of login and rebind challenges.</summary>
    Task<string> SignChallengeAsync(string nonce, CancellationToken ct = default);
}
