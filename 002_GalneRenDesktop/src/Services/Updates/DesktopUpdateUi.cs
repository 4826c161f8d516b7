/*
 * Implements the update panel's UI hooks for the Avalonia desktop app. It shows a modal install
 * confirmation owned by the active window, runs actions on the UI thread, and ends the classic
 * desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.Services.Updates;

/// UI adapter for the shared update panel: modal owner selection, the consequence
/// confirmation, `Dispatcher.UIThread` marshalling and a controlled shutdown.
public sealed class DesktopUpdateUi : IUpdateUi
{
    public async Task<bool> ConfirmInstallAsync(bool unsavedChanges, bool relaunchesAutomatically)
    {
        // With no window to own the modal, the install counts as declined and no dialog is shown.
        if (DesktopDialogs.ActiveOwner() is not { } owner)
        {
            return false;
        }

        // The message has zero, one or two localized paragraphs joined by a blank line. If the app
        // relaunches itself and nothing is unsaved, the message is empty.
        var lines = new List<string>();
        if (!relaunchesAutomatically)
        {
            lines.Add(Localizer.T("Update_ConfirmManual"));
        }
        if (unsavedChanges)
        {
            lines.Add(Localizer.T("Update_ConfirmUnsaved"));
        }

        var confirm = new ConfirmWindow(
            Localizer.T("Update_ConfirmTitle"),
            string.Join("\n\n", lines),
            Localizer.T("Update_ConfirmInstall"),
            Localizer.T("Common_Cancel"),
            unsavedChanges);
        (Application.Current as App)?.TrackDialogForLock(confirm);
        return await confirm.ShowDialog<bool>(owner);
    }

    public void Post(Action action)
    {
        // On the UI thread the action runs synchronously before Post returns; from any other
        // thread it is only queued.
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return;
        }
        Dispatcher.UIThread.Post(action);
    }

    public void Shutdown()
    {
        // Under any other application lifetime, Shutdown does nothing.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            lifetime.Shutdown();
        }
    }
}
