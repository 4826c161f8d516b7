namespace GalneRen.Server.Contracts;

using System.Security.Cryptography;

/// <summary>Key-ID derivation for offline license-grant signing keys.</summary>
public static class OfflineGrantKeyId
{
    /// <summary>
    /// Derives the key ID for an ECDSA public key (PEM) as the uppercase hex
    /// SHA-256 of the subject public key info DER bytes.
    /// </summary>
    /// <returns>The key ID, or <see langword="null"/> if the PEM is not an importable ECDSA key.</returns>
    public static string? TryCompute(string publicKeyPem)
    {
        // Both import failures and unsupported curves surface as exceptions here; narrowing the
        // filter keeps other faults propagating instead of becoming a null key ID.
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKeyPem);
            // Hashing the re-exported SPKI rather than the PEM text means formatting differences
            // in the PEM yield the same ID.
            return Convert.ToHexString(SHA256.HashData(key.ExportSubjectPublicKeyInfo()));
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            return null;
        }
    }
}
