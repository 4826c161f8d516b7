using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;

namespace GalneRen.Client.Core;

/// <summary>
/// Lizenz-Cache über den bestehenden <see cref="ISecureKeyValueStore"/>. Er speichert die zuletzt erhaltene Lease
/// zusammen mit den vertrauenswürdigen Verifikationsschlüsseln als einen JSON-Eintrag (Envelope). Beim Laden wird
/// die Lease erneut geprüft.
/// </summary>
/// <remarks>
/// Pro Slot gibt es genau EINEN Eintrag. Token und Schlüssel liegen also nicht in zwei Einträgen, und ein Abbruch
/// zwischen zwei Schreibvorgängen kann keinen unpassenden Zustand hinterlassen.
/// </remarks>
/// <remarks>
/// Altdaten im Standard-Slot bestehen aus zwei getrennten Einträgen (<c>ffl.lease.token</c> +
/// <c>ffl.lease.verificationkeys</c>). Sie werden bei <see cref="LoadAsync"/> nach erfolgreicher Prüfung in den
/// Envelope übernommen und danach gelöscht.
/// </remarks>
public sealed class LicenseCache : ILicenseCache
{
    private sealed record LeaseEnvelope(int Version, string LeaseToken, List<VerificationKey> VerificationKeys, DateTimeOffset SavedAtUtc);

    private readonly ISecureKeyValueStore _store;
    private readonly TimeProvider _clock;

    /// <summary>Eintrag des Standard-Slots (ohne Angabe eines Slots).</summary>
    public const string LegacyEnvelopeKey = "ffl.lease.envelope";

    private readonly string _envelopeKey;
    private readonly bool _readsLegacyPair;

    private const int EnvelopeVersion = 1;

    public const string LegacyTokenKey = "ffl.lease.token";
    public const string LegacyKeysKey = "ffl.lease.verificationkeys";

    private static readonly System.Text.Json.JsonSerializerOptions Json = new(System.Text.Json.JsonSerializerDefaults.Web);

    private readonly LicensingTrustAnchor _trustAnchor;

    /// <param name="trustAnchor">
    /// Anker für die zulässigen Verifikationsschlüssel. Ohne Angabe gilt <see cref="LicensingTrustAnchor.Default"/>.
    /// </param>
    /// <param name="slot">
    /// Der Cache-Slot: <c>null</c> (Default) = Schlüssel <see cref="LegacyEnvelopeKey"/>, einschließlich der Übernahme
    /// der Altdaten. Sonst wird ein eigener Eintrag <c>ffl.{slot}.lease.envelope</c> ohne Altdaten verwendet.
    /// </param>
    public LicenseCache(ISecureKeyValueStore store, TimeProvider clock, LicensingTrustAnchor? trustAnchor = null, string? slot = null)
    {
        _store = store;
        _clock = clock;
        // Each slot gets its own entry and never touches the legacy pair. Only the default slot
        // reads, migrates and deletes it.
        _envelopeKey = slot is null ? LegacyEnvelopeKey : $"ffl.{slot}.lease.envelope";
        _readsLegacyPair = slot is null;
        _trustAnchor = trustAnchor ?? LicensingTrustAnchor.Default;
    }

    public async Task<CachedLease?> LoadAsync(CancellationToken ct = default)
    {
        var raw = await _store.GetAsync(_envelopeKey, ct);
        if (!string.IsNullOrWhiteSpace(raw))
        {
            // A non-empty envelope always wins. If it is unreadable or has another version, the
            // result is null and the legacy pair is not consulted.
            return Verify(ParseEnvelope(raw));
        }

        if (!_readsLegacyPair)
        {
            return null;
        }

        var legacy = await LoadLegacyAsync(ct);
        if (legacy is null)
        {
            return null;
        }

        var verified = Verify(legacy);
        if (verified is not null)
        {
            // Migration happens only after a successful check. WriteEnvelopeAsync also removes the
            // legacy pair, so a pair that fails the check stays untouched and is checked again on
            // the next load.
            await WriteEnvelopeAsync(legacy.LeaseToken, legacy.VerificationKeys, ct);
        }

        return verified;
    }


