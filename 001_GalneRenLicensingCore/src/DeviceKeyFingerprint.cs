/*
 * Fingerprints a P-256 public key by importing the PEM and hashing the DER SubjectPublicKeyInfo it
 * exports again. The hash therefore depends only on the key and not on how the PEM text is laid
 * out. Matches compares that fingerprint with a stored hex value.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Licensing.Core;

/// <summary>
/// SHA-256 hex of a device's P-256 install key (<c>SubjectPublicKeyInfo</c> DER), lowercase.
/// </summary>
public static class DeviceKeyFingerprint
{
    public static string? TrySha256Hex(string? publicKeyPem)
    {
        if (string.IsNullOrWhiteSpace(publicKeyPem)) return null;
        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportFromPem(publicKeyPem.AsSpan());
            return Convert.ToHexString(SHA256.HashData(ecdsa.ExportSubjectPublicKeyInfo())).ToLowerInvariant();
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException)
        {
            return null;
        }
    }

    public static bool Matches(string? publicKeyPem, string expectedSha256Hex)
    {
        var computed = TrySha256Hex(publicKeyPem);
        // A null or unreadable PEM fails. The expected value is trimmed and lowercased first, so
        // uppercase hex still matches. FixedTimeEquals returns false when the lengths differ.
        return computed is not null && expectedSha256Hex is not null
               && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(computed),
                   Encoding.ASCII.GetBytes(expectedSha256Hex.Trim().ToLowerInvariant()));
    }
}
