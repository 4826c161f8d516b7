using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Shows the editor and picker windows modally over the window the user is working in, and
/// registers each with the app lock so a lock covers it too.
/// </summary>
public static class DesktopDialogs
{
    /// <summary>
    /// The window a new dialog belongs to: the active window other than <paramref name="dialog"/>,
    /// else the main window; null while no window is shown.
    /// </summary>
    public static Window? ActiveOwner(Window? dialog = null)
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return null;
        }

        return desktop.Windows.LastOrDefault(w => w.IsActive && w.IsVisible && w != dialog)
               ?? (desktop.MainWindow is { IsVisible: true } main && main != dialog ? main : null);
    }

    /// <summary>
    /// Shows <paramref name="dialog"/> modally over <paramref name="owner"/> (or the active window)
    /// and completes when it closes. Without any window to own it, it opens on its own.
    /// </summary>
    public static async Task ShowAsync(Window dialog, Window? owner = null)
    {
        (Application.Current as App)?.TrackDialogForLock(dialog);
        owner ??= ActiveOwner(dialog);
        if (owner is null)
        {
            var closed = new TaskCompletionSource();
            dialog.Closed += (_, _) => closed.TrySetResult();
            dialog.Show();
            await closed.Task;
            return;
        }

        await dialog.ShowDialog(owner);
    }
}
