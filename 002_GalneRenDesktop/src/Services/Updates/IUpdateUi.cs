namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// The UI side of the update banner: the install confirmation, posting to the UI thread and the
/// controlled shutdown before an installer runs (<see cref="DesktopUpdateUi"/> on the desktop).
/// </summary>
public interface IUpdateUi
{
    /// <summary>Asks the user to confirm the install; false when declined or no window can own
    /// the dialog.</summary>
    Task<bool> ConfirmInstallAsync(bool unsavedChanges, bool relaunchesAutomatically);

    /// <summary>Runs <paramref name="action"/> on the UI thread.</summary>
    void Post(Action action);

    /// <summary>Ends the app so the installer can replace it.</summary>
    void Shutdown();
}
