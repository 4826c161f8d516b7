/*
 * Registers the updater's services as singletons and keeps its state file at
 * appData/update-check.json. DesktopUpdateService receives the server URL and the update target as
 * delegates. The profile service is therefore resolved, and the target computed, only when the
 * service asks for them. CacheRoot chooses the download folder. It uses appData/updates when
 * FF_DESKTOP_APPDATA is set, and otherwise LocalApplicationData/GalneRen/updates. It falls back to
 * appData/updates when that system folder path comes back empty.
 */
using GalneRen.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// DI wiring for the desktop updater.
/// </summary>
public static class DesktopUpdateRegistration
{
    public static IServiceCollection AddDesktopUpdates(this IServiceCollection services, string appData)
    {
        // Lazy evaluates DesktopUpdateTarget.Current at most once, on first use, and the closure
        // below shares that single result.
        var target = new Lazy<string?>(DesktopUpdateTarget.Current);
        services.AddSingleton<DesktopUpdateOptions>(_ => DesktopUpdateOptions.CreateDefault());
        services.AddSingleton(_ => new UpdateStateStore(Path.Combine(appData, "update-check.json")));
        services.AddSingleton(sp => new UpdateChecker(sp.GetRequiredService<DesktopUpdateOptions>()));
        services.AddSingleton(sp => new UpdateDownloader(
            sp.GetRequiredService<DesktopUpdateOptions>(), CacheRoot(appData)));
        // The launcher implementation is picked for the running platform once, when the singleton
        // is first resolved.
        services.AddSingleton<IUpdateInstallerLauncher>(_ => UpdateInstallerLauncher.ForCurrentPlatform(appData));
        services.AddSingleton(sp => new DesktopUpdateService(
            sp.GetRequiredService<DesktopUpdateOptions>(),
            sp.GetRequiredService<UpdateStateStore>(),
            sp.GetRequiredService<UpdateChecker>(),
            sp.GetRequiredService<UpdateDownloader>(),
            sp.GetRequiredService<IUpdateInstallerLauncher>(),
            () => sp.GetRequiredService<IServerProfileService>().Current?.BaseUrl,
            () => target.Value));
        services.AddSingleton(_ => new UnsavedChangesTracker());
        services.AddSingleton<IUpdateUi, DesktopUpdateUi>();
        services.AddSingleton<UpdateBannerViewModel>();
        return services;
    }

    /// <summary>
    /// The update cache is inside the production profile by default. A separate fixture
    /// root must therefore also separate updates, locks and downloaded installers.
    /// </summary>
    public static string CacheRoot(string appData) =>
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("FF_DESKTOP_APPDATA"))
            ? Path.Combine(appData, "updates")
            : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) is { Length: > 0 } local
                ? Path.Combine(local, "GalneRen", "updates")
                : Path.Combine(appData, "updates");
}
