/*
 * Routes the main window's keyboard and pointer input to commands on the ShellViewModel held in
 * DataContext. Every handler reads DataContext when the event fires, so handlers attached in the
 * constructor keep working after the view model changes. A window-level tunneling key handler
 * opens and closes search. The search box and results list share arrow and Enter handling to move
 * the selection and open a result. Enter in lock-screen fields runs unlock or PIN commands, and
 * the sync badge starts login while signed out.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        var box = this.FindControl<TextBox>("SearchBox");
        var list = this.FindControl<ListBox>("ResultsList");

        // HookSearchOpen returns early without a ShellViewModel, so when none is set yet,
        // subscribing is put off until DataContextChanged.
        if (DataContext is null)
            DataContextChanged += (_, _) => HookSearchOpen(box);

        HookSearchOpen(box);
        DataContextChanged += (_, _) => HookShellRequests();
        if (box is not null)
            box.KeyDown += (_, e) => OnSearchKey(e, list);
        if (list is not null)
        {
            list.ItemTemplate = SearchResultTemplate;
            list.Tapped += (_, _) => OpenSelected(list);
            list.DoubleTapped += (_, _) => OpenSelected(list);
            list.KeyDown += (_, e) => OnSearchKey(e, list);
        }

        // Tunnel routing lets the window see the key before a focused TextBox does, so the search
        // shortcut works even while typing in a field.
        AddHandler(KeyDownEvent, OnWindowKeyDown, RoutingStrategies.Tunnel);

        // Sperr-Screen: Enter im PIN-Feld = Entsperren (Parität zum Password-
        // Feld).
        var lockBox = this.FindControl<TextBox>("LockPinBox");
        if (lockBox is not null)
            lockBox.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter && DataContext is ShellViewModel s)
                {
                    s.LockVm.UnlockCommand.Execute(null);
                    e.Handled = true;
                }
            };

        // Gleiche Enter-Abkürzungen für den Cloud-Anmelde-Pfad
        // im Sperr-Screen (Anmelden / Neue-PIN-Bestätigung).
        HookLockEnter("LockCredentialPasswordBox",
            s => s.LockVm.CredentialUnlockCommand);
        HookLockEnter("LockCredentialMfaBox",
            s => s.LockVm.CredentialUnlockCommand);
        HookLockEnter("LockNewPinConfirmBox", s => s.LockVm.SetNewPinCommand);

        // Klick aufs Synchron-Badge öffnet im Abgemeldet-Zustand den
        // Anmelden-Screen.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is ShellViewModel s)
                UpdateSyncStatusCursor(s);
        };
        // Both elements react to a press, but login runs only while NeedsLogin is true;
        // UpdateSyncStatusCursor shows a hand cursor for the same case.
        foreach (var name in new[] { "SyncStatusRow", "SyncStatusDot" })
        {
            var el = this.FindControl<Control>(name);
            if (el is not null)
                el.PointerPressed += (_, _) =>
                {
                    if (DataContext is ShellViewModel s && s.NeedsLogin)
                        s.LoginCommand.Execute(null);
                };
        }
    }

    /// <summary>
    /// The delegate picks the command at key-press time, so it always uses the current view model.
    /// </summary>
    private void HookLockEnter(string boxName, System.Func<ShellViewModel, System.Windows.Input.ICommand> command)
    {
        var box = this.FindControl<TextBox>(boxName);
        if (box is null) return;
        box.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter && DataContext is ShellViewModel s)
            {
                command(s).Execute(null);
                e.Handled = true;
            }
        };
    }

    private void UpdateSyncStatusCursor(ShellViewModel shell)
    {
        foreach (var name in new[] { "SyncStatusRow", "SyncStatusDot" })
        {
            var el = this.FindControl<Control>(name);
            if (el is not null)
                el.Cursor = new Cursor(shell.NeedsLogin
                    ? StandardCursorType.Hand
                    : StandardCursorType.Arrow);
        }
    }

    private void HookSearchOpen(TextBox? box)
    {
        if (DataContext is not ShellViewModel shell) return;
        // Focus is posted to the UI dispatcher, which queues it to run after the current
        // property-change notification.
        shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ShellViewModel.SearchOpen) && shell.SearchOpen)
                Avalonia.Threading.Dispatcher.UIThread.Post(() => box?.Focus());
        };
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        // Cmd+F / Cmd+P (macOS) bzw. Ctrl+F / Ctrl+P (sonst).
        var primary = System.OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;
        // Modifiers are compared for equality, so Ctrl+Shift+F does not match.
        if (e.KeyModifiers == primary && (e.Key == Key.F || e.Key == Key.P))
        {
            if (DataContext is ShellViewModel s)
            {
                s.OpenSearchCommand.Execute(null);
                e.Handled = true;
            }
        }
        else if (e.Key == Key.Escape)
        {
            if (DataContext is ShellViewModel s && s.SearchOpen)
            {
                s.CloseSearchCommand.Execute(null);
                e.Handled = true;
            }
        }
    }

    private void OnSearchKey(KeyEventArgs e, ListBox? list)
    {
        if (list is null || DataContext is not ShellViewModel s) return;
        if (e.Key == Key.Down)
        {
            // With 3 items at index 2, Min(3, 2) keeps 2. With no selection (-1), Down selects 0.
            // With an empty list, the result is -1.
            list.SelectedIndex = System.Math.Min(list.SelectedIndex + 1, list.ItemCount - 1);
            e.Handled = true;
        }
        else if (e.Key == Key.Up)
        {
            // Max clamps at 0, so Up from no selection (-1) also selects the first item.
            list.SelectedIndex = System.Math.Max(list.SelectedIndex - 1, 0);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter)
        {
            // Enter with nothing selected opens the first result, if there is one.
            if (list.SelectedIndex < 0 && list.ItemCount > 0)
                list.SelectedIndex = 0;
            OpenSelected(list);
            e.Handled = true;
        }
    }

    private void OpenSelected(ListBox list)
    {
        if (DataContext is not ShellViewModel s) return;
        // Only SearchResultRow items are opened; any other item, or no selection, does nothing.
        if (list.SelectedItem is SearchResultRow row)
            s.OpenResultCommand.Execute(row);
    }
}
