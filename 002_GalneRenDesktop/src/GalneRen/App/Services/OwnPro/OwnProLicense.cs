using GalneRen.Client.Core;
using Microsoft.Extensions.Logging;

namespace GalneRen.App.Services.OwnPro;

/// <summary>
/// The app-owned "Pro" licence (<c>ManagedActivity</c> + <c>ManagedGroupware</c>)
/// - completely separate from the TheServer connection licence, with its OWN
/// slot selector and license cache. Built on the very same
/// <see cref="LicenseService"/>, so it carries no second licence implementation,
/// no second cache, no box allowlist.
/// </summary>
public sealed class OwnProLicense
{
    private readonly LicenseService _service;
    private readonly OwnProLinker _linker;

    public OwnProLicense(
        StandaloneUserIdentityProvider identities,
        LicenseSlotMigration slots,
        AppState appState,
        Microsoft.Extensions.Options.IOptions<LicensingClientOptions> options,
        TimeProvider clock,
        Microsoft.Extensions.Logging.ILoggerFactory loggers)
    {
        // This is a function, not a bool. Connection state is read whenever the slot code invokes
        // it, not fixed when this object is built.
        var standaloneMode = ServerConnection.Predicate(appState);
        // The service and the linker get the same key set, so a link is made with the keys whose
        // lease the service later reads.
        var keys = slots.PersonalDeviceKeys(standaloneMode);
        _service = new LicenseService(
            NewApi(options.Value),
            identities,
            keys,
            slots.PersonalLicenseCache(standaloneMode, clock),
            clock, options,
            loggers.CreateLogger<LicenseService>());
        // Each NewApi call creates its own HttpClient, so the service and the linker never share
        // one.
        _linker = new OwnProLinker(NewApi(options.Value), identities, keys);
    }

    public LicenseStatus Current => _service.Current;

    /// <summary>Cheapest read - current cache state only, never the network.</summary>
    public Task<LicenseStatus> GetStatusAsync(CancellationToken ct = default)
        => _service.GetStatusAsync(ct);

    /// <summary>Cache, proof-of-possession lease, then a successful provider result.</summary>
    public Task<LicenseStatus> RefreshAsync(bool forceProviderRefresh = false, CancellationToken ct = default)
        => _service.RefreshAsync(forceProviderRefresh, ct);

    /// <summary>
    /// Drops the cached personal lease so the feature gates re-evaluate
    /// against the server's fresh uplink verdict (used right after linking).
    /// </summary>
    public Task<LicenseStatus> DiscardCachedLeaseAsync(CancellationToken ct = default)
        => _service.DiscardCachedLeaseAsync(ct);

    public Task<Licensing.Contracts.ProLinkResponse> LinkAsync(
        string linkRequest, Uri licensingBaseUri, bool explicitRequest, CancellationToken ct = default)
        => _linker.LinkAsync(linkRequest, licensingBaseUri, explicitRequest, ct);

    private static LicensingApiClient NewApi(LicensingClientOptions options)
        => new(new System.Net.Http.HttpClient { BaseAddress = options.BaseUri, Timeout = TimeSpan.FromSeconds(20) });
}
