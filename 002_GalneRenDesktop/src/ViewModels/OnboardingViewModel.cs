/*
 * Collects first-run choices (display name, theme, UI language and an optional numeric PIN lock)
 * and writes them into the stored settings when the finish command passes its PIN checks. A
 * language change switches the localizer at once, while the theme is applied only after saving.
 * RefreshServerConnected and PullProfileFromServerAsync read the sync service and stored settings
 * to show the connection state and prefill the name. The view model raises ServerRequested for the
 * connect step and Finished after a successful save.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Erststart-Assistent: Sprache, Thema, optionaler PIN-Sperrbildschirm.</summary>
public sealed partial class OnboardingViewModel : ViewModelBase
{
    private readonly IDataStore _store;
    private readonly DesktopAppLock _appLock;
    private readonly DesktopSyncService _sync;

    [ObservableProperty]
    private bool _serverConnected;

    [ObservableProperty]
    private string _serverConnectedText = "";
    [ObservableProperty] private string _professionalName = "";
    [ObservableProperty] private int _themeIndex;
    [ObservableProperty] private int _languageIndex = Desktop.Localization.Localizer.Instance.LanguageIndex;
    [ObservableProperty] private bool _enableLock = true;
    [ObservableProperty] private string _pin = "";
    [ObservableProperty] private string _pinConfirm = "";
    [ObservableProperty] private string _lockError = "";

    public string[] Languages { get; } = Desktop.Localization.Localizer.DisplayNames;

    public string[] Themes =>
    [
        Desktop.Localization.Localizer.T("Theme_System"),
        Desktop.Localization.Localizer.T("Theme_Light"),
        Desktop.Localization.Localizer.T("Theme_Dark"),
    ];

    public bool BiometricAvailable { get; } = DesktopBiometrics.IsAvailable();
    public string BiometricLabel => DesktopBiometrics.Label;

    public event Action? Finished;
    public event Action? ServerRequested;

    public OnboardingViewModel(IDataStore store, DesktopAppLock appLock, DesktopSyncService sync)
    {
        _store = store;
        _appLock = appLock;
        _sync = sync;
    }

    public void RefreshServerConnected()
    {
        // A non-null server label counts as connected, and the same label is put into the
        // localized status text.
        ServerConnected = _sync.ServerLabel is not null;
        ServerConnectedText = _sync.ServerLabel is not null
            ? string.Format(Desktop.Localization.Localizer.T("Server_ConnectedTo"), _sync.ServerLabel)
            : "";
    }

    public async Task PullProfileFromServerAsync()
    {
        var settings = await _store.GetSettingsAsync();
        // Fills the name only while the field is blank, so a name the user already typed is never
        // overwritten.
        if (string.IsNullOrWhiteSpace(ProfessionalName) && !string.IsNullOrWhiteSpace(settings.ProfessionalName))
            ProfessionalName = settings.ProfessionalName.Trim();
    }

    [RelayCommand]
    private void ConnectServer() => ServerRequested?.Invoke();

    [RelayCommand]
    private async Task FinishAsync()
    {
        LockError = "";
        string? pin = null;
        if (EnableLock)
        {
            pin = (Pin ?? "").Trim();
            // A PIN must have at least six characters, all digits: "12345" and "12a456" are
            // rejected, while "123456" passes.
            if (pin.Length < 6 || !pin.All(char.IsDigit))
            {
                LockError = Desktop.Localization.Localizer.T("Pin_TooShort");
                return;
            }
            if (pin != (PinConfirm ?? "").Trim())
            {
                LockError = Desktop.Localization.Localizer.T("Pin_Mismatch");
                return;
            }
        }

        var s = await _store.GetSettingsAsync();
        // A blank name keeps any stored name when a server URL is set, and clears it only for
        // local-only use.
        if (!string.IsNullOrWhiteSpace(ProfessionalName))
            s.ProfessionalName = ProfessionalName.Trim();
        else if (string.IsNullOrEmpty(s.ServerBaseUrl))
            s.ProfessionalName = null;

        s.Theme = (AppTheme)ThemeIndex;
        // The index is clamped into the code table, so -1 picks the first code and an oversized
        // index picks the last.
        s.UiLanguage = Desktop.Localization.Localizer.Codes[Math.Clamp(LanguageIndex, 0, Desktop.Localization.Localizer.Codes.Length - 1)];
        s.OnboardingCompleted = true;

        // The pin is non-null only when the lock is on and both checks passed.
        if (EnableLock && pin is not null)
        {
            await _appLock.SetPinAsync(pin);
            s.AppLockEnabled = true;
            // Biometric unlock is switched on only together with the PIN lock, and only when the
            // device offers it.
            s.BiometricUnlockEnabled = BiometricAvailable;
        }
        else
        {
            s.AppLockEnabled = false;
            s.BiometricUnlockEnabled = false;
        }

        // Settings are saved before the theme is applied and Finished is raised.
        await _store.SaveSettingsAsync(s);
        App.ApplyTheme(s.Theme);
        Finished?.Invoke();
    }

    /// <summary>
    /// Each picker change switches the live UI language, using the same clamping as the save step.
    /// </summary>
    partial void OnLanguageIndexChanged(int value) =>
        Desktop.Localization.Localizer.Instance.SetLanguage(
            Desktop.Localization.Localizer.Codes[Math.Clamp(value, 0, Desktop.Localization.Localizer.Codes.Length - 1)]);
}
