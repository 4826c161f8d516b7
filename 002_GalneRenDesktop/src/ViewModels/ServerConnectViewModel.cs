using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// View model for the server page: connect to a server, log in, and
/// sync. Shows the authentication state and its failure explicitly.
/// </summary>
/// <remarks>
/// Holds one <see cref="IServerConnectSession"/>; connect, login and sync run through it.
/// </remarks>
public sealed partial class ServerConnectViewModel(IServerConnectSession sync) : ViewModelBase
{
    private readonly IServerConnectSession _sync = sync;
    private CancellationTokenSource? _browserSignIn;

    [ObservableProperty] private string _serverUrl = "";
    [ObservableProperty] private string _loginEmail = "";
    [ObservableProperty] private string _loginPassword = "";
    [ObservableProperty] private string _mfaCode = "";
    [ObservableProperty] private bool _mfaRequired;

    [ObservableProperty] private bool _isConnected;
    [ObservableProperty] private bool _isAuthenticated;
    [ObservableProperty] private string _serverStatus = "";

    /// <summary>Set while one of the server actions is running.</summary>
    [ObservableProperty] private bool _serverBusy;

    /// <summary>Whether the connected server offers a single-sign-on sign-in.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SsoOptionalVisible))]
    private bool _ssoAvailable;

    /// <summary>Whether SSO is the only way to sign in here (no password form).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SsoOptionalVisible))]
    [NotifyPropertyChangedFor(nameof(CredentialFormVisible))]
    private bool _ssoEnforced;

    /// <summary>Label of the SSO sign-in button.</summary>
    [ObservableProperty] private string _ssoButtonText = "";

    /// <summary>The SSO button is shown only when SSO is offered but not enforced.</summary>
    public bool SsoOptionalVisible => SsoAvailable && !SsoEnforced;

    /// <summary>The email/password form is hidden when SSO is enforced.</summary>
    public bool CredentialFormVisible => !SsoEnforced;

    /// <summary>Replacing the server is offered only before any sync happens on it.</summary>
    [ObservableProperty] private bool _canChangeServer;

    /// <summary>
    /// Whether a browser sign-in is waiting.
    /// </summary>
    [ObservableProperty] private bool _browserSignInPending;

    [ObservableProperty] private string _connectedServerText = "";

    [ObservableProperty] private string _signedInText = "";

    /// <summary>Asks the view to close the window.</summary>
    public event Action? RequestClose;

    /// <summary>Reads the current connection state once when the page opens.</summary>
    public void Load()
    {
        // A connection is assumed exactly when the session has a server label.
        IsConnected = _sync.ServerLabel is not null;
        IsAuthenticated = _sync.IsAuthenticated;
        ConnectedServerText = _sync.ServerLabel is { } s ? string.Format(Localizer.T("Server_ConnectedTo"), s) : "";
        // Without a label, the generic signed-in text is used.
        SignedInText = _sync.ServerLabel is { } l ? string.Format(Localizer.T("Server_SignedIn"), l) : Localizer.T("Server_Authenticated");
        ServerStatus = IsConnected
            ? (IsAuthenticated
                ? string.Format(Localizer.T("Server_ConnectedTo"), _sync.ServerLabel)
                : string.Format(Localizer.T("Server_NotLoggedIn"), _sync.ServerLabel))
            : Localizer.T("Server_NoConnection");

        RefreshChangeServer();

        // The SSO lookup is started and not awaited, and only when a password or SSO sign-in is
        // still possible. In every other case, stale SSO options are cleared.
        if (IsConnected && !IsAuthenticated) _ = RefreshSsoAsync();
        else ApplySso(null);
    }

    /// <summary>
    /// Shows the change-server action only while a connection exists, no login is
    /// active and the session allows the change.
    /// </summary>
    private void RefreshChangeServer()
        => CanChangeServer = IsConnected && !IsAuthenticated && _sync.CanChangeServer;

