/*
 * Checks SHA-256 ECDSA signatures against a PEM public key. A signature is accepted in either the
 * fixed-field or the DER encoding. A key that cannot be imported gives false rather than an
 * exception.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Licensing.Core;

public static class EcdsaSignatures
{
    /// <summary>
    /// The order matters only for speed: the fixed-field form that AssertionCodec produces is tried
    /// first.
    /// </summary>
    private static readonly DSASignatureFormat[] Formats =
    {
        DSASignatureFormat.IeeeP1363FixedFieldConcatenation,
        DSASignatureFormat.Rfc3279DerSequence
    };

    public static bool Verify(string publicKeyPem, byte[] data, byte[] signature)
    {
        using var ecdsa = ECDsa.Create();
        try
        {
            ecdsa.ImportFromPem(publicKeyPem.AsSpan());
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException)
        {
            return false;
        }

        foreach (var format in Formats)
        {
            if (ecdsa.VerifyData(data, signature, HashAlgorithmName.SHA256, format))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The signature here is standard base64, not base64url, and the data is signed as UTF-8.
    /// </summary>
    public static bool VerifyUtf8(string publicKeyPem, string data, string base64Signature)
    {
        byte[] sig;
        try { sig = Convert.FromBase64String(base64Signature); }
        catch (FormatException) { return false; }
        return Verify(publicKeyPem, Encoding.UTF8.GetBytes(data), sig);
    }
}
