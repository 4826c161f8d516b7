using GalneRen.App.Services;
using GalneRen.App.Services.Sync;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Infrastructure.Persistence.Sync;
using GalneRen.Sync.Client;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Licensing;
using GalneRen.Desktop.ViewModels;
using GalneRen.Tests.Servers;
using Microsoft.Extensions.DependencyInjection;
using DesktopApp = GalneRen.Desktop.App;

namespace GalneRen.Tests.Desktop.Connected;

/// <summary>
/// The desktop's services as the program builds them on a data folder of their own, pointed at the
/// stand-in's licensing server, support address and update feed.
/// </summary>
internal sealed class ConnectedDesktop : IAsyncDisposable
{
    private static readonly string[] Settings =
    [
        DesktopHost.AppDataEnvironmentVariable, LicensingEndpoint.EnvironmentVariable,
        "FF_UPDATE_FEED_ENDPOINT", "FF_UPDATE_ALLOWED_HOSTS", "FF_UPDATE_STARTUP_DELAY_SECONDS",
    ];

    private readonly ServiceProvider _services;

    private ConnectedDesktop(string appData, ServiceProvider services)
    {
        AppData = appData;
        _services = services;
    }

    public string AppData { get; }

    public IServiceProvider Services => _services;

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>Builds the app's services on a fresh data folder and makes them the app's.</summary>
    public static async Task<ConnectedDesktop> StartAsync(StandIn server)
    {
        var appData = Directory.CreateTempSubdirectory("desktop-").FullName;
        Environment.SetEnvironmentVariable(DesktopHost.AppDataEnvironmentVariable, appData);
        Environment.SetEnvironmentVariable(LicensingEndpoint.EnvironmentVariable, server.LicensingUrl.ToString());
        Environment.SetEnvironmentVariable("FF_UPDATE_FEED_ENDPOINT", server.OrgUrl + "GetFocusFamilyVersions");
        Environment.SetEnvironmentVariable("FF_UPDATE_ALLOWED_HOSTS", "127.0.0.1");
        Environment.SetEnvironmentVariable("FF_UPDATE_STARTUP_DELAY_SECONDS", "0");
        var desktop = new ConnectedDesktop(appData, (ServiceProvider)DesktopHost.Build());
        DesktopApp.Services = desktop.Services;
        await desktop.Get<AppState>().EnsureInitializedAsync();
        return desktop;
    }

    /// <summary>
    /// Connects to the organisation server and signs in through the server window's view model; the
    /// sync that follows the sign-in registers the device and stops at the licence gate.
    /// </summary>
    public async Task SignInAsync(StandIn server)
    {
        var connect = Get<ServerConnectViewModel>();
        connect.Load();
        connect.ServerUrl = server.OrgUrl.ToString();
        await connect.ConnectServerCommand.ExecuteAsync(null);
        connect.LoginEmail = "fachkraft@example.org";
        connect.LoginPassword = "galneren";
        await connect.ServerLoginCommand.ExecuteAsync(null);
        Assert.True(Get<DesktopServerAuth>().IsAuthenticated, connect.ServerStatus);
    }

    /// <summary>
    /// Runs <paramref name="work"/> behind the licence gate: with the program's signed-in server
    /// client, as DesktopSyncService builds it for the steps past the gate.
    /// </summary>
    public async Task<T> BehindTheGateAsync<T>(Func<ServerApiClient, ServerProfile, Task<T>> work)
    {
        var profile = Get<IServerProfileService>().Current!;
        using var http = new HttpClient { BaseAddress = new Uri(profile.BaseUrl.TrimEnd('/') + "/") };
        var api = new ServerApiClient(http, Get<DesktopServerAuth>(),
            new DeviceProofSigner(new SecureStoreDeviceProofKeyStorage(Get<ISecureKeyValueStore>())))
            { DeviceId = Get<AppState>().Settings.ServerDeviceId };
        return await work(api, profile);
    }

    /// <summary>A sync pass past the gate: the program's sync engine over its own sync store.</summary>
    public Task<SyncOutcome> SyncBehindTheGateAsync() => BehindTheGateAsync(async (api, profile) =>
    {
        var local = (StoreSyncLocalStore)Get<ISyncScopeManager>();
        await local.EnsureAllCasesSyncedAsync();
        return await new SyncEngine(api, local, profile).SyncAsync();
    });

    public async ValueTask DisposeAsync()
    {
        DesktopApp.Services = null;
        await _services.DisposeAsync();
        foreach (var name in Settings)
            Environment.SetEnvironmentVariable(name, null);
        DesktopCrashPaths.OverrideRoot = null;
        try { Directory.Delete(AppData, true); } catch (IOException) { }
    }
}
