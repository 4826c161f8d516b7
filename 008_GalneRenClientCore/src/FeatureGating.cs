/*
 * Defines the organization license slot name and a per-feature enablement check.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public static class LicenseSlots
{
    public const string Organization = "org";
}

public interface IFeatureGate
{
    bool IsEnabled(LicenseFeature feature);
}
