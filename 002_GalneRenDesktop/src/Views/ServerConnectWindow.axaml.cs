/*
 * Binds the server-connect window to its ServerConnectViewModel, which is loaded when attached,
 * can close the window, and has browser sign-in cancelled on close. Enter in a text box runs that
 * box's command, and opening focuses the first visible box.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

public partial class ServerConnectWindow : Window
{
    public ServerConnectWindow()
    {
        Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is ViewModels.ServerConnectViewModel vm)
            {
                vm.Load();
                vm.RequestClose += Close;
                // Any close, including one the view model requests, runs the browser sign-in
                // cancel command.
                Closed += (_, _) => vm.CancelBrowserSignInCommand.Execute(null);
            }
        };
        OnEnter("ServerUrlBox", vm => vm.ConnectServerCommand);
        OnEnter("EmailBox", vm => vm.ServerLoginCommand);
        OnEnter("PasswordBox", vm => vm.ServerLoginCommand);
        TabNavigation.Enable(this);
        // Posting defers focusing until the Opened handling has finished.
        Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(FocusFirst);
    }

    private void FocusFirst()
    {
        FirstFocusable("ServerUrlBox", "EmailBox", "PasswordBox")?.Focus();
    }

    private TextBox FirstFocusable(params string[] names)
    {
        foreach (var n in names)
        {
            var c = this.FindControl<TextBox>(n);
            // IsEffectivelyVisible also rejects boxes with hidden ancestors; if none qualifies,
            // the null result makes FocusFirst do nothing.
            if (c != null && c.IsVisible && c.IsEffectivelyVisible) return c;
        }
        return null;
    }

    private void OnEnter(string name, System.Func<ViewModels.ServerConnectViewModel,
        System.Windows.Input.ICommand> pick)
    {
        var box = this.FindControl<TextBox>(name);
        // A box absent from the loaded markup simply gets no Enter handler.
        if (box == null) return;
        box.KeyDown += (_, e) =>
        {
            if (e.Key != Avalonia.Input.Key.Enter && e.Key != Avalonia.Input.Key.Return) return;
            if (DataContext is ViewModels.ServerConnectViewModel vm)
            {
                var cmd = pick(vm);
                if (cmd.CanExecute(null)) cmd.Execute(null);
                // Enter is consumed even when the command cannot execute.
                e.Handled = true;
            }
        };
    }
}
