namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// A sidebar section of the main window. The shell calls <see cref="ActivateAsync"/> whenever the
/// section is shown or its data may have changed, so it reloads from the store each time.
/// </summary>
public interface IDesktopSection
{
    Task ActivateAsync();
}
