using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// Verifies signed updater artifacts against the update signing keys compiled into the
/// application.
///
/// Fail-closed: a release without a parseable, matching signature from a trusted key is
/// rejected, which also defeats a compromised update host serving an unsigned artifact.
/// Signatures are ECDSA P-256/SHA-256 in DER form.
/// </summary>
public sealed class UpdateSignatureVerifier
{
    /// <summary>First line of the signed message — a protocol version so the message can change.</summary>
    public const string MessageHeader = "BraroRen-Update-Signature-v1";

    /// <summary>
    /// Generous for several newline-separated signatures, still bounded — nothing feeds
    /// this an unbounded string.
    /// </summary>
    private const int MaxSignatureLength = 4096;

    /// <summary>The most signature lines accepted at once.</summary>
    private const int MaxSignatureLines = 8;

    /// <summary>
    /// DER SubjectPublicKeyInfo of each accepted P-256 key. A PEM that fails to parse or is not
    /// P-256 is dropped, not reported.
    /// </summary>
    private readonly IReadOnlyList<byte[]> _trustedKeys;

    public UpdateSignatureVerifier(IEnumerable<string> trustedPublicKeyPems)
    {
        var keys = new List<byte[]>();
        // With no usable key, the list is empty, HasTrustedKeys is false, and every verification
        // returns null.
        keys.AddRange(trustedPublicKeyPems
            .SelectMany(ParsePemBlocks)
            .Select(ImportSubjectPublicKeyInfo)
            .Where(k => k is not null)
            .Select(k => k!));
        _trustedKeys = keys.AsReadOnly();
    }

    /// <summary>Whether this build can verify anything at all.</summary>
    public bool HasTrustedKeys => _trustedKeys.Count > 0;

    /// <summary>
    /// The exact bytes a release signature covers. Binding <paramref name="build"/> stops a
    /// signed artifact being re-pointed at another build number.
    /// </summary>
    public static byte[] BuildMessage(string fileName, int build, byte[] sha256) =>
        Encoding.UTF8.GetBytes(string.Create(CultureInfo.InvariantCulture, $"{MessageHeader}\n{fileName}\n{build}\n{Convert.ToHexStringLower(sha256)}\n"));

    /// <summary>SHA-256 of a file, streamed so a large package does not land in memory whole.</summary>
    public static async Task<byte[]> HashFileAsync(string path, CancellationToken ct)
    {
        // FileShare.Read lets other readers open the file but blocks writers while it is hashed.
        await using var stream = new FileStream(
            path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.Asynchronous | FileOptions.SequentialScan);
        return await SHA256.HashDataAsync(stream, ct);
    }

    /// <summary>
    /// Whether the downloaded file is exactly what a trusted signature says it is.
    /// Fail-closed: a missing, malformed or non-matching signature is "no".
    /// </summary>
    public async Task<bool> VerifyFileAsync(
        string path, string fileName, int build, string signatureText, CancellationToken ct) =>
        await VerifiedDigestAsync(path, fileName, build, signatureText, ct) is not null;

    /// <summary>
    /// Verifies a downloaded file and returns its <b>lower-case hex SHA-256 on success, or
    /// <c>null</c> on any refusal</b> — the digest is computed and checked in one pass, so the
    /// caller can compare against the very digest that was verified. Fail-closed exactly like
    /// <see cref="VerifyFileAsync"/>.
    /// </summary>
    public async Task<string?> VerifiedDigestAsync(
        string path, string fileName, int build, string signatureText, CancellationToken ct)
    {
        // These checks run before any file I/O, so a bad build number or malformed signature text
        // costs no hashing.
        if (build <= 0 || !HasTrustedKeys || !TryDecodeSignatures(signatureText, out var signatures)) return null;
        var digest = await HashFileAsync(path, ct);
        // The caller's fileName and build must match what the signer used. For build 42, the
        // message is four newline-terminated lines: header, name, "42" and 64 lower-case hex
        // digits.
        var message = BuildMessage(fileName, build, digest);
        // Verifying every signature on the line, not just the first, is what makes key
        // rotation work: mid-rotation a release carries one signature per accepted key.
        return signatures.Any(signature => Verify(message, signature)) ? Convert.ToHexStringLower(digest) : null;
    }

