using System.Security.Cryptography;
using System.Reflection;
using System.Text.RegularExpressions;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// The app's fixed verification root: accept received verification keys only when their
/// public key matches one of the trusted root keys, unless server-provided keys are trusted.
/// </summary>
public sealed class LicensingTrustAnchor
{
    /// <summary>
    /// Must match the assembly's default namespace plus file name; a mismatch returns no stream and
    /// makes Default throw.
    /// </summary>
    private const string EmbeddedRootKeysResource =
        "GalneRen.Client.Core.ProductionLicensingRootKeys.pem";

    /// <summary>
    /// Lazy so the resource is read and validated once, on first use of Default; if that throws,
    /// later reads of Default rethrow the same exception.
    /// </summary>
    private static readonly Lazy<LicensingTrustAnchor> DefaultInstance = new(CreateDefault);

    private readonly List<string> _trustedFingerprints;

    /// <summary>
    /// True when every server-provided key is accepted without checking the trusted roots.
    /// </summary>
    public bool TrustServerProvidedKeys { get; }

    /// <summary>True when the anchor trusts server-provided keys.</summary>
    public bool IsDevelopmentAnchor => TrustServerProvidedKeys;

    public int TrustedRootCount => _trustedFingerprints.Count;

    public LicensingTrustAnchor(
        IEnumerable<string> trustedPublicKeyPems,
        bool trustServerProvidedKeys)
    {
        // PEMs that fail to parse as ECDSA keys are dropped silently, and duplicates (even with
        // different PEM formatting) count once.
        _trustedFingerprints = trustedPublicKeyPems
            .Select(Fingerprint)
            .Where(f => f is not null)
            .Select(f => f!)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        TrustServerProvidedKeys = trustServerProvidedKeys;
    }

    /// <summary>App-wide anchor built from the embedded production root key(s).</summary>
    public static LicensingTrustAnchor Default => DefaultInstance.Value;

    private static LicensingTrustAnchor CreateDefault()
        => CreateProduction(LoadEmbeddedProductionRootKeys());

    /// <summary>Create the release/staging trust anchor. Throws when no valid root key is supplied.</summary>
    public static LicensingTrustAnchor CreateProduction(
        IReadOnlyList<string> rootPublicKeyPems)
    {
        var anchor = new LicensingTrustAnchor(rootPublicKeyPems, trustServerProvidedKeys: false);
        // Checked after invalid PEMs are dropped, so a file holding only malformed keys also
        // throws.
        if (anchor.TrustedRootCount == 0)
        {
            throw new InvalidOperationException(
                "No production licensing root key is configured. Add the licensing "
                + "server's public verification key to "
                + "src/GalneRen.Client.Core/ProductionLicensingRootKeys.pem before "
                + "building a release. Release builds never trust server-provided keys.");
        }

        return anchor;
    }

    public static IReadOnlyList<string> LoadEmbeddedProductionRootKeys()
    {
        using var stream = typeof(LicensingTrustAnchor)
            .GetTypeInfo()
            .Assembly
            .GetManifestResourceStream(EmbeddedRootKeysResource);
        // A missing resource yields an empty list, which CreateProduction then rejects.
        if (stream is null)
        {
            return [];
        }

        using var reader = new StreamReader(stream);
        return ParsePemPublicKeyBlocks(reader.ReadToEnd());
    }

    public static IReadOnlyList<string> ParsePemPublicKeyBlocks(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return [];
        }

        // Lazy match so several blocks in one file come out separately; the timeout bounds
        // matching time on large input.
        var matches = Regex.Matches(
            content,
            @"-----BEGIN PUBLIC KEY-----.*?-----END PUBLIC KEY-----",
            RegexOptions.Singleline,
            TimeSpan.FromSeconds(2));
        var blocks = new List<string>();
        blocks.AddRange(matches.Select(m => m.Value));
        return blocks;
    }

    public bool IsTrusted(VerificationKey key)
        => TrustServerProvidedKeys || Fingerprint(key.PublicKeyPem) is { } fp && _trustedFingerprints.Contains(fp, StringComparer.Ordinal);

    /// <summary>Only keys whose public key matches a trusted key survive.</summary>
    public IReadOnlyList<VerificationKey> FilterTrusted(IEnumerable<VerificationKey> keys)
    {
        var trusted = new List<VerificationKey>();
        // Order of the input keys is kept.
        trusted.AddRange(keys.Where(IsTrusted));
        return trusted;
    }

    /// <summary>SHA-256 of the key's SubjectPublicKeyInfo — robust to PEM reformatting.</summary>
    private static string? Fingerprint(string publicKeyPem)
    {
        try
        {
            using var ecdsa = ECDsa.Create();
            // Only ECDSA keys are recognized; other key types fail import and get no fingerprint.
            ecdsa.ImportFromPem(publicKeyPem.AsSpan());
            return Convert.ToHexString(SHA256.HashData(ecdsa.ExportSubjectPublicKeyInfo()));
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            // A null fingerprint never matches, so a malformed key is treated as untrusted rather
            // than failing.
            return null;
        }
    }
}