    public async Task SaveAsync(string leaseToken, IReadOnlyList<VerificationKey> verificationKeys, CancellationToken ct = default)
    {
        // An empty token changes nothing, and an existing entry is kept.
        if (string.IsNullOrWhiteSpace(leaseToken))
        {
            return;
        }

        // Only keys allowed by the anchor are stored, so the envelope never holds untrusted keys.
        var trusted = _trustAnchor.FilterTrusted(verificationKeys);
        if (trusted.Count == 0)
        {
            // Kein gepinnter Schlüssel im Bundle → nichts cachen (Fail-closed).
            return;
        }

        await WriteEnvelopeAsync(leaseToken, trusted.ToList(), ct);
    }

    public async Task ClearAsync(CancellationToken ct = default)
    {
        // The envelope is removed first; the legacy entries are also cleared only in the default
        // slot.
        await _store.RemoveAsync(_envelopeKey, ct);
        if (!_readsLegacyPair)
        {
            return;
        }

        await _store.RemoveAsync(LegacyTokenKey, ct);
        await _store.RemoveAsync(LegacyKeysKey, ct);
    }

    private async Task WriteEnvelopeAsync(string leaseToken, List<VerificationKey> keys, CancellationToken ct)
    {
        var envelope = new LeaseEnvelope(EnvelopeVersion, leaseToken, keys, _clock.GetUtcNow());
        // The envelope is written before the legacy entries are removed. An abort in between
        // leaves both, and the envelope then takes precedence.
        await _store.SetAsync(_envelopeKey, System.Text.Json.JsonSerializer.Serialize(envelope, Json), ct);
        if (!_readsLegacyPair)
        {
            return;
        }

        await _store.RemoveAsync(LegacyTokenKey, ct);
        await _store.RemoveAsync(LegacyKeysKey, ct);
    }

    private static LeaseEnvelope? ParseEnvelope(string json)
    {
        try
        {
            var envelope = System.Text.Json.JsonSerializer.Deserialize<LeaseEnvelope>(json, Json);
            // Version, token and at least one key are all required; anything else is treated like
            // a missing entry.
            return envelope is { Version: EnvelopeVersion } && !string.IsNullOrWhiteSpace(envelope.LeaseToken) && envelope.VerificationKeys is { Count: > 0 }
                ? envelope
                : null;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    private async Task<LeaseEnvelope?> LoadLegacyAsync(CancellationToken ct)
    {
        var token = await _store.GetAsync(LegacyTokenKey, ct);
        var keysJson = await _store.GetAsync(LegacyKeysKey, ct);

        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(keysJson))
        {
            return null;
        }

        try
        {
            var keys = System.Text.Json.JsonSerializer.Deserialize<List<VerificationKey>>(keysJson, Json);
            return keys is { Count: > 0 }
                ? new LeaseEnvelope(EnvelopeVersion, token, keys, DateTimeOffset.MinValue)
                : null;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    private CachedLease? Verify(LeaseEnvelope? envelope)
    {
        if (envelope is null)
        {
            return null;
        }

        // Keys are filtered against the anchor again on load, so a cached bundle loses its
        // validity once the anchor no longer contains its keys.
        var trusted = _trustAnchor.FilterTrusted(envelope.VerificationKeys);
        if (trusted.Count == 0)
        {
            // Kein vertrauenswürdiger Schlüssel übrig → keine Lease.
            return null;
        }

        LeaseVerifier verifier;
        try
        {
            verifier = new LeaseVerifier(trusted);
        }
        catch (Exception)
        {
            return null;
        }

        if (!verifier.TryVerify(envelope.LeaseToken, out var lease) || lease is null)
        {
            return null;
        }

        // The grace state is based on the lease's issue time, not on SavedAtUtc, so re-saving does
        // not extend it.
        var grace = GraceEvaluator.Evaluate(lease.IssuedAtUtc, _clock.GetUtcNow());
        return new CachedLease(lease, grace);
    }
}
