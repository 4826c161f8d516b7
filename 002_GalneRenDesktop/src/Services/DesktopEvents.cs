namespace GalneRen.Desktop.Services;

/// <summary>App-wide notices between services and open windows.</summary>
public static class DesktopEvents
{
    /// <summary>Raised after the support policy or the server connection changed, so an open
    /// support window re-checks whether requests are still allowed. Raised on the calling thread.</summary>
    public static event Action? SupportAvailabilityChanged;

    public static void RaiseSupportAvailabilityChanged() => SupportAvailabilityChanged?.Invoke();

    /// <summary>Raised after stored data changed (an editor saved, a sync pulled), so the shell
    /// reloads its current section and badges. Raised on the calling thread.</summary>
    public static event Action? DataChanged;

    public static void RaiseDataChanged() => DataChanged?.Invoke();

    /// <summary>Raised when the lock or privacy cover goes up, so views hide what they show.</summary>
    public static event Action? PrivacyCoverEngaged;

    public static void RaisePrivacyCoverEngaged() => PrivacyCoverEngaged?.Invoke();
}
