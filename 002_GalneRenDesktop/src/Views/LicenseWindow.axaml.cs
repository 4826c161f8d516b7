/*
 * Connects the window to a LicenseViewModel: whenever the DataContext becomes one, the window
 * subscribes to its close request, supplies clipboard and confirmation callbacks, then calls
 * Attach. Window activation and closing are forwarded to the view model, and Escape closes the
 * window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class LicenseWindow : Window
{
    public LicenseWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not LicenseViewModel vm) return;
            vm.RequestClose += Close;
            // ??= fills only callbacks the view model does not already have, so assigned ones
            // stay.
            vm.CopyToClipboard ??= CopyAsync;
            vm.CopySensitiveToClipboard ??= CopySensitiveAsync;
            vm.Confirm ??= ConfirmAsync;
            vm.Attach();
        };
        Activated += (_, _) => (DataContext as LicenseViewModel)?.OnWindowActivated();
        Closed += (_, _) => (DataContext as LicenseViewModel)?.Detach();
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }

    private async Task<bool> ConfirmAsync(string title, string message, string okText)
    {
        var confirm = new ConfirmWindow(
            title,
            message,
            okText,
            Localizer.T("Common_Cancel"));
        (Avalonia.Application.Current as App)?.TrackDialogForLock(confirm);
        // The dialog is registered with the App before being shown modally, and its boolean result
        // is returned.
        return await confirm.ShowDialog<bool>(this);
    }

    private Task CopySensitiveAsync(string text)
    {
        var clipboard = GetTopLevel(this)?.Clipboard;
        // With no clipboard available, the returned task is already complete and nothing is
        // copied.
        return clipboard is null ? Task.CompletedTask : DesktopSensitiveClipboard.CopyAsync(clipboard, text);
    }

    private Task CopyAsync(string text)
    {
        var clipboard = GetTopLevel(this)?.Clipboard;
        return clipboard is null ? Task.CompletedTask : clipboard.SetTextAsync(text);
    }
}
