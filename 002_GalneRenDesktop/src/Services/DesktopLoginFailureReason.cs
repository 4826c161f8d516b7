namespace GalneRen.Desktop.Services;

/// <summary>Why the last sign-in at the organisation server failed (<see cref="DesktopServerAuth.LastFailureReason"/>).</summary>
public enum DesktopLoginFailureReason
{
    /// <summary>No failure recorded.</summary>
    None,

    /// <summary>A failure the server did not explain.</summary>
    Unknown,

    /// <summary>E-mail, password or second factor were not accepted.</summary>
    InvalidCredentials,

    /// <summary>The browser sign-in could not be started or completed.</summary>
    BrowserFailed,

    /// <summary>The browser sign-in was cancelled.</summary>
    BrowserCancelled,

    /// <summary>The browser sign-in did not finish in time.</summary>
    BrowserTimedOut,

    /// <summary>The server refused this device.</summary>
    DeviceDenied,

    /// <summary>The server removed this device.</summary>
    DeviceRemoved,

    /// <summary>The device still waits for approval.</summary>
    DevicePending,

    /// <summary>The OS secret store could not keep the tokens.</summary>
    KeychainUnavailable,
}
