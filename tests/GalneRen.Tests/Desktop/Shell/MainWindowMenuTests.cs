using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GalneRen.App.Services;
using DesktopApp = GalneRen.Desktop.App;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>The windows the main window's menu opens, over the app's own services on a fresh data folder.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class MainWindowMenuTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory("menu-").FullName;

    public MainWindowMenuTests()
    {
        Environment.SetEnvironmentVariable(DesktopHost.AppDataEnvironmentVariable, _appData);
        DesktopApp.Services = DesktopHost.Build();
    }

    public void Dispose()
    {
        try { Directory.Delete(_appData, true); } catch (IOException) { }
    }

    [AvaloniaFact]
    public async Task Each_menu_entry_opens_its_window_over_the_main_window()
    {
        await DesktopApp.Services!.GetRequiredService<AppState>().EnsureInitializedAsync();
        var main = new MainWindow { DataContext = DesktopApp.Services!.GetRequiredService<ShellViewModel>() };
        main.Show();
        var expected = new Dictionary<string, Type>
        {
            ["SettingsMenuItem"] = typeof(SettingsWindow),
            ["PinMenuItem"] = typeof(PinChangeWindow),
            ["ServerMenuItem"] = typeof(ServerConnectWindow),
            ["LicenseMenuItem"] = typeof(LicenseWindow),
            ["DataRoomMenuItem"] = typeof(DataRoomWindow),
            ["BirthdaysMenuItem"] = typeof(BirthdaysWindow),
            ["SupportMenuItem"] = typeof(SupportWindow),
            ["AboutMenuItem"] = typeof(AboutWindow),
        };

        foreach (var (item, window) in expected)
        {
            main.FindControl<MenuItem>(item)!.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            for (var i = 0; i < 200 && main.OwnedWindows.Count == 0; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(10);
            }
            var opened = Assert.Single(main.OwnedWindows);
            Assert.IsType(window, opened);
            opened.Close();
            Dispatcher.UIThread.RunJobs();
        }
        main.Close();
    }
}
