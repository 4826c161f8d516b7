using System;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalneRen.Client.Core;

/// <summary>DI registration for the shared licensing client.</summary>
public static class ClientLicensingServiceCollectionExtensions
{
    /// <summary>
    /// Registers the shared client services. Platform bindings for
    /// <see cref="IUserIdentityProvider"/>, <see cref="ISecureKeyValueStore"/> and
    /// <see cref="IPurchaseService"/> must be registered by the app before calling this;
    /// the standalone identity fallback and the <see cref="NullPurchaseService"/>
    /// default are only added when missing.
    /// </summary>
    /// <param name="services">The DI container.</param>
    /// <param name="configure">Options binding for the licensing <see cref="System.Uri"/>.</param>
    public static IServiceCollection AddFokusLicensingClient(
        this IServiceCollection services,
        Action<LicensingClientOptions> configure)
    {
        services.Configure(configure);
        // Shared clock for lease expiry, replaceable in tests by registering another TimeProvider.
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton(sp =>
        {
            var options = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<LicensingClientOptions>>().Value;
            // One client for the whole container, with a 20-second request timeout.
            return new LicensingApiClient(new HttpClient { BaseAddress = options.BaseUri, Timeout = TimeSpan.FromSeconds(20) });
        });
        // Unscoped cache and key store: the default registrations use one slot regardless of any
        // organization connection.
        services.AddSingleton<ILicenseCache, LicenseCache>();
        services.AddSingleton<IDeviceKeyStore, SoftwareDeviceKeyStore>();
        // The household subject is always registered, so an organization can be linked
        // on this device later. Resolved once, so every service shares the same instance.
        services.AddSingleton<StandaloneUserIdentityProvider>();
        // Added only when the app has not bound IUserIdentityProvider, and then forwards to the
        // same standalone singleton instead of creating a second one.
        services.TryAddIdentityProvider();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IFeatureGate, FeatureGate>();
        services.AddSingleton<IDeviceManagementService, DeviceManagementService>();
        services.AddSingleton<IProBillingService, ProBillingService>();
        services.AddSingleton<IStandaloneRecoveryService, StandaloneRecoveryService>();
        services.AddSingleton<ILicenseIdentityDeletionService, LicenseIdentityDeletionService>();
        // TryAdd keeps an app-registered purchase service; the no-op is used only when none
        // exists.
        services.TryAddSingleton<IPurchaseService, NullPurchaseService>();
        return services;
    }

    /// <summary>
    /// Registers the two Pro services for a shell that may be connected to an organization
    /// at the time of a call: <paramref name="connected"/> decides the slot per call.
    /// Billing always targets the PERSONAL account.
    /// </summary>
    public static IServiceCollection AddPersonalLicensingServices(
        this IServiceCollection services,
        Func<System.IServiceProvider, Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<bool>>> connected)
    {
        // Registered again after AddFokusLicensingClient, so this later registration is the one
        // resolved for the single interface.
        services.AddSingleton<IProBillingService>(sp =>
        {
            // Each service gets its own wrapper over the personal slot; both share the singleton
            // migration, so the legacy move still runs once.
            var keys = sp.GetRequiredService<LicenseSlotMigration>().PersonalDeviceKeys(connected(sp));
            // A separate API client is used so base-URI overrides on the shared client do not
            // affect billing.
            return new ProBillingService(PersonalApi(sp), sp.GetRequiredService<StandaloneUserIdentityProvider>(), keys);
        });
        services.AddSingleton<IStandaloneRecoveryService>(sp =>
        {
            var keys = sp.GetRequiredService<LicenseSlotMigration>().PersonalDeviceKeys(connected(sp));
            return new StandaloneRecoveryService(PersonalApi(sp), sp.GetRequiredService<StandaloneUserIdentityProvider>(), keys);
        });
        return services;
    }

    private static LicensingApiClient PersonalApi(IServiceProvider sp)
    {
        var options = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<LicensingClientOptions>>().Value;
        return new LicensingApiClient(new HttpClient { BaseAddress = options.BaseUri, Timeout = TimeSpan.FromSeconds(20) });
    }

    private static void TryAddIdentityProvider(this IServiceCollection services)
    {
        // Checks registrations by service type only, so any prior binding, of any lifetime, wins.
        if (services.Any(d => d.ServiceType == typeof(IUserIdentityProvider)))
        {
            return;
        }

        services.AddSingleton<IUserIdentityProvider>(sp =>
            sp.GetRequiredService<StandaloneUserIdentityProvider>());
    }
}
