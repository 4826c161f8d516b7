using Avalonia.Headless.XUnit;
using DesktopApp = GalneRen.Desktop.App;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>
/// Settings saved in the settings window, read again after a restart. The language switch changes
/// process-wide state, so this runs alone (which also keeps its app services to itself).
/// </summary>
[Collection(nameof(LanguageState))]
public sealed class SettingsTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task Saved_settings_and_the_language_hold_across_a_restart()
    {
        using var _ = new LanguageRestore();
        var settings = Get<SettingsViewModel>();
        await settings.LoadAsync();
        settings.ProfessionalName = "Anna Muster";
        settings.BirthdayRemindersEnabled = false;
        settings.LanguageIndex = Localizer.IndexOf("en");
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.False(settings.IsDirty);
        Assert.Equal("Save", Localizer.T("Common_Save"));
        var stored = await Store.GetSettingsAsync();
        stored.OnboardingCompleted = true;
        stored.AppLockEnabled = false;
        await Store.SaveSettingsAsync(stored);

        // The next start: new services on the same folder, the main window as the app opens it.
        Localizer.Instance.SetLanguage("de");
        DesktopApp.Services = DesktopHost.Build();
        var main = new DesktopApp().CreateMainWindow(null);
        main.Show();
        await SettleAsync(() => Localizer.Instance.LanguageCode == "en");
        Assert.Equal("en", Localizer.Instance.LanguageCode);
        main.Close();

        var reloaded = Get<SettingsViewModel>();
        await reloaded.LoadAsync();
        Assert.Equal("Anna Muster", reloaded.ProfessionalName);
        Assert.False(reloaded.BirthdayRemindersEnabled);
        Assert.Equal(Localizer.IndexOf("en"), reloaded.LanguageIndex);
    }
}
