/*
 * Opens the main window over the shared app services, raises each menu item's Click event, and
 * expects one owned window of the mapped type. Closing that window and running the dispatcher's
 * jobs before the next click keeps OwnedWindows at one, which Assert.Single depends on.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>The windows the main window's menu opens, over the app's own services on a fresh data folder.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class MainWindowMenuTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task Each_menu_entry_opens_its_window_over_the_main_window()
    {
        var main = new MainWindow { DataContext = Get<ShellViewModel>() };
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
            // The window may open only after an await, so the test waits until one is owned.
            await SettleAsync(() => main.OwnedWindows.Count > 0);
            var opened = Assert.Single(main.OwnedWindows);
            Assert.IsType(window, opened);
            opened.Close();
            // Lets the close finish so the window leaves OwnedWindows before the next item is
            // clicked.
            Dispatcher.UIThread.RunJobs();
        }
        main.Close();
    }
}
