/*
 * Drives LicenseService against a fake licensing server that answers every request with one fixed
 * status and an optional problem body. Each test builds the service over a shared in-memory secure
 * store that holds the user id, a movable clock, and a cache that trusts only the root test key.
 * The store can be seeded with a trial lease signed by that root key. The tests cover a refusal
 * with nothing cached, a hard refusal that removes the cached lease, and an unreachable server,
 * where the cached lease carries on until its grace runs out.
 */
using System.Net;
using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GalneRen.Tests.Licensing;

public class LicenseServiceTests
{
    private readonly Guid _user = Guid.NewGuid();
    private readonly MemorySecureStore _store = new();
    private readonly TestClock _clock = new(TestLeases.Start);
    private readonly ThrowawayKey _root = new("root");

    /// <summary>
    /// The user id is written into the store first, so the status reports an identity even when the
    /// server refuses.
    /// </summary>
    private (LicenseService Service, FixedAnswerHandler Server) Build(HttpStatusCode status, string? problem = null)
    {
        _store.Values["ffl.user.id"] = _user.ToString("D");
        var server = new FixedAnswerHandler(status, problem);
        // The handler answers every request in memory, so nothing is sent to the loopback address.
        var api = new LicensingApiClient(new HttpClient(server) { BaseAddress = new Uri("http://127.0.0.1:9/") });
        var options = Options.Create(new LicensingClientOptions());
        // The cache trusts only the root key, which is the key CacheTrialLeaseAsync signs with.
        var cache = new LicenseCache(_store, _clock, new LicensingTrustAnchor([_root.Verification.PublicKeyPem], false));
        var service = new LicenseService(
            api,
            new StandaloneUserIdentityProvider(_store, api, options),
            new SoftwareDeviceKeyStore(_store),
            cache,
            _clock,
            options,
            NullLogger<LicenseService>.Instance);
        return (service, server);
    }

    private Task CacheTrialLeaseAsync()
    {
        // Issued at the clock's current time, so grace counts from TestLeases.Start unless a test
        // moves the clock before seeding.
        var lease = TestLeases.For(_user, _clock, new ActiveLicenseInput(LicenseSourceKind.Trial));
        // A separate cache over the same store; the service's own cache reads what this one saves.
        return new LicenseCache(_store, _clock, new LicensingTrustAnchor([_root.Verification.PublicKeyPem], false))
            .SaveAsync(_root.Sign(lease), [_root.Verification]);
    }

    [Fact]
    public async Task RefusalWithoutACachedLeaseLeavesTheUserUnlicensed()
    {
        var (service, server) = Build(HttpStatusCode.Forbidden);

        var status = await service.RefreshAsync();

        // At least one request went out, so the status reflects the refusal rather than a skipped
        // call.
        Assert.True(server.Requests > 0);
        Assert.True(status.HasIdentity);
        Assert.False(status.PremiumActive);
        Assert.Equal("none", status.Plan);
        // A bare 403 without a problem body is reported as provider.unavailable, not as a licence
        // error.
        Assert.Equal("provider.unavailable", status.Error);
        Assert.False(new FeatureGate(service).IsEnabled(LicenseFeature.Pro));
    }

    [Fact]
    public async Task HardRefusalDropsTheCachedLease()
    {
        // The problem body carries license.revoked, which turns the same 403 into a hard refusal.
        var (service, _) = Build(HttpStatusCode.Forbidden, """{"code":"license.revoked","status":403}""");
        await CacheTrialLeaseAsync();
        // Before the refresh, the cached lease alone makes premium active.
        Assert.True((await service.GetStatusAsync()).PremiumActive);

        var status = await service.RefreshAsync();

        Assert.False(status.PremiumActive);
        Assert.Equal("license.revoked", status.Error);
        // The envelope key is gone from the store, so a later load cannot bring the revoked lease
        // back.
        Assert.DoesNotContain(LicenseCache.LegacyEnvelopeKey, _store.Values.Keys);
        Assert.False((await service.GetStatusAsync()).PremiumActive);
    }

    [Fact]
    public async Task UnreachableServerFallsBackToTheCachedLeaseUntilGraceEnds()
    {
        var (service, _) = Build(HttpStatusCode.ServiceUnavailable);
        await CacheTrialLeaseAsync();

        // 100 hours after validation lies between the 72-hour Warning step and the 120-hour Urgent
        // step.
        _clock.Now = TestLeases.Start.AddHours(100);
        var offline = await service.RefreshAsync();
        Assert.True(offline.PremiumActive);
        Assert.True(offline.Offline);
        Assert.Equal(GraceLevel.Warning, offline.Grace);
        Assert.True(offline.Has(LicenseFeature.PremiumSelfKnowledge));
        // The expiry stays 240 hours after issue, whatever the current time.
        Assert.Equal(TestLeases.Start.AddHours(240), offline.ExpiresAtUtc);

        // At exactly 240 hours grace is Expired, premium is off, and the feature gate denies the
        // feature.
        _clock.Now = TestLeases.Start.AddHours(240);
        var lapsed = await service.RefreshAsync();
        Assert.Equal(GraceLevel.Expired, lapsed.Grace);
        Assert.False(lapsed.PremiumActive);
        Assert.False(new FeatureGate(service).IsEnabled(LicenseFeature.PremiumSelfKnowledge));
    }
}
