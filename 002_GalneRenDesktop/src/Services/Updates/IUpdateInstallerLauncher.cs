namespace GalneRen.Desktop.Services.Updates;

/// <summary>Whether a verified installer was handed to its platform.</summary>
public enum UpdateLaunchOutcome
{
    /// <summary>The platform took the installer; the app may shut down.</summary>
    Started,

    /// <summary>The installer could not be handed over; the app keeps running.</summary>
    Failed,
}

/// <summary>
/// Hands a downloaded, signature-verified installer to the operating system
/// (<see cref="UpdateInstallerLauncher.ForCurrentPlatform"/> picks one per platform).
/// </summary>
public interface IUpdateInstallerLauncher
{
    /// <summary>True when the platform helper starts the app again after installing.</summary>
    bool RelaunchesAutomatically { get; }

    /// <summary>Starts the installer at <paramref name="installerPath"/>, whose bytes hash to
    /// <paramref name="verifiedSha256"/>.</summary>
    UpdateLaunchOutcome Launch(string installerPath, string verifiedSha256);
}
