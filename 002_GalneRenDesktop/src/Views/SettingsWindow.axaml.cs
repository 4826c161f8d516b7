/*
 * Guards the settings window against losing unsaved edits: closing with a dirty view model is
 * cancelled, a modal discard prompt is shown, and the window closes only after confirmation.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// Set just before the second Close call so that pass skips the prompt instead of looping.
    /// </summary>
    private bool _confirmedClose;

    public SettingsWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        Closing += OnClosing;
    }

    private async void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_confirmedClose) return;
        if (DataContext is not SettingsViewModel vm || !vm.IsDirty) return;
        // Must be cancelled before the await, because the close proceeds once the handler yields.
        e.Cancel = true;
        var confirmed = await new ConfirmWindow(
            Localizer.T("Confirm_DiscardTitle"),
            Localizer.T("Confirm_DiscardBody"),
            Localizer.T("Confirm_Discard"),
            Localizer.T("Common_Back")).ShowDialog<bool>(this);
        if (confirmed)
        {
            _confirmedClose = true;
            Close();
        }
    }
}
