using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GalneRen.Core.Abstractions;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Wires `galneren://connect` deep links into the client: a link that arrives at a
/// running app is handled ("Connect to Server" with the address and name prefilled and the
/// fingerprint captured), one that arrives at a cold start waits until the shell can take it.
///
/// A link MUST NOT pair a server over an OCCUPIED app: if the app shows the lock or the
/// setup, the link waits until the UI can actually take it — "Connect to Server" then
/// appears prefilled. The lock is deliberately NOT dismissed first: this is a foreign link,
/// it must never unlock the app.
/// </summary>
public static class SetupLinkHandler
{
    /// <summary>Interval between gate checks while waiting for the startup lock.</summary>
    private static readonly TimeSpan StartupLockDelay = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Holds at most one waiting link; every path that stores a link overwrites it, so only the
    /// latest waiting link survives.
    /// </summary>
    private static string? _pending;
    private static bool _ready;
    /// <summary>
    /// Set for the whole connect flow, including the startup-lock wait; a link arriving meanwhile
    /// is dropped, not queued.
    /// </summary>
    private static bool _processing;

    /// <summary>Safety valve only: if the startup lock is never passed, the link runs
    /// anyway with its normal confirmation rather than waiting forever.</summary>
    private const int MaxStartupLockChecks = 20;

    /// <summary>
    /// The unlock and setup handlers are attached once and never removed; later deferrals only
    /// replace the pending link.
    /// </summary>
    private static bool _unlockHooked;

    private enum LinkGate
    {
        Ready,
        AwaitingStartupLock,
        Blocked,
    }

    /// <summary>The single setup link among the command-line arguments, if any.</summary>
    public static string? FindLinkArgument(string[] args) => args.FirstOrDefault(a =>
        a.StartsWith("galneren://", StringComparison.OrdinalIgnoreCase));

    /// <summary>Remembers a link that arrived as a startup argument (processed once the shell is ready).</summary>
    public static void QueueStartupUri(string? rawUri)
    {
        if (!string.IsNullOrWhiteSpace(rawUri))
            _pending = rawUri;
    }

    /// <summary>Entry point for a link arriving while the app is running (any thread).</summary>
    public static void Enqueue(string? rawUri)
    {
        if (string.IsNullOrWhiteSpace(rawUri)) return;
        // Posting keeps every read and write of the ready flag and the pending link on the UI
        // thread, in the same order as MarkReady.
        Dispatcher.UIThread.Post(() =>
        {
            if (_ready) _ = ProcessAsync(rawUri);
            else _pending = rawUri;
        });
    }

    /// <summary>Called once the shell window is open — handles a cold-start link.</summary>
    public static void MarkReady()
    {
        // Post, so the shell window (activated after this returns) is the active window
        // when the link prompt chooses its owner.
        Dispatcher.UIThread.Post(() =>
        {
            // Set before the pending link is taken, so a link posted after this runs directly
            // instead of waiting in the pending slot.
            _ready = true;
            var pending = _pending;
            if (pending is null) return;
            _pending = null;
            _ = ProcessAsync(pending);
        });
    }

    /// <summary>The access rule for a link:
    /// Ready               → no app lock service, onboarding not completed, no lock required,
    ///                       no PIN, or unlocked since launch → handle now.
    /// AwaitingStartupLock → a PIN is set but not yet entered since launch; wait for it,
    ///                       bounded by <see cref="MaxStartupLockChecks"/>.
    /// Blocked             → the app is locked or the setup is shown
    ///                       → <see cref="DeferUntilUnlocked"/>.</summary>
    private static async Task<LinkGate> EvaluateGateAsync()
    {
        // The lock service is optional here; without it there is no lock to respect.
        var appLock = App.Services.GetService<DesktopAppLock>();
        if (appLock is null) return LinkGate.Ready;
        // Checked before the settings are read, so a visible lock or setup always wins over the
        // startup-lock wait.
        if (appLock.IsLocked || MainShell()?.IsSetupRequired == true)
            return LinkGate.Blocked;

        var settings = await App.Services.GetRequiredService<IDataStore>().GetSettingsAsync();
        // Without completed onboarding the lock settings are not consulted at all.
        if (!settings.OnboardingCompleted) return LinkGate.Ready;                // first run
        if (settings.AppLockEnabled || settings.ServerRequiresAppLock)
        {
            // An enabled or server-required lock only makes the link wait when a PIN exists and
            // has not been entered this launch.
            if (appLock.HasPin && !appLock.HasUnlockedSinceLaunch)
                return LinkGate.AwaitingStartupLock;
        }
        return LinkGate.Ready;
    }

