using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Licensing;
using GalneRen.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Views;

/// <summary>
/// The windows the main window opens from its menu and from the shell's requests (sign-in from
/// the sync status, PIN setup from the lock screen).
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>The search hits are drawn by the compiled item template (a tag with the kind, title and second line).</summary>
    private static IDataTemplate SearchResultTemplate { get; } =
        new FuncDataTemplate<SearchResultRow>((_, _) => (Control)RowTemplates.BuildSearchResultRow(null!), supportsRecycling: true);

    /// <summary>
    /// Read at each use. The null-forgiving operator assumes the container is built before any menu
    /// item or shell request can fire.
    /// </summary>
    private static IServiceProvider Services => App.Services!;

    /// <summary>Hooks the shell's requests once a shell is the DataContext.</summary>
    private void HookShellRequests()
    {
        // Returns without hooking when the data context is not a shell. Each call adds the
        // handlers again, so this must run once per shell or every request opens its dialog more
        // than once.
        if (DataContext is not ShellViewModel shell) return;
        // The task is discarded because the event is a plain callback that cannot await.
        shell.LoginRequested += () => _ = OpenServerConnectAsync();
        shell.PinSetupRequested += () => _ = OpenPinChangeAsync();
    }

    private async void OnOpenSettings(object? sender, RoutedEventArgs e)
    {
        var vm = Services.GetRequiredService<SettingsViewModel>();
        // Loaded before the window opens, so the dialog never shows values that are not filled in
        // yet.
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new SettingsWindow { DataContext = vm }, this);
    }

    private async void OnOpenPinChange(object? sender, RoutedEventArgs e) => await OpenPinChangeAsync();

    /// <summary>
    /// After the dialog closes the sync status is refreshed, because a PIN change or sign-in can
    /// change it. Nothing is refreshed when the data context is not a shell.
    /// </summary>
    private async Task OpenPinChangeAsync()
    {
        var vm = Services.GetRequiredService<PinChangeViewModel>();
        await DesktopDialogs.ShowAsync(new PinChangeWindow { DataContext = vm }, this);
        (DataContext as ShellViewModel)?.RefreshSyncStatus();
    }

    private async void OnOpenServerConnect(object? sender, RoutedEventArgs e) => await OpenServerConnectAsync();

    private async Task OpenServerConnectAsync()
    {
        var vm = Services.GetRequiredService<ServerConnectViewModel>();
        await DesktopDialogs.ShowAsync(new ServerConnectWindow { DataContext = vm }, this);
        (DataContext as ShellViewModel)?.RefreshSyncStatus();
    }

    private async void OnOpenLicense(object? sender, RoutedEventArgs e) => await DesktopLicenseWindows.ShowAsync(this);

    private async void OnOpenDataRoom(object? sender, RoutedEventArgs e)
    {
        var room = Services.GetRequiredService<DesktopDataRoom>();
        var appLock = Services.GetRequiredService<DesktopAppLock>();
        // The save callback reads the whole temporary file into memory and reports success when
        // the saver returns a non-null result. The access gate is true only while the app lock is
        // open.
        var vm = new DataRoomViewModel(
            room.Client,
            room.Offline,
            Path.Combine(Path.GetTempPath(), "galneren-dataroom"),
            DesktopFiles.Open,
            async (file, name) => await DesktopFileSaver.SaveAsync(await File.ReadAllBytesAsync(file), name) is not null,
            () => !appLock.IsLocked,
            () => DateTimeOffset.Now);
        var window = new DataRoomWindow { DataContext = vm };
        // Closing the window cancels the view model's work, including the load started below that
        // is not awaited.
        window.Closed += (_, _) => vm.Cancel();
        // Not awaited, so the window appears at once and fills in while loading.
        _ = vm.LoadAsync();
        await DesktopDialogs.ShowAsync(window, this);
    }

    private async void OnOpenBirthdays(object? sender, RoutedEventArgs e)
    {
        var vm = new BirthdaysViewModel(Services.GetRequiredService<Core.Abstractions.IDataStore>(),
            Services.GetRequiredService<Core.Abstractions.IClock>());
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new BirthdaysWindow { DataContext = vm }, this);
    }

    private async void OnOpenContactCard(object? sender, RoutedEventArgs e)
    {
        var vm = Services.GetRequiredService<ContactCardViewModel>();
        await vm.LoadAsync();
        // The own card is kept only under a licence; without one the upsell shows instead.
        if (!vm.IsLicensed)
        {
            await DesktopProGate.ShowAsync(Client.Core.ProFeature.ContactCards);
            return;
        }
        await DesktopDialogs.ShowAsync(new ContactCardWindow { DataContext = vm }, this);
    }

    private async void OnOpenSupport(object? sender, RoutedEventArgs e)
    {
        var vm = Services.GetRequiredService<SupportViewModel>();
        // EnsureAllowed decides whether the window opens. When it returns false, nothing is shown
        // here.
        if (!vm.EnsureAllowed()) return;
        await DesktopDialogs.ShowAsync(new SupportWindow { DataContext = vm }, this);
    }

    private async void OnOpenAbout(object? sender, RoutedEventArgs e) =>
        await DesktopDialogs.ShowAsync(new AboutWindow(), this);
}
