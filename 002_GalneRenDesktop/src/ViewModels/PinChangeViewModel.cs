/*
 * Lets the user set, change or remove the app PIN while keeping the stored AppLockEnabled setting
 * in step with whether a PIN exists. ActivateAsync refreshes HasPin from the lock and clears all
 * inputs before each use. Each command either reports a problem through Status and stays open, or
 * finishes by raising RequestClose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Dialog for setting, changing and removing the app PIN.</summary>
public sealed partial class PinChangeViewModel : ViewModelBase
{
    private readonly IDataStore _store;
    private readonly DesktopAppLock _appLock;

    [ObservableProperty] private bool _hasPin;
    [ObservableProperty] private string _currentPin = "";
    [ObservableProperty] private string _newPin = "";
    [ObservableProperty] private string _confirmPin = "";
    [ObservableProperty] private string _status = "";

    public PinChangeViewModel(IDataStore store, DesktopAppLock appLock)
    {
        _store = store;
        _appLock = appLock;
    }

    public event Action? RequestClose;

    public Task ActivateAsync()
    {
        HasPin = _appLock.HasPin;
        // Clearing the fields on every activation keeps PINs typed during an earlier opening from
        // reappearing.
        CurrentPin = "";
        NewPin = "";
        ConfirmPin = "";
        Status = "";
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task Save()
    {
        // With no PIN set, verification is skipped, so a first PIN can be created without any
        // current PIN.
        if (_appLock.HasPin && !await _appLock.VerifyPinAsync(CurrentPin))
        {
            Status = Localizer.T("Pin_CurrentWrong");
            return;
        }

        // Only a minimum length is enforced: "12345" is rejected and "123456" passes.
        if (NewPin.Length < 6)
        {
            Status = Localizer.T("Pin_TooShort");
            return;
        }

        if (NewPin != ConfirmPin)
        {
            Status = Localizer.T("Pin_Mismatch");
            return;
        }

        await _appLock.SetPinAsync(NewPin);

        // Setting a PIN implies the lock is switched on.
        var settings = await _store.GetSettingsAsync();
        // The settings are written only when the flag actually changes.
        if (!settings.AppLockEnabled)
        {
            settings.AppLockEnabled = true;
            await _store.SaveSettingsAsync(settings);
        }

        RequestClose?.Invoke();
    }

    [RelayCommand]
    private async Task Remove()
    {
        if (_appLock.HasPin && !await _appLock.VerifyPinAsync(CurrentPin))
        {
            Status = Localizer.T("Pin_RemoveNeedsCurrent");
            return;
        }

        // The flag is switched off after clearing, so the lock is not left enabled without a PIN.
        _appLock.ClearPin();

        var settings = await _store.GetSettingsAsync();
        if (settings.AppLockEnabled)
        {
            settings.AppLockEnabled = false;
            await _store.SaveSettingsAsync(settings);
        }

        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}
