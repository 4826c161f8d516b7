using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Checks active entitlements for client-side feature gating.
/// </summary>
public sealed class FeatureGate : IFeatureGate
{
    private readonly ILicenseService _licenseService;

    /// <summary>Creates a gate reading from the given service.</summary>
    public FeatureGate(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    /// <inheritdoc />
    public bool IsEnabled(LicenseFeature feature) => _licenseService.Current.Has(feature);
}
