/*
 * Drives PinChangeViewModel over a temp store and a DesktopAppLock on the same folder. Saving a
 * first PIN closes the dialog, stores the PIN and switches AppLockEnabled on in settings. Changing
 * a PIN needs the current one and rejects a short new one; the refusal shows in Status as
 * localized text while the old PIN keeps working.
 */
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Tests.Infrastructure;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>Setting and changing the app-lock PIN from the PIN dialog.</summary>
public sealed class PinChangeTests : IAsyncLifetime
{
    private readonly TempStore _temp = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _temp.DisposeAsync();

    [Fact]
    public async Task A_first_pin_switches_the_lock_on_and_then_locks_the_window_until_it_is_entered()
    {
        var store = await _temp.OpenAsync();
        var settings = await store.GetSettingsAsync();
        // The lock starts off so the test can see that saving a first PIN switches it on.
        settings.AppLockEnabled = false;
        await store.SaveSettingsAsync(settings);
        var appLock = new DesktopAppLock(new DesktopBlobPaths(_temp.Root));
        var vm = new PinChangeViewModel(store, appLock);
        var closed = false;
        vm.RequestClose += () => closed = true;
        // ActivateAsync runs before HasPin is read.
        await vm.ActivateAsync();
        Assert.False(vm.HasPin);

        vm.NewPin = "482916";
        vm.ConfirmPin = "482916";
        // No CurrentPin is set, because none exists yet.
        await vm.SaveCommand.ExecuteAsync(null);

        Assert.True(closed);
        Assert.True(appLock.HasPin);
        Assert.True((await store.GetSettingsAsync()).AppLockEnabled);
        appLock.Lock();
        Assert.False(await appLock.VerifyPinAsync("111111"));
        Assert.True(appLock.IsLocked);
        Assert.True(await appLock.VerifyPinAsync("482916"));
        Assert.False(appLock.IsLocked);
    }

    [Fact]
    public async Task A_new_pin_is_refused_without_the_current_one_and_when_too_short()
    {
        var store = await _temp.OpenAsync();
        var appLock = new DesktopAppLock(new DesktopBlobPaths(_temp.Root));
        await appLock.SetPinAsync("482916");
        var vm = new PinChangeViewModel(store, appLock);
        await vm.ActivateAsync();

        vm.CurrentPin = "000000";
        vm.NewPin = "135790";
        vm.ConfirmPin = "135790";
        await vm.SaveCommand.ExecuteAsync(null);
        // A wrong current PIN yields the localized Pin_CurrentWrong text.
        Assert.Equal(GalneRen.Desktop.Localization.Localizer.T("Pin_CurrentWrong"), vm.Status);

        vm.CurrentPin = "482916";
        // Right current PIN but only four digits: refused as too short, whereas the six-digit PINs
        // above are accepted.
        vm.NewPin = vm.ConfirmPin = "1357";
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal(GalneRen.Desktop.Localization.Localizer.T("Pin_TooShort"), vm.Status);

        // Neither refused save changed the stored PIN.
        Assert.True(await appLock.VerifyPinAsync("482916"));
    }
}
