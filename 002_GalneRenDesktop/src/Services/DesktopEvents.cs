namespace GalneRen.Desktop.Services;

/// <summary>
/// App-wide notifications between parts that do not hold each other: stored data changed (the
/// shell reloads its current section and badges), the support check changed (open support windows
/// re-check what they may show), and the privacy cover went up (views hide what they show).
/// </summary>
public static class DesktopEvents
{
    public static event Action? DataChanged;

    public static event Action? SupportAvailabilityChanged;

    public static event Action? PrivacyCoverEngaged;

    public static void RaiseDataChanged() => DataChanged?.Invoke();

    public static void RaiseSupportAvailabilityChanged() => SupportAvailabilityChanged?.Invoke();

    public static void RaisePrivacyCoverEngaged() => PrivacyCoverEngaged?.Invoke();
}
