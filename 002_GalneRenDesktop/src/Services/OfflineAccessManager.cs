using System.Text.Json;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Keeps this device's offline grant for the organisation server: fetched and checked while
/// online (<see cref="RefreshAsync"/>), then checked offline on every evaluation against the
/// pinned keyset, the signed-in user, this device and the lowest policy version the server has
/// announced. The grant, the pinned keyset and that minimum are kept together in the secure store.
/// </summary>
public sealed class OfflineAccessManager
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly IOfflineAccessStorage _storage;
    private readonly TimeProvider _time;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public OfflineAccessManager(IOfflineAccessStorage storage, TimeProvider time)
    {
        _storage = storage;
        _time = time;
    }

    /// <summary>Whether offline use is allowed now for this server, user and device.</summary>
    public async Task<OfflineAccessStatus> EvaluateAsync(string serverInstanceId, Guid userId, Guid deviceId, CancellationToken ct = default)
    {
        var read = await _storage.ReadAsync(ct).ConfigureAwait(false);
        switch (read.Status)
        {
            case OfflineAccessStorageStatus.Found:
                break;
            case OfflineAccessStorageStatus.Missing:
                return new OfflineAccessStatus(OfflineAccessState.Missing);
            case OfflineAccessStorageStatus.Corrupt:
                return new OfflineAccessStatus(OfflineAccessState.Corrupt);
            default:
                return new OfflineAccessStatus(OfflineAccessState.SecureStoreUnavailable);
        }

        var stored = Parse(read.Value);
        if (stored?.Grant is null || stored.Anchor is null)
            return new OfflineAccessStatus(OfflineAccessState.Corrupt);

        var result = OfflineGrantValidator.Validate(
            stored.Grant,
            stored.Anchor,
            new OfflineGrantExpectations(serverInstanceId, stored.OrganizationId, userId, deviceId, stored.MinimumPolicyVersion),
            _time.GetUtcNow());
        return result.Status switch
        {
            OfflineGrantStatus.Valid => new OfflineAccessStatus(OfflineAccessState.Valid, result.ExpiresAt, result.PolicyVersion),
            OfflineGrantStatus.Expired => new OfflineAccessStatus(OfflineAccessState.Expired, result.ExpiresAt, result.PolicyVersion),
            OfflineGrantStatus.Malformed => new OfflineAccessStatus(OfflineAccessState.Corrupt),
            _ => new OfflineAccessStatus(OfflineAccessState.Invalid, result.ExpiresAt, result.PolicyVersion),
        };
    }

    /// <summary>
    /// Pins or advances the server's offline keyset and fetches a fresh grant. Only a grant that
    /// checks out against the pinned keys, this user and this device is kept; otherwise the
    /// stored one stays.
    /// </summary>
    public async Task RefreshAsync(IServerApiClient api, string serverInstanceId, Guid userId, Guid deviceId, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var now = _time.GetUtcNow();
            var stored = await LoadAsync(ct).ConfigureAwait(false);
            // A keyset pinned for another server instance is never carried over.
            var current = stored?.Anchor is { } pinned && pinned.ServerInstanceId == serverInstanceId ? pinned : null;
            var minimum = current is null ? 0 : stored!.MinimumPolicyVersion;

            var keyset = await api.GetOfflineGrantKeysetAsync(ct).ConfigureAwait(false);
            var (anchor, _) = current is null
                ? OfflineGrantTrust.CreateAnchorFromSignedKeyset(serverInstanceId, keyset, now)
                : OfflineGrantTrust.UpdateFromSignedKeyset(current, keyset, now);
            if (anchor.Keys.Count == 0)
                return;

            var grant = await api.IssueOfflineGrantAsync(ct).ConfigureAwait(false);
            var organizationId = (await api.GetLicensingAssertionAsync(ct).ConfigureAwait(false)).OrganizationId;
            var result = OfflineGrantValidator.Validate(
                grant, anchor, new OfflineGrantExpectations(serverInstanceId, organizationId, userId, deviceId, minimum), now);
            if (!result.IsValid)
                return;

            await SaveAsync(new StoredAccess(grant, anchor, organizationId, Math.Max(minimum, result.PolicyVersion)), ct).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Records the server's current policy version; a kept grant issued under an older policy
    /// no longer allows offline use.
    /// </summary>
    public async Task RaiseMinimumPolicyVersionAsync(string serverInstanceId, int policyVersion, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var stored = await LoadAsync(ct).ConfigureAwait(false);
            if (stored?.Anchor is null || stored.Anchor.ServerInstanceId != serverInstanceId || policyVersion <= stored.MinimumPolicyVersion)
                return;
            await SaveAsync(stored with { MinimumPolicyVersion = policyVersion }, ct).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<StoredAccess?> LoadAsync(CancellationToken ct)
    {
        var read = await _storage.ReadAsync(ct).ConfigureAwait(false);
        return read.Status == OfflineAccessStorageStatus.Found ? Parse(read.Value) : null;
    }

    private Task SaveAsync(StoredAccess access, CancellationToken ct) =>
        _storage.SetAsync(JsonSerializer.Serialize(access, Json), ct);

    private static StoredAccess? Parse(string? json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        try { return JsonSerializer.Deserialize<StoredAccess>(json, Json); }
        catch (JsonException) { return null; }
    }

    private sealed record StoredAccess(
        OfflineGrantResponse Grant,
        OfflineGrantTrustAnchor Anchor,
        Guid OrganizationId,
        int MinimumPolicyVersion);
}
