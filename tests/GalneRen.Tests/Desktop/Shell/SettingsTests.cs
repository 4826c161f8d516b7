using System.Globalization;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GalneRen.Core.Abstractions;
using DesktopApp = GalneRen.Desktop.App;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Tests.Desktop;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>
/// Settings saved in the settings window, read again after a restart. The language switch changes
/// process-wide state, so this runs alone (which also keeps its app services to itself).
/// </summary>
[Collection(nameof(LanguageState))]
public sealed class SettingsTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory("settings-").FullName;
    private readonly string _language = Localizer.Instance.LanguageCode;
    private readonly CultureInfo? _culture = CultureInfo.DefaultThreadCurrentCulture;
    private readonly CultureInfo? _uiCulture = CultureInfo.DefaultThreadCurrentUICulture;

    public SettingsTests() => Environment.SetEnvironmentVariable(DesktopHost.AppDataEnvironmentVariable, _appData);

    public void Dispose()
    {
        Localizer.Instance.SetLanguage(_language);
        CultureInfo.DefaultThreadCurrentCulture = _culture;
        CultureInfo.DefaultThreadCurrentUICulture = _uiCulture;
        try { Directory.Delete(_appData, true); } catch (IOException) { }
    }

    [AvaloniaFact]
    public async Task Saved_settings_and_the_language_hold_across_a_restart()
    {
        var services = DesktopHost.Build();
        var settings = services.GetRequiredService<SettingsViewModel>();
        await settings.LoadAsync();
        settings.ProfessionalName = "Anna Muster";
        settings.BirthdayRemindersEnabled = false;
        settings.LanguageIndex = Localizer.IndexOf("en");
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.False(settings.IsDirty);
        Assert.Equal("Save", Localizer.T("Common_Save"));
        var store = services.GetRequiredService<IDataStore>();
        var stored = await store.GetSettingsAsync();
        stored.OnboardingCompleted = true;
        stored.AppLockEnabled = false;
        await store.SaveSettingsAsync(stored);

        // The next start: new services on the same folder, the main window as the app opens it.
        Localizer.Instance.SetLanguage("de");
        DesktopApp.Services = DesktopHost.Build();
        var main = new DesktopApp().CreateMainWindow(null);
        main.Show();
        for (var i = 0; i < 200 && Localizer.Instance.LanguageCode != "en"; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.Equal("en", Localizer.Instance.LanguageCode);
        main.Close();

        var reloaded = DesktopApp.Services.GetRequiredService<SettingsViewModel>();
        await reloaded.LoadAsync();
        Assert.Equal("Anna Muster", reloaded.ProfessionalName);
        Assert.False(reloaded.BirthdayRemindersEnabled);
        Assert.Equal(Localizer.IndexOf("en"), reloaded.LanguageIndex);
    }
}
