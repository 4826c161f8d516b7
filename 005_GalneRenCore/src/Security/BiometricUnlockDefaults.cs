using GalneRen.Core.Domain;

namespace GalneRen.Core.Security;

/// <summary>
/// Defaults for optional biometric unlock. New PIN creation opts it in automatically; after a later
/// password unlock it may be offered as long as the user has not recorded a choice yet.
/// </summary>
public static class BiometricUnlockDefaults
{
    /// <summary>New passwords automatically enable password + biometric unlock.</summary>
    public static void EnableForNewPin(WorkspaceSettings settings)
    {
        // Marking the choice as recorded stops ShouldOfferAfterPinUnlock from offering biometrics
        // again later.
        settings.BiometricUnlockEnabled = true;
        settings.BiometricChoiceRecorded = true;
    }

    /// <summary>Records the user's choice.</summary>
    public static void RecordUserChoice(WorkspaceSettings settings, bool enabled)
    {
        settings.BiometricUnlockEnabled = enabled;
        // Recorded even when disabled, so a declined offer is not shown again.
        settings.BiometricChoiceRecorded = true;
    }

    /// <summary>
    /// Call after a successful password unlock. Offers biometric unlock only when a PIN exists,
    /// biometrics are available, it is not enabled yet and no choice has been recorded.
    /// </summary>
    public static bool ShouldOfferAfterPinUnlock(WorkspaceSettings settings, bool hasPin, bool biometricAvailable) =>
        hasPin && biometricAvailable
        && !settings.BiometricUnlockEnabled
        && !settings.BiometricChoiceRecorded;
}