    /// <summary>True when any configured key verifies <paramref name="signature"/> over <paramref name="message"/>.</summary>
    public bool Verify(byte[] message, byte[] signature)
    {
        // Each key is re-imported on every call, one import per key per signature tried.
        foreach (var keyBytes in _trustedKeys)
        {
            using var ecdsa = ECDsa.Create();
            try
            {
                ecdsa.ImportSubjectPublicKeyInfo(keyBytes, out _);
                if (ecdsa.VerifyData(message, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence))
                    return true;
            }
            // A key that does not verify this signature — wrong key, malformed value — is
            // counted as a miss, not an error.
            catch (CryptographicException) { }
        }
        // An empty key list, or no key matching, both end here.
        return false;
    }

    /// <summary>
    /// One base64 DER signature; whitespace inside it is ignored, and the decoded value must be
    /// between 9 and 255 bytes long.
    /// </summary>
    private static bool TryDecodeSignature(string text, out byte[] signature)
    {
        signature = Array.Empty<byte>();
        // The raw length is bounded before whitespace is stripped, so the stripping work is
        // bounded too.
        if (string.IsNullOrWhiteSpace(text) || text.Length > MaxSignatureLength) return false;
        try
        {
            // Lines are split before this, so spaces or tabs inside one line are dropped, but a
            // signature cannot continue onto the next line.
            signature = Convert.FromBase64String(new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray()));
            // A decoded value outside 9–255 bytes is refused before any key is tried.
            return signature.Length is > 8 and < 256;
        }
        catch (FormatException) { return false; }
    }

    /// <summary>Every signature, one per line, each one required to parse.</summary>
    public static bool TryDecodeSignatures(string text, out IReadOnlyList<byte[]> signatures)
    {
        signatures = Array.Empty<byte[]>();
        // The whole text is bounded before splitting, so at most 4096 characters are ever split.
        if (string.IsNullOrWhiteSpace(text) || text.Length > MaxSignatureLength) return false;

        // Lines are trimmed before empty ones are removed, so blank lines, whitespace-only lines
        // and "\r\n" endings are all tolerated.
        var parts = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Nine lines are refused outright, even if one of them would verify.
        if (parts.Length > MaxSignatureLines || parts.Length == 0) return false;
        var decoded = new List<byte[]>(parts.Length);
        foreach (var part in parts)
        {
            // All-or-nothing: one malformed line rejects the whole set, so a bad line cannot be
            // silently skipped.
            if (!TryDecodeSignature(part, out var signature)) return false;
            decoded.Add(signature);
        }
        signatures = decoded;
        return true;
    }

    /// <summary>
    /// Every <c>-----BEGIN PUBLIC KEY-----</c>/<c>-----END PUBLIC KEY-----</c> block in
    /// <paramref name="content"/>, so a bundle of several keys is imported one block at a time.
    /// </summary>
    internal static IEnumerable<string> ParsePemBlocks(string content)
    {
        if (string.IsNullOrWhiteSpace(content)) return [];
        // Singleline lets the block span lines. The lazy match stops at the first END marker, so
        // two adjacent keys never merge into one match.
        return Regex.Matches(
            content,
            @"-----BEGIN PUBLIC KEY-----.*?-----END PUBLIC KEY-----",
            RegexOptions.Singleline, TimeSpan.FromSeconds(2))
            .Select(m => m.Value);
    }

    /// <summary>
    /// Parses a SubjectPublicKeyInfo PEM block and returns its DER bytes, or null when this is
    /// not a valid P-256 public key. Multi-key bundles are broken up by
    /// <see cref="ParsePemBlocks"/> first.
    /// </summary>
    private static byte[]? ImportSubjectPublicKeyInfo(string pem)
    {
        try
        {
            using var ecdsa = ECDsa.Create();
            // One block per call, because ParsePemBlocks has already split the bundle.
            ecdsa.ImportFromPem(pem.AsSpan());

            // Only P-256 keys are accepted.
            if (ecdsa.KeySize != 256) return null;

            // Re-exporting stores canonical DER, independent of the PEM's whitespace or line
            // wrapping.
            return ecdsa.ExportSubjectPublicKeyInfo();
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            return null;
        }
    }
}