    /// <summary>
    /// Applies one SSO sign-in option (or none) to the page.
    /// </summary>
    public void ApplySso(SsoSignInOption? option)
    {
        SsoAvailable = option is not null;
        SsoEnforced = option is not null && option.Enforced;
        // An enforced SSO sign-in hides any pending MFA prompt, because the password form is gone.
        if (SsoEnforced) MfaRequired = false;
        // With no option, the label is empty. With an option, the label is built from the plain or
        // named button text.
        SsoButtonText = option?.Label(Localizer.T("Server_OrganizationButton"),
            Localizer.T("Server_OrganizationButtonNamed")) ?? "";
    }

    /// <summary>
    /// Reads whether the connected server offers single sign-on.
    /// </summary>
    public async Task RefreshSsoAsync() => ApplySso(await _sync.GetSsoSignInOptionAsync());

    [RelayCommand]
    private async Task ConnectServer()
    {
        // Connecting to a different server first requires ChangeServer.
        if (IsConnected)
        {
            ServerStatus = Localizer.T("Server_AlreadyConnected");
            return;
        }
        // A blank or whitespace-only address never reaches the session.
        if (string.IsNullOrWhiteSpace(ServerUrl))
        {
            ServerStatus = Localizer.T("Server_EnterAddress");
            return;
        }

        ServerBusy = true;
        ServerStatus = Localizer.T("Server_Connecting");
        try
        {
            var name = await _sync.ConnectAsync(ServerUrl);
            IsConnected = true;
            ConnectedServerText = string.Format(Localizer.T("Server_ConnectedTo"), name);
            ServerStatus = string.Format(Localizer.T("Server_ConnectedLogin"), name);
            RefreshChangeServer();
            // This runs inside the try. If the SSO lookup fails, the page shows a connect failure
            // even though IsConnected is already true.
            await RefreshSsoAsync();
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_ConnectFailed"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    /// <summary>
    /// Connects and claims a one-time setup link: the URL is the organization's
    /// server, the optional professional name is saved and the link id redeems
    /// the login. An organization enforcing SSO signs in through the browser
    /// instead. Failures show inline like any connect problem.
    /// </summary>
    public async Task ApplySetupLinkAsync(string url, string? name, string? id,
        ServerInfoResponse confirmedServer)
    {
        ArgumentNullException.ThrowIfNull(confirmedServer);
        if (IsConnected)
        {
            ServerStatus = Localizer.T("Server_AlreadyConnected");
            return;
        }

        ServerUrl = url.Trim();
        ServerBusy = true;
        ServerStatus = Localizer.T("Server_Connecting");
        try
        {
            // The server info was already confirmed by the caller, so it is saved directly instead
            // of being fetched again. SSO state must be applied before the SsoEnforced check
            // further down.
            var connectedName = await _sync.SaveOrganizationServerAsync(
                ServerUrl,
                confirmedServer);
            ApplySso(SsoSignInOption.From(confirmedServer));
            IsConnected = true;
            ConnectedServerText = string.Format(Localizer.T("Server_ConnectedTo"), connectedName);
            ServerStatus = string.Format(Localizer.T("Server_ConnectedLogin"), connectedName);
            RefreshChangeServer();
            if (!string.IsNullOrWhiteSpace(name))
                await _sync.SaveProfessionalNameAsync(name.Trim());
            // Without a link id, the page ends up connected but not signed in, and the user logs
            // in by hand.
            if (string.IsNullOrWhiteSpace(id)) return;

            // An SSO-enforced organization signs in through the browser instead.
            if (SsoEnforced)
            {
                // This command and ServerLogin handle their own errors and clear ServerBusy. The
                // outer catch therefore only sees failures from the connect and claim steps.
                await ServerLoginOrganization();
                return;
            }

            ServerStatus = Localizer.T("SetupLink_Claiming");
            var baseUrl = DesktopServerAuth.NormalizeBaseUrl(ServerUrl);
            // An address that cannot be normalized is reported the same way as an expired or
            // already used link.
            var credentials = baseUrl is null
                ? null
                : await SetupLink.ClaimCredentialsAsync(baseUrl, id);
            if (credentials is null)
            {
                ServerStatus = Localizer.T("SetupLink_Expired");
                return;
            }
            // The claimed credentials go through the normal password login. On success the
            // password field is cleared again.
            LoginEmail = credentials.Value.Email;
            LoginPassword = credentials.Value.Password;
            await ServerLogin();
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_ConnectFailed"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    [RelayCommand]
    private async Task ServerLogin()
    {
        // This guard still applies if the command is invoked while the form is hidden.
        if (SsoEnforced) return; // password sign-in is unavailable — use the browser button
        ServerBusy = true;
        ServerStatus = Localizer.T("Server_LoggingIn");
        try
        {
            // The MFA code is sent only after the server has asked for it. Before that, a leftover
            // code in the field is ignored.
            var result = await _sync.LoginAsync(LoginEmail, LoginPassword, MfaRequired ? MfaCode : null);

            // Passkey account → real browser.
            if (result == CredentialLoginResult.PasskeyRequired)
            {
                ServerStatus = Localizer.T("Server_PasskeyBrowser");
                result = await BrowserSignInAsync(_sync.LoginWithBrowserAsync);
            }

            // SSO account typed instead of using the SSO button → same browser round-trip.
            if (result == CredentialLoginResult.SsoRequired)
            {
                ServerStatus = Localizer.T("Server_SsoBrowser");
                result = await BrowserSignInAsync(_sync.LoginWithBrowserAsync);
            }

            // Required password change → browser round-trip.
            if (result == CredentialLoginResult.PasswordChangeRequired)
            {
                ServerStatus = Localizer.T("Server_PasswordChangeBrowser");
                result = await BrowserSignInAsync(_sync.LoginWithBrowserAsync);
            }

            await ApplyLoginResultAsync(result);
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_LoginFailedEx"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    /// <summary>
    /// Signs in through the browser with a passkey.
    /// </summary>
    [RelayCommand]
    private async Task ServerLoginPasskey()
    {
        if (SsoEnforced) return; // offered only when SSO is not enforced
        ServerBusy = true;
        ServerStatus = Localizer.T("Server_PasskeyBrowser");
        try
        {
            var result = await BrowserSignInAsync(_sync.LoginWithBrowserAsync);
            await ApplyLoginResultAsync(result);
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_LoginFailedEx"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    /// <summary>Signs in with the organization account through the browser.</summary>
    [RelayCommand]
    private async Task ServerLoginOrganization()
    {
        ServerBusy = true;
        ServerStatus = Localizer.T("Server_OrganizationBrowser");
        try
        {
            var result = await BrowserSignInAsync(_sync.LoginWithOrganizationAccountAsync);
            await ApplyLoginResultAsync(result);
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_LoginFailedEx"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    /// <summary>
    /// Sign-ins run one at a time here, so a single field is enough. It holds the active source so
    /// that CancelBrowserSignIn can reach it. The finally clears the field before the using
    /// declaration disposes the source, so a later cancel never touches a disposed source. The bool
    /// result maps only to Success or Failed. When it is Failed, the failure text comes from
    /// LastLoginFailureReason.
    /// </summary>
    private async Task<CredentialLoginResult> BrowserSignInAsync(
        Func<CancellationToken, Task<bool>> signIn)
    {
        using var cts = new CancellationTokenSource();
        _browserSignIn = cts;
        BrowserSignInPending = true;
        try
        {
            var ok = await signIn(cts.Token);
            return ok ? CredentialLoginResult.Success : CredentialLoginResult.Failed;
        }
        finally
        {
            BrowserSignInPending = false;
            _browserSignIn = null;
        }
    }

    /// <summary>
    /// This does nothing when no browser sign-in is waiting, because the field is null then.
    /// </summary>
    [RelayCommand]
    private void CancelBrowserSignIn()
        => _browserSignIn?.Cancel();

    // ----- change server -------------------------------------------

    /// <summary>
    /// Discards the local record of the current server so a different one can be
    /// set up, as long as nothing has been committed against it.
    /// </summary>
    [RelayCommand]
    private async Task ChangeServer()
    {
        // This stops a second reset while one is running, or while any other server action is
        // running.
        if (ServerBusy) return;
        ServerBusy = true;
        try
        {
            // The session can refuse if a sync committed data after the button was shown. The
            // refresh then hides the action.
            if (!await _sync.ResetUncommittedServerAsync())
            {
                RefreshChangeServer(); // sync state changed meanwhile
                ServerStatus = Localizer.T("Server_AlreadyConnected");
                return;
            }
            IsConnected = false;
            IsAuthenticated = false;
            MfaRequired = false;
            // The email stays so the user can sign in on the new server. The password and MFA
            // state are dropped.
            LoginPassword = "";
            ConnectedServerText = "";
            ApplySso(null);
            RefreshChangeServer();
            ServerStatus = Localizer.T("Server_ChangeServerDone");
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_ConnectFailed"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    private async Task ApplyLoginResultAsync(CredentialLoginResult result)
    {
        switch (result)
        {
            case CredentialLoginResult.Success:
                MfaRequired = false;
                LoginPassword = "";
                // The first sync runs directly after sign in, off the UI thread.
                var syncStatus = await Task.Run(() => _sync.SyncNowAsync());
                // A blocked license gate also clears IsConnected. Because of that,
                // RefreshChangeServer hides the change-server action, and the user has to connect
                // again.
                if (_sync.LastLicenseGate != GalneRen.App.Services.LicenseGateResult.Ok)
                {
                    // The license gate blocked the sync: no signed-in state is kept.
                    IsAuthenticated = false;
                    IsConnected = false;
                    ServerStatus = syncStatus;
                    RefreshChangeServer();
                }
                else
                {
                    IsAuthenticated = true;
                    SignedInText = _sync.ServerLabel is { } sl
                        ? string.Format(Localizer.T("Server_SignedIn"), sl)
                        : Localizer.T("Server_Authenticated");
                    ServerStatus = syncStatus;
                }
                break;

            case CredentialLoginResult.MfaRequired:
                MfaRequired = true;
                ServerStatus = Localizer.T("Server_EnterMfa");
                break;

            // This branch covers Failed and any other result value. The message depends only on
            // the session's last failure reason, not on this result.
            default:
                ServerStatus = LoginFailureText(_sync.LastLoginFailureReason);
                break;
        }
        // This refreshes after every outcome, because each branch can change IsConnected or
        // IsAuthenticated.
        RefreshChangeServer();
    }

    internal static string LoginFailureText(DesktopLoginFailureReason reason)
        => reason switch
        {
            DesktopLoginFailureReason.DeviceDenied => Localizer.T("Server_LoginDeviceDenied"),
            DesktopLoginFailureReason.DeviceRemoved => Localizer.T("Server_LoginDeviceRemoved"),
            DesktopLoginFailureReason.DevicePending => Localizer.T("Server_LoginDevicePending"),
            DesktopLoginFailureReason.KeychainUnavailable => Localizer.T("Server_KeychainUnavailable"),
            DesktopLoginFailureReason.BrowserTimedOut => string.Format(
                Localizer.T("Server_BrowserTimedOut"), 5),
            DesktopLoginFailureReason.BrowserCancelled => Localizer.T("Server_BrowserCancelled"),
            DesktopLoginFailureReason.BrowserFailed => Localizer.T("Server_BrowserFailed"),
            _ => Localizer.T("Server_LoginFailed")
        };

    [RelayCommand]
    private async Task SyncNow()
    {
        ServerBusy = true;
        ServerStatus = Localizer.T("Server_Syncing");
        try
        {
            // sync runs off the UI thread.
            ServerStatus = await Task.Run(() => _sync.SyncNowAsync());
            // This is read again because a sync can end the session.
            IsAuthenticated = _sync.IsAuthenticated;
            RefreshChangeServer();
        }
        catch (Exception ex)
        {
            ServerStatus = string.Format(Localizer.T("Server_SyncFailed"), ErrorText.For(ex));
        }
        finally
        {
            ServerBusy = false;
        }
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
