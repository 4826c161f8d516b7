using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.App.Services;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Licensing;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Desktop.ViewModels;

/// <summary>License &amp; subscription panel: Pro status, checkout, portal entry, own-Pro
/// linking, account recovery and the recovery code.</summary>
/// <remarks>
/// Clipboard, browser and confirm are injected by the view; the recovery code lives here
/// only in memory and only while shown — Detach clears it.
/// </remarks>
public sealed partial class LicenseViewModel : ViewModelBase, IEditorDialog, IUnsavedChangesSource
{
    private readonly DesktopProAccount eru;
    private readonly DesktopCheckoutWatcher erv;
    private readonly DesktopAppLock erw;
    private readonly AppState erx;

    private ProAccountSnapshot? _snapshot;
    private bool _attached;

    public LicenseViewModel(DesktopProAccount account, DesktopCheckoutWatcher watcher, DesktopAppLock appLock, AppState appState)
    {
        eru = account;
        erv = watcher;
        erw = appLock;
        erx = appState;
        _revealSession = new RecoveryRevealSession(null, null);

        OpenExternal = url =>
        {
            // The default hook refuses URLs that fail the allow check; the view may replace it.
            if (!DesktopFiles.IsAllowedExternalUrl(url, out _)) return false;
            DesktopFiles.OpenUrl(url);
            return true;
        };
    }

    public event Action? RequestClose;

    /// <summary>This dialog has nothing to lose on close.</summary>
    public bool HasUnsavedChanges => false;

    /// <summary>Clipboard hook injected by the view.</summary>
    public Func<string, Task>? CopyToClipboard { get; set; }

    /// <summary>Clipboard hook for sensitive values, injected by the view.</summary>
    public Func<string, Task>? CopySensitiveToClipboard { get; set; }

    /// <summary>Yes/no confirmation injected by the view.</summary>
    public Func<string, string, string, Task<bool>>? Confirm { get; set; }

    /// <summary>External-browser hook; returns false when the URL was refused.</summary>
    public Func<string, bool>? OpenExternal { get; set; }

    // ───── Bindable state ─────

    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// Placeholder until the first Apply.
    /// </summary>
    [ObservableProperty] private string _planText = "—";
    [ObservableProperty] private string _statusText = "";

    /// <summary>Hides its own label when there is nothing to say.</summary>
    [ObservableProperty] private string _managedText = "";

    /// <summary>Hides its own label when there is nothing to say.</summary>
    [ObservableProperty] private string _orgHintText = "";

    /// <summary>
    /// Raised through the On…Changed partials below, since these are computed.
    /// </summary>
    public bool HasManagedText => ManagedText.Length > 0;
    public bool HasOrgHint => OrgHintText.Length > 0;

    /// <summary>Personal panel vs. org-managed device view.</summary>
    [ObservableProperty] private bool _showPersonal;

    [ObservableProperty] private string _idText = "";
    [ObservableProperty] private bool _hasId;
    [ObservableProperty] private bool _idUnavailable;

    [ObservableProperty] private bool _canSubscribe;
    [ObservableProperty] private bool _checkoutUnavailable;

    [ObservableProperty] private bool _isWaiting;
    [ObservableProperty] private bool _canManage;

    [ObservableProperty] private bool _showOwnProUse;
    [ObservableProperty] private string _ownProNoticeText = "";
    [ObservableProperty] private bool _showOwnProHint;

    [ObservableProperty] private bool _showExistingForm;
    [ObservableProperty] private string _existingId = "";
    [ObservableProperty] private string _existingCode = "";

    [ObservableProperty] private bool _showPinPrompt;
    [ObservableProperty] private bool _showBiometric;
    [ObservableProperty] private string _recoveryPin = "";

    [ObservableProperty] private string _recoveryCodeText = "";
    [ObservableProperty] private bool _hasRecoveryCode;
    [ObservableProperty] private string _recoveryNoticeText = "";
    [ObservableProperty] private bool _showRotateOffer;

    /// <summary>Outcome/error line, red only on errors.</summary>
    [ObservableProperty] private string _feedbackText = "";
    public bool HasFeedback => FeedbackText.Length > 0;

    [ObservableProperty] private bool _isFeedbackError;

    public bool HasOwnProNotice => OwnProNoticeText.Length > 0;
    public bool HasRecoveryNotice => RecoveryNoticeText.Length > 0;

    partial void OnManagedTextChanged(string value) => OnPropertyChanged(nameof(HasManagedText));

