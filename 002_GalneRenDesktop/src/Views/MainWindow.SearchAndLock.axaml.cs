/*
 * Wires the main window's search box, result list and optional PIN box to event handlers, and
 * follows shell view-model changes to focus the PIN box or update the sync status.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class MainWindow : Window

{
    /// <summary>
    /// With a null lockBox, the PIN focus step does nothing.
    /// </summary>
    private void WireSearchAndLock(TextBox box, ListBox list, TextBox? lockBox)
    {
        Opened += (_, _) => HookSearchOpen(box);
        box.KeyDown += (_, e) => OnSearchKey(e, list);
        list.Tapped += (_, _) => OpenSelected(list);
        list.DoubleTapped += (_, _) => OpenSelected(list);
        list.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
                OpenSelected(list);
        };
        // Falls die Sperre erscheint: PIN-Feld fokussieren, damit ohne Mausklick
        // getippt werden kann.
        DataContextChanged += (_, _) =>
        {
            // Any data context other than a ShellViewModel is ignored.
            if (DataContext is not ShellViewModel shell) return;
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ShellViewModel.ShowPinEntry) && shell.ShowPinEntry)
                    Dispatcher.UIThread.Post(() => lockBox?.Focus());
                else if (e.PropertyName == nameof(ShellViewModel.NeedsLogin))
                    UpdateSyncStatusCursor(shell);
            };
        };
    }
}
