using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;

namespace GalneRen.Client.Core;

/// <summary>
/// What this client knows about one family's license right now.
/// </summary>
public sealed record LicenseStatus(
    bool HasIdentity,
    string Plan,
    IReadOnlyList<string> Features,
    GraceLevel Grace,
    DateTimeOffset? WarningAtUtc,
    DateTimeOffset? ExpiresAtUtc,
    bool Offline,
    string? Error)
{
    /// <summary>
    /// Premium is active while the license has not lapsed and at least one feature is listed.
    /// </summary>
    public bool PremiumActive => Grace != GraceLevel.Expired && Features.Count > 0;

    /// <summary>
    /// Whether one named feature is unlocked.
    /// </summary>
    public bool Has(LicenseFeature feature) => PremiumActive && Features.Contains(LicenseFeatureNames.ToWireName(feature));

    /// <summary>
    /// State for a client with no user id yet; HasIdentity is false and Grace is Expired, so
    /// PremiumActive and every Has check are false.
    /// </summary>
    public static LicenseStatus NoIdentity() => new(
        HasIdentity: false,
        Plan: "none",
        Features: Array.Empty<string>(),
        Grace: GraceLevel.Expired,
        WarningAtUtc: null,
        ExpiresAtUtc: null,
        Offline: false,
        Error: null);

    /// <summary>
    /// An identified user with no license; the optional error is carried through so the caller can
    /// tell a failed check from a plain unlicensed state.
    /// </summary>
    public static LicenseStatus None(string? error = null) => new(
        HasIdentity: true,
        Plan: "none",
        Features: Array.Empty<string>(),
        Grace: GraceLevel.Expired,
        WarningAtUtc: null,
        ExpiresAtUtc: null,
        Offline: false,
        Error: error);
}