    partial void OnOrgHintTextChanged(string value) => OnPropertyChanged(nameof(HasOrgHint));

    partial void OnOwnProNoticeTextChanged(string value) => OnPropertyChanged(nameof(HasOwnProNotice));

    partial void OnRecoveryNoticeTextChanged(string value) => OnPropertyChanged(nameof(HasRecoveryNotice));

    partial void OnFeedbackTextChanged(string value) => OnPropertyChanged(nameof(HasFeedback));

    /// <summary>Last load's snapshot.</summary>
    internal ProAccountSnapshot? Snapshot => _snapshot;

    // ───── Lifecycle (called by the view on open/close) ─────

    public void Attach()
    {
        // Repeat calls are ignored, so Finished is never subscribed twice.
        if (_attached) return;
        _attached = true;
        _revealSession.Resume();
        erv.Finished += OnWatcherFinished;
        // A watch may still be running from an earlier opening of this dialog.
        IsWaiting = erv.IsWatching;
    }

    public void Detach()
    {
        if (!_attached) return;
        _attached = false;
        erv.Finished -= OnWatcherFinished;
        // ClearRecovery ends the reveal session before it is suspended, so no code outlives the
        // closed window.
        ClearRecovery();
        _revealSession.Suspend();
    }

    /// <summary>Called by the view on window activation: nudges the checkout watcher.</summary>
    public void OnWindowActivated() => erv.Nudge();

    // ───── Loading ─────

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var snapshot = await eru.LoadAsync(true).ConfigureAwait(true);
            Apply(snapshot);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.Load");
            SetFeedback("License_ErrUnreachable", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // A stale message is cleared first; LoadAsync sets its own on failure.
        FeedbackText = "";
        await LoadAsync();
    }

    // ───── Actions ─────

    [RelayCommand]
    private Task SubscribeMonthlyAsync() => SubscribeAsync("monthly");

    [RelayCommand]
    private Task SubscribeYearlyAsync() => SubscribeAsync("yearly");

