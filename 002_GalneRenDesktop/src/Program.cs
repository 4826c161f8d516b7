using Avalonia;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // A requested reset runs before anything opens the data folder; one left unfinished
        // refuses the start.
        var appData = DesktopHost.ResolveAppData();
        DesktopReset.ApplyIfRequested(appData);
        if (DesktopReset.BlocksStartup(appData)) return;
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
