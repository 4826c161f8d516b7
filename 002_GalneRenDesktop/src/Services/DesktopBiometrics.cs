namespace GalneRen.Desktop.Services;

/// <summary>
/// Unlocking with the device's fingerprint or face check. This build is wired to no platform
/// biometric service (the Linux desktop offers none to applications), so biometrics are reported
/// unavailable and an attempt never succeeds: the PIN stays the way in.
/// </summary>
public static class DesktopBiometrics
{
    public static bool IsAvailable() => false;

    /// <summary>The platform's name for its biometric check, shown beside the option.</summary>
    public static string Label => OperatingSystem.IsMacOS() ? "Touch ID" : OperatingSystem.IsWindows() ? "Windows Hello" : "";

    public static Task<bool> AuthenticateAsync(string reason) => Task.FromResult(false);
}
