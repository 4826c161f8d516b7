namespace GalneRen.Desktop.Services;

/// <summary>App-wide notices between services and open windows.</summary>
public static class DesktopEvents
{
    /// <summary>Raised after the support policy or the server connection changed, so an open
    /// support window re-checks whether requests are still allowed. Raised on the calling thread.</summary>
    public static event Action? SupportAvailabilityChanged;

    public static void RaiseSupportAvailabilityChanged() => SupportAvailabilityChanged?.Invoke();
}
