using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using GalneRen.Core.Domain;

namespace GalneRen.Desktop;

public partial class App : Application
{
    /// <summary>The app's services; null until the framework has started the app.</summary>
    public static IServiceProvider? Services { get; internal set; }

    /// <summary>Dialogs open over the windows, and those the app lock hid with the window they belong to.</summary>
    private readonly List<Window> _lockTracked = [];
    private readonly List<(Window Dialog, Window? Owner)> _hiddenByLock = [];

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            ShowMainWindow(desktop);
            desktop.MainWindow ??= new Window { Title = "GalneRen" };
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Builds the services and shows the main window over the shell (App.Main.axaml.cs).</summary>
    partial void ShowMainWindow(IClassicDesktopStyleApplicationLifetime desktop);

    /// <summary>Switches the running app to the light, dark or system theme.</summary>
    public static void ApplyTheme(AppTheme theme)
    {
        if (Current is null) return;
        Current.RequestedThemeVariant = theme switch
        {
            AppTheme.Light => ThemeVariant.Light,
            AppTheme.Dark => ThemeVariant.Dark,
            _ => ThemeVariant.Default,
        };
    }

    /// <summary>
    /// Registers a dialog with the app lock: while the lock is engaged the dialog is hidden, so
    /// nothing it shows stays readable and the lock screen of the main window takes the input;
    /// after unlocking it is shown again over its owner.
    /// </summary>
    public void TrackDialogForLock(Window dialog)
    {
        if (_lockTracked.Contains(dialog)) return;
        _lockTracked.Add(dialog);
        dialog.Closed += (_, _) => _lockTracked.Remove(dialog);
    }

    /// <summary>Hides every open tracked dialog when <paramref name="locked"/>; shows those again when not.</summary>
    private void CoverTrackedDialogs(bool locked)
    {
        if (locked)
        {
            foreach (var dialog in _lockTracked.Where(d => d.IsVisible).ToList())
            {
                _hiddenByLock.Add((dialog, dialog.Owner as Window));
                dialog.Hide();
            }
            return;
        }

        foreach (var (dialog, owner) in _hiddenByLock)
        {
            if (!_lockTracked.Contains(dialog)) continue;
            if (owner is { IsVisible: true }) dialog.Show(owner);
            else dialog.Show();
        }
        _hiddenByLock.Clear();
    }
}