    private async Task SubscribeAsync(string interval)
    {
        // Checkout may only start from a loaded snapshot that reports it available; a second click
        // while busy is ignored.
        if (IsBusy || _snapshot is not { Availability: ProPurchaseAvailability.Allowed }) return;

        IsBusy = true;
        FeedbackText = "";
        try
        {
            var url = await eru.StartCheckoutAsync(interval).ConfigureAwait(true);
            // The watcher starts only once the browser really opened, so a refused URL never
            // leaves the panel waiting.
            if (!OpenExternal!(url))
            {
                SetFeedback("License_OpenBrowserFailed", error: true);
                return;
            }

            erv.Start();
            IsWaiting = true;
            SetFeedback("License_Waiting", error: false);
        }
        catch (LicensingApiException ex)
        {
            // already_active is shown as neutral, not red, because the user already has the plan.
            SetFeedback(ProStatusPresentation.ErrorKey(ex.Code), error: ex.Code != "pro.already_active");
            // Pro already runs — refresh so the panel shows it instead of still offering it.
            if (ex.Code == "pro.already_active") await ReloadQuietlyAsync();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.Checkout");
            SetFeedback("License_ErrUnreachable", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CheckNowAsync()
    {
        // While a watch is running, its Finished event does the reload and feedback, so this only
        // speeds it up.
        if (erv.IsWatching)
        {
            erv.Nudge();
            return;
        }
        await RefreshAsync();
        // The success line appears only when the refreshed snapshot shows premium active;
        // otherwise the refresh just updates the panel.
        if (_snapshot?.Personal.PremiumActive == true)
            SetFeedback("License_PurchaseSuccess", error: false);
    }

    [RelayCommand]
    private async Task ManageSubscriptionAsync()
    {
        if (IsBusy) return;

        IsBusy = true;
        FeedbackText = "";
        try
        {
            var portal = await eru.CreatePortalSessionAsync().ConfigureAwait(true);
            if (!OpenExternal!(portal.PortalUrl))
                SetFeedback("License_OpenBrowserFailed", error: true);
        }
        catch (LicensingApiException ex)
        {
            SetFeedback(ProStatusPresentation.ErrorKey(ex.Code), error: true);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.Portal");
            SetFeedback("License_ErrUnreachable", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task UseOwnProAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        FeedbackText = "";
        try
        {
            var linked = await eru.LinkOwnProAsync().ConfigureAwait(true);
            // Not-linked is a normal outcome; only a rate-limit deserves telling, and the
            // panel still reloads below.
            if (!linked && eru.LastLinkError == "pro.link_cooldown")
                SetFeedback("License_OwnProLinkCooldown", error: true);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.OwnProLink");
        }
        finally
        {
            IsBusy = false;
        }
        // Runs after IsBusy is cleared and outside the try, so the panel reloads even when linking
        // threw; ReloadQuietlyAsync records its own errors.
        await ReloadQuietlyAsync();
    }

    // ───── Recover existing account ─────

    [RelayCommand]
    private void ToggleExisting()
    {
        ShowExistingForm = !ShowExistingForm;
        ExistingId = "";
        ExistingCode = "";
    }

    /// <summary>
    /// The server's plan is checked once, right before adopting the existing account.
    /// </summary>
    [RelayCommand]
    private async Task ApplyExistingAsync()
    {
        if (IsBusy) return;
        FeedbackText = "";

        IsBusy = true;
        try
        {
            // Re-check the server the adoption would replace: a subscription that
            // became active while this dialog was open must not be overwritable.
            var knownPersonal = _snapshot?.PersonalUserId;
            // The live billing status is fetched only when a personal account is known; with none,
            // the guard receives null.
            var liveProStatus = knownPersonal is null ? null : await eru.TryGetBillingStatusAsync().ConfigureAwait(true);
            var decision = ProRecoverGuard.Evaluate(
                _snapshot?.PersonalUserId, ExistingId, ExistingCode, liveProStatus, _snapshot?.Personal);
            switch (decision)
            {
                case ProRecoverDecision.InvalidInput:
                    SetFeedback("License_RecoverInvalid", error: true);
                    return;
                case ProRecoverDecision.SameIdentity:
                    SetFeedback("License_RecoverSame", error: false);
                    return;
                case ProRecoverDecision.BlockedActiveSubscription:
                    SetFeedback("License_RecoverBlocked", error: true);
                    return;
            }

            // Reached only when the guard returned none of the three early-return decisions. The
            // ID is trimmed here but the code is passed as typed.
            var (_, newCode) = await eru
                .RecoverAsync(Guid.Parse(ExistingId.Trim()), ExistingCode)
                .ConfigureAwait(true);
            ShowExistingForm = false;
            ExistingId = "";
            ExistingCode = "";
            // Any code still on screen belongs to the replaced identity.
            ClearRecovery();

            // Prefs + Pro flags now belong to the adopted account.
            var snapshot = await eru.LoadAsync(false).ConfigureAwait(true);
            Apply(snapshot);

            // The adopted account's subscription then re-grants Pro on this device.
            if (_snapshot is { Connected: true, Personal.PremiumActive: true })
            {
                // A failed link is only recorded; the panel still reloads and the recovery still
                // counts as done.
                try
                {
                    await eru.LinkOwnProAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "License.RecoverLink");
                }
                snapshot = await eru.LoadAsync(false).ConfigureAwait(true);
                Apply(snapshot);
            }

            // The new code is shown only in the personal panel, never in the org-managed view.
            if (newCode.Length > 0 && ShowPersonal)
            {
                RecoveryCodeText = newCode;
                HasRecoveryCode = true;
                RecoveryNoticeText = Localizer.T("License_RecoverNewCode");
            }
            SetFeedback("License_RecoverDone", error: false);
        }
        catch (LicensingApiException ex)
        {
            SetFeedback(ProStatusPresentation.ErrorKey(ex.Code), error: true);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.Recover");
            SetFeedback("License_ErrUnreachable", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ───── Recovery code reveal ─────

    /// <summary>
    /// Hides a shown recovery code; otherwise asks for the PIN (or biometrics), or without
    /// a PIN for a confirmation, before revealing it.
    /// </summary>
    [RelayCommand]
    private async Task ShowRecoveryAsync()
    {
        FeedbackText = "";

        // The same command hides a shown code, so it works as a toggle.
        if (HasRecoveryCode)
        {
            ClearRecovery();
            return;
        }

        if (erw.HasPin)
        {
            // The prompt always opens with an empty PIN field.
            RecoveryPin = "";
            ShowPinPrompt = true;
            // Settings must be loaded before the biometric flag is read.
            await erx.EnsureInitializedAsync();
            ShowBiometric = erx.Settings.BiometricUnlockEnabled && DesktopBiometrics.IsAvailable();
            return;
        }

        // No PIN: the confirmation is the gate.
        if (Confirm != null &&
            !await Confirm(Localizer.T("License_ShowRecovery"),
                Localizer.T("License_ShowRecoveryNoLock"),
                Localizer.T("License_ShowRecoveryConfirm")))
            return;

        await RevealAsync();
    }

    [RelayCommand]
    private async Task RotateRecoveryAsync()
    {
        // Checked before the modal so that a rotate offer left over from an ended or superseded
        // reveal never even asks; the check is repeated after the modal because the window may
        // close while it is open.
        if (!_revealSession.IsCurrent(_revealTicket) || IsBusy) return;
        FeedbackText = "";

        if (Confirm != null &&
            !await Confirm(Localizer.T("License_RotateConfirmTitle"),
                Localizer.T("License_RotateConfirmBody"),
                Localizer.T("License_RotateRecovery")))
            return;

        // Revalidate AFTER the modal: a close during it must not rotate from a zombie
        // window; a concurrent in-flight probe must not either.
        var ticket = _revealTicket;
        if (!_revealSession.IsCurrent(ticket) || IsBusy) return;

        IsBusy = true;
        try
        {
            var result = await _revealSession.RotateAsync(
                ticket, eru.RotateRecoveryCodeAsync).ConfigureAwait(true);
            // Nothing was stored, so nothing is shown.
            if (!result.Stored)
            {
                // A superseded ticket's outcome is silence, not an error on someone
                // else's dialog.
                if (_revealSession.IsCurrent(ticket))
                    SetFeedback("License_RotateFailed", error: true);
                return;
            }
            // Stored but not displayed: the code was rotated on the server, yet the UI stays
            // untouched when the result asks not to display it or another interaction holds the
            // display slot.
            if (!result.Display || !_revealSession.TryAcquireDisplay(ticket))
                return;
            RecoveryCodeText = result.Code;
            HasRecoveryCode = true;
            ShowRotateOffer = false;
            RecoveryNoticeText = Localizer.T("License_RotateDone");
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.RotateRecovery");
            if (_revealSession.IsCurrent(ticket))
                SetFeedback("License_RotateFailed", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ConfirmPinAsync()
    {
        var pin = RecoveryPin;
        RecoveryPin = ""; // never let the PIN linger in bindable state
        if (!await erw.VerifyPinAsync(pin))
        {
            SetFeedback("License_PinWrong", error: true);
            return;
        }
        await RevealAsync();
    }

    [RelayCommand]
    private async Task BiometricRevealAsync()
    {
        // A failed or cancelled biometric check returns without any feedback.
        if (!await DesktopBiometrics.AuthenticateAsync(Localizer.T("License_ShowRecovery"))) return;
        await RevealAsync();
    }

    // ───── Copy / close ─────

    [RelayCommand]
    private async Task CopyIdAsync()
    {
        // Nothing is copied before an ID is known.
        if (!HasId || CopyToClipboard == null) return;
        await CopyToClipboard(IdText);
        SetFeedback("License_Copied", error: false);
    }

    [RelayCommand]
    private async Task CopyCodeAsync()
    {
        // Copying works only while a code is on screen and the view has supplied the sensitive
        // hook.
        if (!HasRecoveryCode || CopySensitiveToClipboard == null) return;
        await CopySensitiveToClipboard(RecoveryCodeText);
        SetFeedback("License_CodeCopied", error: false);
    }

    [RelayCommand]
    private void Close()
    {
        RequestClose?.Invoke();
    }

    // ───── Recovery reveal core ─────

    /// <summary>The active reveal interaction's ticket.</summary>
    private RecoveryRevealTicket _revealTicket;

    private readonly RecoveryRevealSession _revealSession;

    private async Task RevealAsync()
    {
        ShowPinPrompt = false;
        // Begin starts a new interaction and makes any earlier ticket stale; storing it in the
        // field is what lets Rotate act only on the latest reveal.
        var ticket = _revealTicket = _revealSession.Begin();
        IsBusy = true;

        try
        {
            var check = await _revealSession.CheckAsync(ticket,
                eru.CheckRecoveryCodeAsync,
                ex => DesktopDiagnostics.Record(ex, "License.Reveal")).ConfigureAwait(true);
            if (check == null) return; // superseded — the newer session owns the UI

            switch (check.State)
            {
                case RecoveryCodeState.Current:
                    if (!string.IsNullOrEmpty(check.Code))
                    {
                        // The single display commit — only after proof AND a current slot.
                        if (!_revealSession.TryAcquireDisplay(ticket)) return;
                        RecoveryCodeText = check.Code;
                        HasRecoveryCode = true;
                        RecoveryNoticeText = "";
                        return;
                    }
                    // A Current state without a code falls through to End and the "none" feedback,
                    // the same as an unmatched state.
                    break;
                case RecoveryCodeState.Stale:
                    OfferRotation("License_RecoveryStale");
                    return;
                case RecoveryCodeState.Unknown:
                    OfferRotation("License_RecoveryUnverified");
                    return;
                case RecoveryCodeState.Missing:
                    OfferRotation("License_RecoveryNone");
                    return;
            }

            // Nothing could be shown: release the session.
            _revealSession.End();
            SetFeedback("License_RecoveryNone", error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OfferRotation(string noticeKey)
    {
        // Any code already displayed is wiped before the rotate offer appears.
        RecoveryCodeText = "";
        HasRecoveryCode = false;
        RecoveryNoticeText = Localizer.T(noticeKey);
        ShowRotateOffer = true;
    }

    /// <summary>Wipes the in-memory recovery code and its UI. A populated reveal form must
    /// never survive into another state.</summary>
    private void ClearRecovery()
    {
        RecoveryCodeText = "";
        HasRecoveryCode = false;
        ShowPinPrompt = false;
        RecoveryPin = "";
        RecoveryNoticeText = "";
        ShowRotateOffer = false;
        _revealSession.End();
    }

    /// <summary>
    /// Takes a loaded snapshot into the panel: plan and status, who manages the subscription, the
    /// personal panel or the organisation's view, the ID, and which purchase and own-Pro actions
    /// are offered.
    /// </summary>
    private void Apply(ProAccountSnapshot snapshot)
    {
        _snapshot = snapshot;
        PlanText = Localizer.T(ProStatusPresentation.PlanKey(snapshot.Effective));
        StatusText = Localizer.T(ProStatusPresentation.StatusKey(snapshot.Personal));
        ManagedText = ProStatusPresentation.ManagedByKey(snapshot.Billing) is { } managedKey ? Localizer.T(managedKey) : "";
        OrgHintText = snapshot.Availability switch
        {
            ProPurchaseAvailability.OrganizationSeat => Localizer.T("License_OrgSeat"),
            ProPurchaseAvailability.OrganizationUnreachable => Localizer.T("License_OrgUnreachable"),
            _ => "",
        };
        ShowPersonal = snapshot.Availability is ProPurchaseAvailability.Allowed or ProPurchaseAvailability.OrganizationUnreachable;
        IdText = snapshot.PersonalUserId?.ToString() ?? "";
        HasId = snapshot.PersonalUserId is not null;
        IdUnavailable = snapshot.IdentityUnavailable;
        CanSubscribe = ShowPersonal && ProStatusPresentation.CanSubscribe(snapshot.Availability, snapshot.Personal, snapshot.Billing);
        CheckoutUnavailable = ShowPersonal && !snapshot.Personal.PremiumActive && snapshot.Billing?.CheckoutAvailable == false;
        CanManage = ProStatusPresentation.CanManageSubscription(snapshot.Billing);
        ShowOwnProUse = snapshot.OwnProLinkOffered;
        ShowOwnProHint = snapshot.OwnProLinkOffered;
        OwnProNoticeText = snapshot.OwnProLinkError switch
        {
            null => "",
            "pro.link_cooldown" => Localizer.T("License_OwnProLinkCooldown"),
            var code => Localizer.T(ProStatusPresentation.ErrorKey(code)),
        };
    }

    private async Task ReloadQuietlyAsync()
    {
        try
        {
            var snapshot = await eru.LoadAsync(false).ConfigureAwait(true);
            Apply(snapshot);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "License.Reload");
        }
    }

    private void OnWatcherFinished(CheckoutPollOutcome outcome)
    {
        // Watcher events are not UI-guaranteed.
        Dispatcher.UIThread.Post(async () =>
        {
            // Cleared for every outcome, including Cancelled.
            IsWaiting = false;
            // A cancelled watch gets no reload or feedback.
            if (outcome == CheckoutPollOutcome.Cancelled) return;
            await ReloadQuietlyAsync();
            // Any outcome other than Activated or Cancelled is reported as a timeout.
            if (outcome == CheckoutPollOutcome.Activated)
                SetFeedback("License_PurchaseSuccess", error: false);
            else
                SetFeedback("License_WaitTimedOut", error: false);
        });
    }

    private void SetFeedback(string key, bool error)
    {
        // The error flag is set before the text, so the line never appears in the wrong style.
        IsFeedbackError = error;
        FeedbackText = Localizer.T(key);
    }
}
