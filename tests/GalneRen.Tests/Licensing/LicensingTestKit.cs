using System.Net;
using System.Security.Cryptography;
using System.Text;
using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;

namespace GalneRen.Tests.Licensing;

/// <summary>Secure store kept in memory.</summary>
internal sealed class MemorySecureStore : ISecureKeyValueStore
{
    public Dictionary<string, string> Values { get; } = new();

    public Task<string?> GetAsync(string key, CancellationToken ct = default)
        => Task.FromResult(Values.TryGetValue(key, out var value) ? value : null);

    public Task SetAsync(string key, string value, CancellationToken ct = default)
    {
        Values[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct = default)
    {
        Values.Remove(key);
        return Task.CompletedTask;
    }
}

/// <summary>A clock the test moves by hand.</summary>
internal sealed class TestClock(DateTimeOffset now) : TimeProvider
{
    public DateTimeOffset Now { get; set; } = now;

    public override DateTimeOffset GetUtcNow() => Now;
}

/// <summary>A key pair made for one test only, to sign test leases.</summary>
internal sealed class ThrowawayKey(string kid)
{
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    public string Kid { get; } = kid;

    public VerificationKey Verification => new(Kid, "ES256", _key.ExportSubjectPublicKeyInfoPem(), true);

    public string Sign(LicenseLease lease) => LeaseTokenCodec.Sign(lease, _key, Kid);
}

/// <summary>Answers every request with the same status and body.</summary>
internal sealed class FixedAnswerHandler(HttpStatusCode status, string? problemJson) : HttpMessageHandler
{
    public int Requests { get; private set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests++;
        var response = new HttpResponseMessage(status);
        if (problemJson is not null)
        {
            response.Content = new StringContent(problemJson, Encoding.UTF8, "application/problem+json");
        }

        return Task.FromResult(response);
    }
}

internal static class TestLeases
{
    public static readonly DateTimeOffset Start = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>A lease issued at the clock's time for the licence the given sources add up to.</summary>
    public static LicenseLease For(Guid userId, TimeProvider clock, params ActiveLicenseInput[] sources)
        => new LeaseFactory(clock).Create(
            new EffectiveLicenseCalculator().Compute(userId, sources, licenseRevision: 7),
            Guid.NewGuid(),
            "lease-1");
}
