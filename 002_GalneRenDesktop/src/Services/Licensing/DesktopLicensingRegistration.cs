using GalneRen.Client.Core;
using GalneRen.Core.Domain;
using GalneRen.Licensing.Contracts;
using GalneRen.Server.Contracts;
using GalneRen.App.Services;
using GalneRen.App.Services.OwnPro;
using GalneRen.App.Services.Sync;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>
/// Desktop client-licensing composition (LICENSING.md A 10). Personal PRO stores the device key and
/// the licence cache under the user namespace; organisation PRO stores separate ones under
/// <c>org</c>. Each namespace is selected by the local connection flag, so a user switching between
/// personal and organisation PRO cannot reuse one server's cached authorization against the other.
/// </summary>
public static class DesktopLicensingRegistration
{
    /// <summary>
    /// Both the device key and the licence cache get a user slot and an "org" slot in the same
    /// secure store. The connection predicate picks the slot on each call, and the shared
    /// LicenseSlotMigration singleton serves both stores.
    /// </summary>
    public static IServiceCollection AddDesktopLicensing(this IServiceCollection services)
    {
        services.AddSingleton<LicenseSlotMigration>();
        services.AddSingleton<IDeviceKeyStore>(sp =>
        {
            var secureStore = sp.GetRequiredService<ISecureKeyValueStore>();
            return new ConnectionScopedDeviceKeyStore(
                ServerConnected(sp),
                new SoftwareDeviceKeyStore(secureStore),
                new SoftwareDeviceKeyStore(secureStore, "org"),
                sp.GetRequiredService<LicenseSlotMigration>());
        });
        services.AddSingleton<ILicenseCache>(sp =>
        {
            var secureStore = sp.GetRequiredService<ISecureKeyValueStore>();
            var timeProvider = sp.GetRequiredService<TimeProvider>();
            // Trusts only the embedded release root keys, never server-provided ones; with none
            // embedded it accepts no lease (CreateProduction would throw instead).
            var trust = new LicensingTrustAnchor(LicensingTrustAnchor.LoadEmbeddedProductionRootKeys(), trustServerProvidedKeys: false);
            return new ConnectionScopedLicenseCache(
                ServerConnected(sp),
                new LicenseCache(secureStore, timeProvider, trust),
                new LicenseCache(secureStore, timeProvider, trust, slot: "org"),
                sp.GetRequiredService<LicenseSlotMigration>());
        });

        // LicenseService is registered as its concrete type so that the composite and the enforcer
        // can take the primary slot directly.
        services.AddSingleton(sp =>
            ActivatorUtilities.CreateInstance<LicenseService>(
                sp));
        services.AddSingleton<OwnProLicense>();
        services.AddSingleton<ServerApiClientFactory>();
        services.AddSingleton<OwnProCoordinator>();
        // Resolves to the coordinator singleton, so both service types share one instance and its
        // link state.
        services.AddSingleton<IOwnProLinkGate>(sp => sp.GetRequiredService<OwnProCoordinator>());
        services.AddSingleton<ILicenseService>(sp => new CompositeLicenseService(
            sp.GetRequiredService<LicenseService>(),
            sp.GetRequiredService<OwnProLicense>(),
            sp.GetRequiredService<GalneRen.App.Services.AppState>()));

        // The enforcer is given the concrete primary LicenseService, not the composite
        // ILicenseService.
        services.AddSingleton(sp => ActivatorUtilities.CreateInstance<LicenseEnforcer>(
            sp,
            sp.GetRequiredService<LicenseService>()));

        ClientLicensingServiceCollectionExtensions.AddPersonalLicensingServices(
            services,
            ServerConnected);

        services.AddSingleton<DesktopProAccount>();
        services.AddSingleton<DesktopCheckoutWatcher>();
        return services;
    }

    /// <summary>
    /// Returns a function rather than a bool, so the connection flag is read when the function is
    /// called, not fixed at registration.
    /// </summary>
    private static Func<CancellationToken, Task<bool>> ServerConnected(IServiceProvider sp)
    {
        return GalneRen.App.Services.OwnPro.ServerConnection.Predicate(sp.GetRequiredService<GalneRen.App.Services.AppState>());
    }

    internal static bool IsConnected(WorkspaceSettings settings)
        => GalneRen.App.Services.OwnPro.ServerConnection.IsConnected(settings);
}
