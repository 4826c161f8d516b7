/*
 * Drives the shell's update banner from the update service's current offer. It downloads the
 * installer with progress and cancellation, asks for confirmation when needed, re-checks the
 * download's digest and then starts the installer. Two service events (OfferChanged) and the
 * Localizer's PropertyChanged are marshalled through IUpdateUi.Post, so Refresh and the text
 * notifications always run via that UI hook. _offer, _download, IsReady and Error form one state
 * that is reset together whenever the offer changes, is dismissed or fails verification.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Updates;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Der Update-Hinweis als gemeinsamer Banner in der Shell.</summary>
public sealed partial class UpdateBannerViewModel : ViewModelBase
{
    private readonly DesktopUpdateService _updates;
    private readonly UnsavedChangesTracker _unsaved;
    private readonly IUpdateUi _ui;
    private UpdateOffer? _offer;
    /// <summary>
    /// Holds a successful download between Install clicks, so a later click (for example after the
    /// user declines the confirmation) skips downloading again.
    /// </summary>
    private UpdateDownloadResult? _download;
    /// <summary>
    /// Set only while a download is running, so CancelDownload has no effect at any other time.
    /// </summary>
    private CancellationTokenSource? _downloadCancel;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowActions))]
    private bool _isBusy;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title), nameof(Hint),
        nameof(InstallText), nameof(HasError))]
    private string? _error;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title), nameof(Hint),
        nameof(InstallText), nameof(HasError))]
    private bool _isReady;

    [ObservableProperty]
    private bool _isDownloading;

    public UpdateBannerViewModel(
        DesktopUpdateService updates, UnsavedChangesTracker unsaved, IUpdateUi ui)
    {
        _updates = updates;
        _unsaved = unsaved;
        _ui = ui;

        _updates.OfferChanged += () => _ui.Post(Refresh);
        Localizer.Instance.PropertyChanged += (_, _) => _ui.Post(NotifyTexts);

        Refresh();
    }

    public string Title => _offer is null
        ? ""
        : string.Format(Localizer.T("Update_Available"), _offer.Version);

    public string Hint => Localizer.T(_updates.Launcher.RelaunchesAutomatically
        ? "Update_HintRelaunch"
        : "Update_HintManual");

    /// <summary>
    /// Ready wins over error: with IsReady true the button reads "install now" even if Error is
    /// set; otherwise a set Error turns it into "retry".
    /// </summary>
    public string InstallText => Localizer.T(IsReady
        ? "Update_InstallNow"
        : Error is null ? "Update_Install" : "Update_Retry");

    public bool HasError => Error is not null;

    public bool ShowActions => !IsBusy;

    private void NotifyTexts()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(InstallText));
        OnPropertyChanged(nameof(HasError));
    }

    /// <summary>Aus dem DesktopUpdateService nachziehen.</summary>
    public void Refresh()
    {
        var offer = _updates.CurrentOffer;
        // A different offer invalidates any earlier download and error, since they belonged to the
        // previous offer.
        if (offer != _offer)
        {
            _offer = offer;
            _download = null;
            IsReady = false;
            Error = null;
        }
        // Stays visible while busy even if the service has withdrawn the offer, so a running
        // download or launch keeps its banner.
        IsVisible = _offer is not null || IsBusy;
        NotifyTexts();
    }

    [RelayCommand]
    private void Later()
    {
        // Dismissing during a download or launch is ignored, because the running operation still
        // uses _offer and _download.
        if (IsBusy)
        {
            return;
        }
        _updates.Dismiss();
        _offer = null;
        _download = null;
        IsReady = false;
        Error = null;
        IsVisible = false;
    }

    [RelayCommand]
    private void CancelDownload()
        => _downloadCancel?.Cancel();

    [RelayCommand]
    private async Task InstallAsync()
    {
        if (IsBusy || _offer is null)
        {
            return;
        }
        // Fails early with the same message as a NoTrustedKey download error, without starting a
        // download.
        if (!_updates.CanInstall)
        {
            Error = Localizer.T("Update_ErrorNoKey");
            return;
        }

        Error = null;
        // Downloads only when there is no successful result yet, which is the case on the first
        // click and after any failure.
        if (_download is not { Succeeded: true })
        {
            IsBusy = true;
            IsDownloading = true;
            Progress = 0;
            using var downloadCts = new CancellationTokenSource();
            _downloadCancel = downloadCts;
            try
            {
                var progress = new Progress<double>(value =>
                {
                    // Progress callbacks can arrive after cancellation; dropping them keeps the
                    // bar at the 0 set by the cancel handler.
                    if (!downloadCts.IsCancellationRequested)
                    {
                        // A fraction becomes a percentage with one decimal, e.g. 0.4567 gives
                        // 45.7.
                        Progress = Math.Round(value * 100, 1);
                    }
                });
                _download = await _updates.DownloadAsync(_offer, progress, downloadCts.Token);
            }
            catch (OperationCanceledException) when (downloadCts.IsCancellationRequested)
            {
                // A user cancel is not an error: state returns to "not downloaded" with no
                // message.
                _download = null;
                IsReady = false;
                Error = null;
                Progress = 0d;
                return;
            }
            finally
            {
                _downloadCancel = null;
                IsDownloading = false;
                IsBusy = false;
            }

            // The result is inspected only after the finally block has cleared the busy flags.
            if (!_download.Succeeded)
            {
                Error = DownloadErrorText(_download.Error);
                _download = null;
                return;
            }
            IsReady = true;
        }

        var unsaved = _unsaved.HasUnsavedChanges();
        var relaunches = _updates.Launcher.RelaunchesAutomatically;
        // Confirmation is skipped only when nothing is unsaved and the launcher relaunches the app
        // by itself.
        if (unsaved || !relaunches)
        {
            if (!await _ui.ConfirmInstallAsync(unsaved, relaunches))
            {
                return;
            }
        }

        // Letzte Kontrolle vor dem Start. Schlägt sie fehl, ist die Ablage nicht mehr vertrauenswürdig
        // und muss neu heruntergeladen werden.
        var verifiedDigest = await _updates.VerifiedDigestBeforeLaunchAsync(_download, CancellationToken.None);
        // A null digest means the stored file no longer passes the check, so the download is
        // discarded and must be fetched again.
        if (verifiedDigest is null)
        {
            _download = null;
            IsReady = false;
            Error = Localizer.T("Update_ErrorSignature");
            return;
        }

        var installerPath = _download.InstallerPath;
        var launcher = _updates.Launcher;
        IsBusy = true;
        UpdateLaunchOutcome outcome;
        try
        {
            // Launch runs on a worker thread so the UI stays responsive, with paths captured in
            // locals beforehand.
            outcome = await Task.Run(() => launcher.Launch(installerPath, verifiedDigest));
        }
        finally
        {
            IsBusy = false;
        }

        if (outcome != UpdateLaunchOutcome.Started)
        {
            Error = string.Format(Localizer.T("Update_ErrorLaunch"), _download.InstallerPath);
            return;
        }

        // Der Setup läuft; die App schließt sich, danach übernimmt der Setup.
        _ui.Shutdown();
    }

    /// <summary>
    /// Key and signature problems get their own messages; every other error, including unknown
    /// values, is reported as a network error.
    /// </summary>
    internal static string DownloadErrorText(UpdateDownloadError error) => error switch
    {
        UpdateDownloadError.NoTrustedKey => Localizer.T("Update_ErrorNoKey"),
        UpdateDownloadError.InvalidOffer
        or UpdateDownloadError.SignatureMissing
        or UpdateDownloadError.SignatureInvalid => Localizer.T("Update_ErrorSignature"),
        _ => Localizer.T("Update_ErrorNetwork")
    };
}
