namespace GalneRen.Core.Security;

/// <summary>The app-lock gate's answer for what is on screen.</summary>
public enum AppLockGateState
{
    /// <summary>Content is accessible.</summary>
    None,

    /// <summary>The local lock is engaged; show the lock screen.</summary>
    Locked,

    /// <summary>
    /// The server requires app-lock but this device has none (or has it switched off): granting
    /// access would leave <c>Lock-Signal</c> compliance unachievable, so access is blocked until
    /// the lock is set up.
    /// </summary>
    SetupRequired
}

/// <summary>
/// The single guard every API call is collapsed through. It exists so the
/// tri-state lives in one place and Core tests can cover the combinations a device is actually
/// in, without standing up a MAUI front-end.
/// </summary>
public static class AppLockGate
{
    /// <summary>
    /// Evaluates whether content may be shown.
    /// </summary>
    /// <param name="serverRequiresAppLock">Whether the server requires app-lock.</param>
    /// <param name="localLockEnabled">The member's <c>AppLockEnabled</c> preference.</param>
    /// <param name="hasPin">Whether a PIN hash is stored on this device.</param>
    /// <param name="biometricAvailable">Whether the member has biometrics switched on and enrolled.</param>
    /// <param name="isLocked">Whether the guard currently holds the member out.</param>
    public static AppLockGateState Evaluate(
        bool serverRequiresAppLock,
        bool localLockEnabled,
        bool hasPin,
        bool biometricAvailable,
        bool isLocked)
    {
        var hasUnlockMethod = hasPin || biometricAvailable;

        // Locked is checked first, so a device that can be unlocked shows the lock screen even
        // when the server's requirement is not yet met. With no PIN and no biometrics, isLocked is
        // ignored, because the member could never get past it.
        if (hasUnlockMethod && isLocked)
        {
            return AppLockGateState.Locked;
        }

        // The server requires a lock that this device cannot enforce yet.
        var localLockReady = localLockEnabled && hasUnlockMethod;
        // Example: server requires the lock, the preference is on, but no PIN or biometrics exist,
        // so the result is SetupRequired. Preference off with a PIN stored gives the same result.
        if (serverRequiresAppLock && !localLockReady)
        {
            return AppLockGateState.SetupRequired;
        }

        // Reached when the server does not require the lock, or the local lock is ready and not
        // currently engaged.
        return AppLockGateState.None;
    }
}
