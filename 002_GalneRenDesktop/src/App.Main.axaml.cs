using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GalneRen.App.Services;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop;

public partial class App
{
    partial void ShowMainWindow(IClassicDesktopStyleApplicationLifetime desktop)
    {
        Services = DesktopHost.Build();
        desktop.MainWindow = CreateMainWindow(desktop);
    }

    /// <summary>
    /// The main window over the shell. On the first run (onboarding not completed) the onboarding
    /// opens over it; with a PIN set and the lock switched on, the app starts locked. The lock
    /// hides the dialogs tracked for it, and the window is covered while the app is not in front.
    /// </summary>
    internal MainWindow CreateMainWindow(IClassicDesktopStyleApplicationLifetime? desktop)
    {
        var services = Services!;
        var appLock = services.GetRequiredService<DesktopAppLock>();
        appLock.LockStateChanged += (_, _) => Dispatcher.UIThread.Post(() => CoverTrackedDialogs(appLock.IsLocked));
        var shell = services.GetRequiredService<ShellViewModel>();
        var main = new MainWindow { DataContext = shell };
        if (desktop is not null)
            new WindowFocusPrivacy(() => appLock.HasPin, () => desktop.Windows, covered => shell.IsObscured = covered).Track(main);
        main.Opened += async (_, _) =>
        {
            var state = services.GetRequiredService<AppState>();
            await state.EnsureInitializedAsync();
            ApplyTheme(state.Settings.Theme);
            if (!state.Settings.OnboardingCompleted)
            {
                var onboarding = services.GetRequiredService<OnboardingViewModel>();
                var window = new OnboardingWindow { DataContext = onboarding };
                onboarding.Finished += window.Close;
                await window.ShowDialog(main);
                await state.ReloadSettingsAsync();
            }
            else if (state.Settings.AppLockEnabled)
            {
                appLock.Lock();
            }
            // The stored language, once the onboarding has chosen it.
            Localization.Localizer.Instance.SetLanguage(Localization.Localizer.Instance.Resolve(state.Settings.UiLanguage));
            // A licence whose grace has run out asks to be validated before work goes on.
            var license = services.GetRequiredService<GalneRen.Client.Core.ILicenseService>();
            if (LicenseValidationWindow.IsLocked(await license.GetStatusAsync()))
                await DesktopDialogs.ShowAsync(new LicenseValidationWindow(license), main);
            services.GetRequiredService<GalneRen.Desktop.Services.Updates.DesktopUpdateService>().Start();
            DesktopEvents.RaiseDataChanged();
            StartReminders(services, appLock, shell, main);
            StartSync(services, main);
        };
        return main;
    }

    /// <summary>
    /// Announces due appointments and today's birthdays in the reminder window, checked once a
    /// minute; while the app is locked the window shows the neutral lines only.
    /// </summary>
    private static void StartReminders(IServiceProvider services, DesktopAppLock appLock, ShellViewModel shell, MainWindow main)
    {
        var reminders = services.GetRequiredService<DesktopReminderService>();
        var presenter = new ReminderPresenter(() => !appLock.IsLocked);
        appLock.LockStateChanged += (_, _) => Dispatcher.UIThread.Post(presenter.Refresh);
        async void Present()
        {
            try
            {
                var window = await presenter.PresentDueAsync(reminders);
                if (window is not null)
                    window.OpenRequested += () =>
                    {
                        main.Activate();
                        shell.SelectedSection = shell.Sections[0];
                    };
            }
            catch (Exception ex)
            {
                DesktopDiagnostics.Record(ex, "Reminders");
            }
        }
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        timer.Tick += (_, _) => Present();
        timer.Start();
        main.Closed += (_, _) => timer.Stop();
        Present();
    }

    /// <summary>
    /// Syncs with the server after start and then every <c>ServerSyncIntervalSeconds</c>, read
    /// anew at each turn so that an interval set by the server's policy takes effect.
    /// </summary>
    private static void StartSync(IServiceProvider services, MainWindow main)
    {
        var sync = services.GetRequiredService<DesktopSyncService>();
        var state = services.GetRequiredService<AppState>();
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(state.Settings.ServerSyncIntervalSeconds) };
        timer.Tick += (_, _) =>
        {
            timer.Interval = TimeSpan.FromSeconds(state.Settings.ServerSyncIntervalSeconds);
            _ = SyncWhenDueAsync(sync);
        };
        timer.Start();
        main.Closed += (_, _) => timer.Stop();
        _ = SyncWhenDueAsync(sync);
    }

    /// <summary>
    /// One turn of the background sync: a pass while a server is connected and signed in, skipped
    /// while the retry backoff after a failed pass is not yet due.
    /// </summary>
    internal static async Task SyncWhenDueAsync(DesktopSyncService sync)
    {
        if (sync.ServerLabel is null || !sync.IsAuthenticated || !sync.RetryBackoff.IsDue()) return;
        try
        {
            await sync.SyncNowAsync();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "Sync.Interval");
        }
    }
}
