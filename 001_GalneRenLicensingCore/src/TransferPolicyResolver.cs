/*
 * Maps each license source to the policy that governs moving its ownership, and derives two
 * yes-or-no checks from that one mapping.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// Maps a license source to its transfer/ownership policy. Stripe and RevenueCat licenses are
/// permanently bound.
/// </summary>
public static class TransferPolicyResolver
{
    public static TransferPolicy For(LicenseSourceKind kind)
    {
        // Google Play moves between users, admin and promotional grants are revocable,
        // organization seats are reassignable, and family licenses are shared. Apple App Store is
        // also bound. Any other value, including an undefined cast number, falls back to permanent
        // binding.
        return kind switch
        {
            LicenseSourceKind.Stripe => TransferPolicy.PermanentUserBinding,
            LicenseSourceKind.RevenueCatWeb => TransferPolicy.PermanentUserBinding,
            LicenseSourceKind.GooglePlay => TransferPolicy.UserToUserTransferable,
            LicenseSourceKind.AdminGrant => TransferPolicy.Revocable,
            LicenseSourceKind.Organization => TransferPolicy.OrganizationReassignable,
            LicenseSourceKind.Promotional => TransferPolicy.Revocable,
            LicenseSourceKind.AppleAppStore => TransferPolicy.PermanentUserBinding,
            LicenseSourceKind.Family => TransferPolicy.FamilyShared,
            _ => TransferPolicy.PermanentUserBinding,
        };
    }

    public static bool IsUserToUserTransferable(LicenseSourceKind kind)
    {
        return For(kind) == TransferPolicy.UserToUserTransferable;
    }

    /// <summary>
    /// Because of the fallback, an unrecognized kind also reports true here.
    /// </summary>
    public static bool IsPermanentlyBound(LicenseSourceKind kind)
    {
        return For(kind) == TransferPolicy.PermanentUserBinding;
    }
}