    private static async Task<bool> WaitForUnlockedUiAsync(string rawUri)
    {
        var attempt = 0;
        while (true)
        {
            var gate = await EvaluateGateAsync();
            // The startup-lock wait ends after MaxStartupLockChecks delays, 20 × 400 ms ≈ 8 s, and
            // the link then goes on to its normal confirmations.
            if (gate == LinkGate.Ready
                || (gate == LinkGate.AwaitingStartupLock && attempt >= MaxStartupLockChecks))
                return true;
            // Blocked ends this flow at any attempt; the finally in ProcessAsync clears the busy
            // flag, so the resumed link can run later.
            if (gate == LinkGate.Blocked)
            {
                DeferUntilUnlocked(rawUri);
                return false;
            }
            await Task.Delay(StartupLockDelay);
            attempt++;
        }
    }

    /// <summary>Keeps the link until the lock is lifted or the setup is done — the lock
    /// itself is never dismissed by a link.</summary>
    private static void DeferUntilUnlocked(string rawUri)
    {
        _pending = rawUri;
        if (_unlockHooked) return;
        _unlockHooked = true;

        var appLock = App.Services.GetService<DesktopAppLock>();
        if (appLock is not null)
        {
            appLock.LockStateChanged += (_, _) =>
            {
                // Any lock-state change raises this event; only a change to unlocked resumes the
                // link.
                if (!appLock.IsLocked) ResumeDeferred();
            };
        }

        // With no shell yet, only the lock event can resume the link; with no lock service, only
        // the shell event can.
        var shell = MainShell();
        if (shell is not null)
        {
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ShellViewModel.IsSetupRequired) && !shell.IsSetupRequired)
                    ResumeDeferred();
            };
        }
    }

    private static void ResumeDeferred()
    {
        Dispatcher.UIThread.Post(() =>
        {
            var pending = _pending;
            // A resume before MarkReady leaves the link pending, and MarkReady then picks it up.
            if (pending is null || !_ready) return;
            _pending = null;
            _ = ProcessAsync(pending);
        });
    }

    private static ShellViewModel? MainShell()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return null;
        return desktop.MainWindow?.DataContext as ShellViewModel;
    }

    private static async Task ProcessAsync(string rawUri)
    {
        // The busy check comes before parsing, so even a link of another kind is dropped while a
        // flow runs.
        if (_processing) return;   // one connect flow at a time

        // A setup link is exactly galneren://connect — the server's other deep links
        // (approve/decline, "open the app") may reach this same handler. Anything but a
        // connect link is ignored here.
        if (!Uri.TryCreate(rawUri.Trim(), UriKind.Absolute, out var parsed)
            || !string.Equals(parsed.Scheme, "galneren", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(parsed.Host, "connect", StringComparison.OrdinalIgnoreCase))
            return;
        // With no window to own the prompts, the link is discarded, not kept.
        if (ActiveWindow() is null) return;
        _processing = true;
        try
        {
            // Until the UI can take the link, it waits.
            if (!await WaitForUnlockedUiAsync(rawUri)) return;   // queued; resumes once the UI is free
            // Read again after the wait, because the unlock or the setup may have changed which
            // window is active.
            var owner = ActiveWindow();
            if (owner is null) return;

            var (host, name, id) = GalneRen.Client.Core.SetupLink.Parse(rawUri);
            // Defense in depth: an unusable host must not even reach the consent step.
            if (string.IsNullOrWhiteSpace(host) || GalneRen.Client.Core.SetupLinkConsent.HostOf(host) is null)
            {
                await ShowMessageAsync(owner, Localizer.T("Server_Title"), Localizer.T("SetupLink_Invalid"));
                return;
            }
            var sync = App.Services.GetRequiredService<DesktopSyncService>();
            // The server state is checked before any prompt, and again after the consent, because
            // the user may connect while the dialogs are open.
            if (sync.ServerLabel is not null)
            {
                // Already connected — leave well enough alone.
                await ShowMessageAsync(owner, Localizer.T("Server_Title"), Localizer.T("Server_AlreadyConnected"));
                return;
            }

            // The security-critical sequence — host-only consent, discovery, organization-
            // specific consent — lives in the shared SetupLinkConsent.
            GalneRen.Client.Core.SetupLinkConsentResult<GalneRen.Server.Contracts.ServerInfoResponse> consent;
            try
            {
                consent = await GalneRen.Client.Core.SetupLinkConsent.RunAsync(
                    host,
                    confirmHost: h => ConfirmHostAsync(owner, h),
                    discover: sync.DiscoverAsync,
                    confirmOrganization: (h, info) => ConfirmOrganizationAsync(owner, h, info, name));
            }
            catch (Exception ex)
            {
                await ShowMessageAsync(owner, Localizer.T("Server_Title"),
                    string.Format(Localizer.T("Server_ConnectFailed"), ErrorText.For(ex)));
                return;
            }
            var url = consent.Url;

            // Declined, or connected in the meantime — nothing to do.
            if (!consent.IsConfirmed || sync.ServerLabel is not null) return;

            var vm = App.Services.GetRequiredService<ServerConnectViewModel>();
            var window = new ServerConnectWindow();
            window.DataContext = vm;
            (App.Current as App)?.TrackDialogForLock(window);
            // The prefill runs only once the window is open, with the URL and server info that the
            // consent step returned.
            window.Opened += (_, _) => vm.ApplySetupLinkAsync(url, name, id, consent.Info);
            await window.ShowDialog(owner);
            // Runs after the dialog closes, however it was closed.
            RefreshShell();
        }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, "SetupLinkHandler.Process"); }
        finally { _processing = false; }
    }

    private static Window? ActiveWindow()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return null;
        // The active window comes first so prompts sit above the dialog that has focus; then the
        // main window, then any window.
        return desktop.Windows.FirstOrDefault(w => w.IsActive) ?? desktop.MainWindow
               ?? desktop.Windows.FirstOrDefault();
    }

    private static void RefreshShell()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            && desktop.MainWindow?.DataContext is ShellViewModel shell)
            shell.RefreshSyncStatus();
    }

    /// <summary>Untrusted security decision: modal, dedicated confirm button → <c>true</c> means
    /// "talk to this host on HTTPS", nothing about approving a connection.</summary>
    private static Task<bool> ConfirmHostAsync(Window owner, string host) =>
        ConfirmAsync(owner, Localizer.T("SetupLink_HostTitle"),
            string.Format(Localizer.T("SetupLink_HostBody"), host), Localizer.T("SetupLink_CheckServer"));

    /// <summary>Connection SUCCESS: the organization FROM the server: name + unique id,
    /// the request NAME explicitly as unverified.</summary>
    private static Task<bool> ConfirmOrganizationAsync(Window owner, string host,
        GalneRen.Server.Contracts.ServerInfoResponse info, string? name)
    {
        // Organisation name and instance id come from the server's discovery response; the name
        // from the link is only appended below.
        var body = string.Format(Localizer.T("SetupLink_OrgBody"), host,
            info.OrganizationName, info.ServerInstanceId);
        if (!string.IsNullOrWhiteSpace(name))
            body += "\n\n" + string.Format(Localizer.T("SetupLink_OrgName"), name.Trim());
        return ConfirmAsync(owner, Localizer.T("SetupLink_OrgTitle"), body,
            Localizer.T("SetupLink_Connect"));
    }

    private static async Task<bool> ConfirmAsync(Window owner, string title, string message, string okText)
    {
        var dialog = new ConfirmWindow(title, message, okText, Localizer.T("Common_Cancel"));
        (App.Current as App)?.TrackDialogForLock(dialog);
        // Closing the dialog without a result yields false, which counts as declined.
        return await dialog.ShowDialog<bool>(owner);
    }

    private static async Task ShowMessageAsync(Window owner, string title, string message)
    {
        var body = new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        var ok = new Button { Content = Localizer.T("Common_Close"), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right };
        var window = new Window
        {
            Title = title, Width = 440, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, CanResize = false,
            Content = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 18, Children = { body, ok } },
        };
        ok.Click += (_, _) => window.Close();
        await window.ShowDialog(owner);
    }
}
