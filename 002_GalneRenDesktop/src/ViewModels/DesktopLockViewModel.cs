/*
 * The view model drives the desktop lock screen. It handles PIN entry, biometric unlock, a timed
 * lockout countdown after wrong PINs, and a credential fallback that signs in against the server
 * and then demands a new PIN. Lock state changes from DesktopAppLock are posted to the UI thread:
 * locking re-reads the lockout state, and unlocking clears the lockout and the credential fields.
 * A successful credential or organization sign-in resets the lockout but keeps the app locked with
 * PinResetRequired set, so SetNewPin must run before the app unlocks. SSO options are fetched
 * whenever the credential form appears, and an enforced SSO hides and clears the password and MFA
 * fields.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Security;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class DesktopLockViewModel : ViewModelBase
{
    private readonly DesktopAppLock _appLock;
    private readonly IDataStore _store;
    private readonly DesktopSyncService _sync;
    /// <summary>
    /// Created on the first countdown and reused afterwards; it ticks once per second and is
    /// stopped when the remaining time reaches zero or the lockout ends.
    /// </summary>
    private DispatcherTimer? _countdownTimer;
    /// <summary>
    /// Absolute end of the running lockout; null means none, which UpdateLockoutText treats as zero
    /// time remaining.
    /// </summary>
    private DateTimeOffset? _lockedUntilUtc;

    [ObservableProperty] private string _pin = "";
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _biometricAvailable = DesktopBiometrics.IsAvailable();
    [ObservableProperty] private bool _lockoutActive;
    [ObservableProperty] private string _lockoutText = "";
    [ObservableProperty] private bool _credentialUnlockVisible;
    [ObservableProperty] private string _credentialEmail = "";
    [ObservableProperty] private string _credentialPassword = "";
    [ObservableProperty] private bool _credentialMfaVisible;
    [ObservableProperty] private string _credentialMfaCode = "";
    [ObservableProperty] private bool _pinResetRequired;
    [ObservableProperty] private string _newPin = "";
    [ObservableProperty] private string _newPinConfirm = "";
    [ObservableProperty] private bool _busy;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SsoOptionalVisible))]
    private bool _ssoAvailable;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SsoOptionalVisible))]
    [NotifyPropertyChangedFor(nameof(CredentialFormVisible))]
    private bool _ssoEnforced;
    [ObservableProperty] private string _ssoButtonText = "";

    public bool SsoOptionalVisible => SsoAvailable && !SsoEnforced;

    public bool CredentialFormVisible => !SsoEnforced;

    /// <summary>
    /// Each time the credential fallback becomes visible, the SSO configuration is fetched again in
    /// the background, without awaiting.
    /// </summary>
    partial void OnCredentialUnlockVisibleChanged(bool value)
    {
        if (value) _ = RefreshSsoAsync();
    }

    private async Task RefreshSsoAsync()
    {
        var option = await _sync.GetSsoSignInOptionAsync();
        // Posted to the dispatcher because the await may resume off the UI thread and ApplySso
        // sets bound properties.
        Dispatcher.UIThread.Post(() => ApplySso(option));
    }

    /// <summary>
    /// Wendet die vor der Anmeldung gelesene SSO-Konfiguration an. Bei
    /// erzwungenem SSO sind Passwort- und MFA-Code-Feld unsichtbar — versteckte
    /// Felder können weder gesehen noch vom Passwortmanager ausgefüllt werden.
    /// </summary>
    public void ApplySso(SsoSignInOption? option)
    {
        SsoAvailable = option != null;
        // A null option leaves both SsoAvailable and SsoEnforced false; only an option with
        // Enforced true hides the credential form.
        SsoEnforced = option is { Enforced: true };
        if (SsoEnforced)
        {
            CredentialPassword = "";
            CredentialMfaCode = "";
            CredentialMfaVisible = false;
        }
        SsoButtonText = option?.Label(Localizer.T("Server_OrganizationButton"), Localizer.T("Server_OrganizationButtonNamed")) ?? "";
    }

    public DesktopLockViewModel(DesktopAppLock appLock, IDataStore store, DesktopSyncService sync)
    {
        _appLock = appLock;
        _store = store;
        _sync = sync;
        // The event may be raised on any thread, so all handling is posted to the UI dispatcher.
        _appLock.LockStateChanged += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            if (_appLock.IsLocked)
            {
                _ = RefreshLockoutAsync();
            }
            else
            {
                EndLockout();
                CredentialUnlockVisible = false;
                CredentialPassword = "";
                CredentialMfaCode = "";
                CredentialMfaVisible = false;
                Error = "";
            }
        });
        // Runs once at construction so that a lockout already held by the lock shows as soon as
        // the screen opens.
        _ = RefreshLockoutAsync();
    }

    public string BiometricLabel => DesktopBiometrics.Label;

    public async Task TryBiometricOnAppearAsync()
    {
        // The automatic prompt needs both available hardware and the user's setting; UseBiometric
        // checks availability again and also refuses during a PIN reset.
        if (!BiometricAvailable) return;
        var settings = await _store.GetSettingsAsync();
        if (!settings.BiometricUnlockEnabled) return;
        await UseBiometric();
    }

    private async Task RefreshLockoutAsync()
    {
        var (count, remaining) = _appLock.GetLockoutState();
        // The fallback needs the policy to allow it for the failed-attempt count, no pending PIN
        // reset, and a bound server; the settings read is only awaited when the first two checks
        // pass.
        var credentialFallback = PinLockoutPolicy.OffersCredentialFallback(count) && !PinResetRequired;
        if (credentialFallback) credentialFallback = await IsServerBoundAsync();
        CredentialUnlockVisible = credentialFallback;
        // A countdown starts only for positive remaining time; 30 s remaining sets the end 30 s
        // after now.
        if (remaining > TimeSpan.Zero)
            BeginLockoutCountdown(DateTimeOffset.UtcNow + remaining);
    }

    private async Task<bool> IsServerBoundAsync()
    {
        try
        {
            var settings = await _store.GetSettingsAsync();
            return settings.ServerBinding == ServerBindingState.Bound;
        }
        catch
        {
            // Any failure while reading settings counts as unbound, so the fallback stays hidden.
            return false;
        }
    }

    private void BeginLockoutCountdown(DateTimeOffset untilUtc)
    {
        _lockedUntilUtc = untilUtc;
        LockoutActive = true;
        UpdateLockoutText();
        // The ??= keeps a single timer with a single tick handler across repeated lockouts.
        _countdownTimer ??= new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (_, _) => UpdateLockoutText());
        _countdownTimer.Start();
    }

    private void UpdateLockoutText()
    {
        // With no end time set, remaining is zero and the lockout ends at once.
        var remaining = (_lockedUntilUtc ?? DateTimeOffset.UtcNow) - DateTimeOffset.UtcNow;
        if (remaining <= TimeSpan.Zero)
        {
            LockoutActive = false;
            LockoutText = "";
            _countdownTimer?.Stop();
            return;
        }
        // Seconds are rounded up: 4.2 s remaining displays 5, and the text never shows 0 while the
        // lockout is still active.
        LockoutText = string.Format(Localizer.T("Lock_TooManyAttempts"), Math.Ceiling(remaining.TotalSeconds));
    }

    private void EndLockout()
    {
        _countdownTimer?.Stop();
        _lockedUntilUtc = null;
        LockoutActive = false;
        LockoutText = "";
    }

    partial void OnPinChanged(string value)
    {
        Error = "";
    }

    [RelayCommand]
    private async Task UseBiometric()
    {
        // Biometrics cannot skip the PIN reset that follows a credential sign-in.
        if (!BiometricAvailable || PinResetRequired) return;
        var ok = await DesktopBiometrics.AuthenticateAsync(Localizer.T("Lock_BiometricReason"));
        if (ok)
        {
            Pin = "";
            Error = "";
            // Unlock raises LockStateChanged, whose handler clears the lockout and credential
            // state.
            _appLock.Unlock();
        }
    }

    [RelayCommand]
    private async Task Unlock()
    {
        // An empty PIN or an active lockout returns before VerifyPinAsync is called.
        if (string.IsNullOrEmpty(Pin) || LockoutActive) return;
        var ok = await _appLock.VerifyPinAsync(Pin);
        // The success branch only clears fields and does not call Unlock here.
        if (ok)
        {
            Pin = "";
            Error = "";
            CredentialUnlockVisible = false;
            CredentialPassword = "";
            CredentialMfaCode = "";
            CredentialMfaVisible = false;
        }
        else
        {
            Pin = "";
            // The lockout state is re-read before the error is set, so an active lockout shows its
            // countdown text instead of "wrong PIN".
            await RefreshLockoutAsync();
            Error = LockoutActive ? "" : Localizer.T("Pin_Wrong");
        }
    }

    [RelayCommand]
    private async Task CredentialUnlock()
    {
        // With SSO enforced the form is hidden, and this command does nothing.
        if (SsoEnforced) return;
        Error = "";
        var email = CredentialEmail?.Trim();
        var password = CredentialPassword;
        // A missing email or password returns silently, without setting Busy or an error.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password)) return;
        Busy = true;
        try
        {
            // The MFA code is sent only after an earlier attempt made the field visible.
            var mfa = CredentialMfaVisible ? CredentialMfaCode?.Trim() : null;
            var result = await _sync.LoginAsync(email, password, mfa);
            // Passkey, SSO and password-change results each switch to a browser login, mapped to
            // Success or Failed; at most one of these three branches can run per call.
            if (result == CredentialLoginResult.PasskeyRequired)
            {
                Error = Localizer.T("Server_PasskeyBrowser");
                result = await _sync.LoginWithBrowserAsync() ? CredentialLoginResult.Success : CredentialLoginResult.Failed;
            }
            if (result == CredentialLoginResult.SsoRequired)
            {
                Error = Localizer.T("Server_SsoBrowser");
                result = await _sync.LoginWithBrowserAsync() ? CredentialLoginResult.Success : CredentialLoginResult.Failed;
            }
            if (result == CredentialLoginResult.PasswordChangeRequired)
            {
                Error = Localizer.T("Server_PasswordChangeBrowser");
                result = await _sync.LoginWithBrowserAsync() ? CredentialLoginResult.Success : CredentialLoginResult.Failed;
            }
            // The command stops here; the next invocation sends the entered code.
            if (result == CredentialLoginResult.MfaRequired)
            {
                CredentialMfaVisible = true;
                Error = Localizer.T("Server_EnterMfa");
                return;
            }
            if (result != CredentialLoginResult.Success)
            {
                Error = LoginFailureMessage();
                return;
            }
            CompleteCredentialUnlock();
        }
        catch (Exception)
        {
            // Any exception becomes a generic failure message; the finally block clears Busy on
            // every path, early returns included.
            Error = Localizer.T("Server_LoginFailed");
        }
        finally
        {
            Busy = false;
        }
    }

    [RelayCommand]
    private async Task CredentialUnlockWithOrganization()
    {
        // Shown while the browser flow runs; it is then replaced by a failure text or cleared on
        // success.
        Error = Localizer.T("Server_OrganizationBrowser");
        Busy = true;
        try
        {
            if (!await _sync.LoginWithOrganizationAccountAsync())
            {
                Error = LoginFailureMessage();
                return;
            }
            CompleteCredentialUnlock();
        }
        catch (Exception)
        {
            Error = Localizer.T("Server_LoginFailed");
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// The failure text is chosen from the reason the sync service recorded for its last login.
    /// </summary>
    private string LoginFailureMessage() => ServerConnectViewModel.LoginFailureText(_sync.LastLoginFailureReason);

    /// <summary>
    /// Credentials valid again: clear the lockout, but keep the App locked and
    /// demand a fresh PIN — the previous PIN may be what was guessed.
    /// </summary>
    private void CompleteCredentialUnlock()
    {
        Error = "";
        CredentialPassword = "";
        CredentialMfaCode = "";
        CredentialMfaVisible = false;
        CredentialUnlockVisible = false;
        // ResetLockout clears the lock's stored failure state, and EndLockout clears this view
        // model's countdown.
        _appLock.ResetLockout();
        EndLockout();
        PinResetRequired = true;
    }

    [RelayCommand]
    private async Task SetNewPin()
    {
        Error = "";
        var pin = NewPin?.Trim() ?? "";
        var confirm = NewPinConfirm?.Trim() ?? "";
        // Both fields empty returns without an error.
        if (pin.Length == 0 && confirm.Length == 0) return;
        // Lengths are checked after trimming, so "12345 " counts as five characters and is
        // rejected.
        if (pin.Length < 6)
        {
            Error = Localizer.T("Pin_TooShort");
            return;
        }
        if (!string.Equals(pin, confirm, StringComparison.Ordinal))
        {
            Error = Localizer.T("Pin_Mismatch");
            return;
        }
        // The new PIN is stored before PinResetRequired is cleared and before unlocking, so an
        // exception from SetPinAsync leaves the app locked.
        await _appLock.SetPinAsync(pin);
        NewPin = "";
        NewPinConfirm = "";
        PinResetRequired = false;
        _appLock.Unlock();
        // The sync runs on the thread pool without being awaited, and its exceptions are
        // discarded, so unlocking never waits on it.
        _ = Task.Run(async () =>
        {
            try { await _sync.SyncNowAsync(); } catch { }
        });
    }
}
