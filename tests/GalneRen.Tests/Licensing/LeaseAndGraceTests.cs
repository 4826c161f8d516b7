/*
 * Checks the licensing building blocks without a server. Leases are signed with throwaway P-256
 * keys and checked by LeaseVerifier, and the LicenseCache stores only leases that its trust anchor
 * accepts. GraceEvaluator derives grace levels from the time since the last validation, and
 * EffectiveLicenseCalculator combines licence sources into a plan and a feature set. Leases come
 * from TestLeases and are issued at the given clock's time for one user; a token consists of three
 * dot-separated parts, with the payload in the middle.
 */
using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;

namespace GalneRen.Tests.Licensing;

public class LeaseAndGraceTests
{
    /// <summary>
    /// One user id shared by every test in the class, so leases and computed licences can be
    /// compared against it.
    /// </summary>
    private static readonly Guid User = Guid.NewGuid();

    /// <summary>
    /// A lease for a single trial source, issued at the clock's current time.
    /// </summary>
    private static LicenseLease TrialLease(TimeProvider clock)
        => TestLeases.For(User, clock, new ActiveLicenseInput(LicenseSourceKind.Trial));

    [Fact]
    public void SignedLeaseVerifiesWithItsKeyOnly()
    {
        var clock = new TestClock(TestLeases.Start);
        var key = new ThrowawayKey("k1");
        var lease = TrialLease(clock);
        var token = key.Sign(lease);

        // Verifying with the public half of the signing key succeeds and yields the lease read
        // from the token.
        Assert.True(new LeaseVerifier([key.Verification]).TryVerify(token, out var read));
        Assert.Equal(User, read.UserId);
        Assert.Equal("professional", read.Plan);
        Assert.Equal(lease.Features, read.Features);
        // The lease runs for 240 hours from its issue time, which here is TestLeases.Start.
        Assert.Equal(TestLeases.Start.AddHours(240), read.ExpiresAtUtc);

        // Same kid, other key: the signature does not check out.
        var impostor = new ThrowawayKey("k1");
        Assert.False(new LeaseVerifier([impostor.Verification]).TryVerify(token, out _));
        // A kid the verifier does not know is refused, not tried against another key.
        Assert.False(new LeaseVerifier([new ThrowawayKey("k2").Verification]).TryVerify(token, out _));
    }

    [Fact]
    public void ChangedPayloadBreaksTheSignature()
    {
        var key = new ThrowawayKey("k1");
        // This lease is signed at TestLeases.Start; the forgery below swaps in a lease issued five
        // years later.
        var token = key.Sign(TrialLease(new TestClock(TestLeases.Start)));
        var parts = token.Split('.');
        var raised = TrialLease(new TestClock(TestLeases.Start.AddYears(5)));
        // Keeps the first and last parts and replaces only the middle one with the later lease,
        // serialised as web-style JSON, so only the signature can reveal the change.
        var forged = parts[0] + "." + LeaseTokenCodec.Base64Url(
            System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(raised, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)))
            + "." + parts[2];

