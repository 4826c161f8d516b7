/*
 * Builds the licensing client's services over one in-memory secure store, pointed at the fixture's
 * licensing server. Creating a standalone identity is refused with identity.invalid, and a refresh
 * then reports no identity. Once a user id is written under ffl.user.id, the refresh reports an
 * identity but no premium, and carries the same error code.
 */
using GalneRen.Client.Core;
using GalneRen.Tests.Licensing;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GalneRen.Tests.Servers;

/// <summary>The licensing client against the licensing server stand-in, which issues no licence.</summary>
public class LicensingStandInTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task TheLicenceAndANewAccountAreRefused()
    {
        var store = new MemorySecureStore();
        var api = new LicensingApiClient(new HttpClient { BaseAddress = server.LicensingUrl });
        var options = Options.Create(new LicensingClientOptions());
        var identities = new StandaloneUserIdentityProvider(store, api, options);
        var service = new LicenseService(api, identities, new SoftwareDeviceKeyStore(store),
            new LicenseCache(store, TimeProvider.System, new LicensingTrustAnchor([], false)), TimeProvider.System, options, NullLogger<LicenseService>.Instance);

        var refused = await Assert.ThrowsAsync<LicensingApiException>(() => identities.EnsureCreatedAsync());
        Assert.Equal("identity.invalid", refused.Code);
        Assert.False((await service.RefreshAsync()).HasIdentity);

        // Seeding the id directly lets the refresh reach the server with an identity, even though
        // account creation was refused.
        store.Values["ffl.user.id"] = Guid.NewGuid().ToString("D");
        var status = await service.RefreshAsync();

        Assert.True(status.HasIdentity);
        Assert.False(status.PremiumActive);
        Assert.Equal("identity.invalid", status.Error);
    }
}