        Assert.False(new LeaseVerifier([key.Verification]).TryVerify(forged, out var lease));
        // A failed verification also leaves the out value null.
        Assert.Null(lease);
    }

    [Fact]
    public async Task CacheKeepsOnlyLeasesSignedByATrustedKey()
    {
        var clock = new TestClock(TestLeases.Start);
        var store = new MemorySecureStore();
        var trusted = new ThrowawayKey("root");
        var stranger = new ThrowawayKey("other");
        // The anchor holds only the public key of the trusted key, so no other key can admit a
        // lease.
        var cache = new LicenseCache(store, clock, new LicensingTrustAnchor([trusted.Verification.PublicKeyPem], false));
        var lease = TrialLease(clock);

        // The server offers only a key outside the anchor: nothing is kept.
        await cache.SaveAsync(stranger.Sign(lease), [stranger.Verification]);
        // Nothing reaches the secure store when none of the offered keys is in the anchor.
        Assert.Empty(store.Values);
        Assert.Null(await cache.LoadAsync());

        // A lease signed by the trusted key survives a reload.
        var token = trusted.Sign(lease);
        // The stranger key is offered first, and the token verifies only with the trusted key, so
        // saving succeeds only if the cache picks the anchored key among several.
        await cache.SaveAsync(token, [stranger.Verification, trusted.Verification]);
        var cached = await cache.LoadAsync();
        Assert.NotNull(cached);
        Assert.Equal(lease.LeaseId, cached.Lease.LeaseId);

        // A stored token whose signature no longer matches is dropped on load.
        var envelope = store.Values[LicenseCache.LegacyEnvelopeKey];
        // Replaces the token's last ten characters, which lie in its signature part, inside the
        // stored envelope, so loading fails verification and returns null.
        store.Values[LicenseCache.LegacyEnvelopeKey] = envelope.Replace(token[^10..], "AAAAAAAAAA");
        Assert.Null(await cache.LoadAsync());
    }

    [Fact]
    public void GraceLaddersFromTheLastValidation()
    {
        var validated = TestLeases.Start;

        // At 71 hours there is no warning yet; 72 hours is the first step up, to Warning.
        var fresh = GraceEvaluator.Evaluate(validated, validated.AddHours(71));
        Assert.Equal(GraceLevel.None, fresh.Level);
        Assert.True(fresh.IsUsable);
        Assert.False(fresh.ShouldWarn);

        var warning = GraceEvaluator.Evaluate(validated, validated.AddHours(72));
        Assert.Equal(GraceLevel.Warning, warning.Level);
        Assert.True(warning.ShouldWarn);

        // At 120 hours the level is Urgent, but the licence is still usable.
        var urgent = GraceEvaluator.Evaluate(validated, validated.AddHours(120));
        Assert.Equal(GraceLevel.Urgent, urgent.Level);
        Assert.True(urgent.IsUsable);

        // At 240 hours grace has run out: the licence is unusable, it no longer warns, and the
        // expiry equals validation time plus 240 hours.
        var expired = GraceEvaluator.Evaluate(validated, validated.AddHours(240));
        Assert.Equal(GraceLevel.Expired, expired.Level);
        Assert.False(expired.IsUsable);
        Assert.False(expired.ShouldWarn);
        Assert.Equal(validated.AddHours(240), expired.ExpiresAtUtc);
    }

    [Fact]
    public void NoSourcesIsNoLicense()
    {
        // An empty source list yields no plan, and the licence revision reported is 0, not the 3
        // that was passed in.
        var license = new EffectiveLicenseCalculator().Compute(User, [], 3);

        Assert.False(license.HasAnyLicense);
        Assert.Equal(LicensePlan.None, license.Plan);
        Assert.Equal(0, license.LicenseRevision);
    }

    [Fact]
    public void PersonalSourceGrantsTheProfessionalFeatures()
    {
        // A single promotional source is enough for the professional plan.
        var license = new EffectiveLicenseCalculator().Compute(User, [new(LicenseSourceKind.Promotional)], 3);

        Assert.True(license.HasAnyLicense);
        Assert.Equal(LicensePlan.Professional, license.Plan);
        Assert.True(license.Has(LicenseFeature.MultipleProfiles));
        // Four wire names in snake case, expected in exactly this order.
        Assert.Equal(
            ["active_behavior_training", "advanced_insights", "multiple_profiles", "premium_self_knowledge"],
            license.FeatureWireNames);
    }

    [Fact]
    public void OrganizationLicenseSuppressesPersonalSources()
    {
        var org = Guid.NewGuid();
        // A trial source plus an organisation source: the organisation plan wins and the trial is
        // listed as suppressed.
        var license = new EffectiveLicenseCalculator().Compute(
            User, [new(LicenseSourceKind.Trial), new(LicenseSourceKind.Organization, org)], 3);

        Assert.Equal(LicensePlan.Organization, license.Plan);
        Assert.Equal(org, license.OrganizationId);
        // The organisation plan lacks MultipleProfiles, which the professional plan has, but it
        // keeps PremiumSelfKnowledge.
        Assert.False(license.Has(LicenseFeature.MultipleProfiles));
        Assert.True(license.Has(LicenseFeature.PremiumSelfKnowledge));
        Assert.Equal(["Trial"], license.SuppressedSourceNames);
        Assert.Equal(["Organization"], license.EffectiveSourceNames);
    }

    [Fact]
    public void SourceTheCatalogDoesNotPlaceGrantsNothing()
    {
        // A source kind that has no place in the catalog adds no features and counts as no
        // licence.
        var license = new EffectiveLicenseCalculator().Compute(User, [new(LicenseSourceKind.Stripe)], 3);

        Assert.Empty(license.Features);
        Assert.False(license.HasAnyLicense);
    }
}
