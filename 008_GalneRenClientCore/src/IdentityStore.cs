/*
 * Keeps a standalone user identity in a secure key-value store: a user id and recovery code, plus
 * a deleted marker and a deletion reference, state and request time. Reads come straight from the
 * store, and an identity exists only while the stored id parses as a Guid. Creation and recovery
 * go through the licensing API and then persist the id and code that the server returns. The
 * deletion reference key is removed only by ForgetDeletionReferenceAsync.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace GalneRen.Client.Core;

public enum IdentitySource
{
    Standalone,
    Organization
}

public sealed class StandaloneUserIdentityProvider : IUserIdentityProvider
{
    private const string UserIdKey = "ffl.user.id";
    private const string RecoveryKey = "ffl.user.recovery";
    private const string DeletedMarkerKey = "ffl.user.deleted";
    private const string DeletionReferenceKey = "ffl.deletion.reference";
    private const string DeletionStateKey = "ffl.deletion.state";
    private const string DeletionRequestedKey = "ffl.deletion.requested";

    private readonly ISecureKeyValueStore _store;
    private readonly LicensingApiClient _api;
    private readonly IOptions<LicensingClientOptions> _options;

    public StandaloneUserIdentityProvider(ISecureKeyValueStore store, LicensingApiClient api, IOptions<LicensingClientOptions> options)
    {
        _store = store;
        _api = api;
        _options = options;
    }

    public async Task<UserIdentity?> GetCurrentAsync(CancellationToken ct = default)
    {
        var userIdRaw = await _store.GetAsync(UserIdKey, ct);
        // A missing or unparseable id counts as no identity, even if a recovery code is still
        // stored.
        if (userIdRaw is not null && System.Guid.TryParse(userIdRaw, out var userId))
        {
            var recovery = await _store.GetAsync(RecoveryKey, ct);
            return new UserIdentity(userId, IdentitySource.Standalone, null, null, recovery);
        }

        return null;
    }

    /// <summary>
    /// With an identity already stored it makes no API call and returns it with its stored code, or
    /// an empty string if none.
    /// </summary>
    public async Task<(UserIdentity Identity, string RecoveryCode)> EnsureCreatedAsync(CancellationToken ct = default)
    {
        var existing = await GetCurrentAsync(ct);
        if (existing is not null)
        {
            var recovery = await _store.GetAsync(RecoveryKey, ct) ?? string.Empty;
            return (existing, recovery);
        }

        var response = await _api.CreateStandaloneAsync(new(
            DisplayHint: null,
            Platform: _options.Value.Platform,
            AppVersion: _options.Value.AppVersion), ct);

        await _store.SetAsync(UserIdKey, response.FokusUserId.ToString("D"), ct);
        await _store.SetAsync(RecoveryKey, response.RecoveryCode, ct);
        // Creating a fresh identity clears the deleted marker, so WasDeletedByUserAsync returns
        // false afterwards.
        await _store.RemoveAsync(DeletedMarkerKey, ct);

        // This identity carries only id and source; the code travels in the tuple, and later
        // GetCurrentAsync calls attach it from the store.
        return (new UserIdentity(response.FokusUserId, IdentitySource.Standalone), response.RecoveryCode);
    }

    /// <summary>
    /// Acts only on a standalone identity that is still the stored one; other sources or a changed
    /// id yield null without touching the store.
    /// </summary>
    public async Task<UserIdentity?> TryReplaceInvalidIdentityAsync(UserIdentity invalid, CancellationToken ct = default)
    {
        if (invalid.Source != IdentitySource.Standalone)
            return null;

        if (!System.Guid.TryParse(await _store.GetAsync(UserIdKey, ct), out var current) || current != invalid.UserId)
            return null;

        // Removing the id first makes EnsureCreatedAsync skip its early return and create a new
        // identity through the API.
        await _store.RemoveAsync(UserIdKey, ct);
        await _store.RemoveAsync(RecoveryKey, ct);
        await EnsureCreatedAsync(ct);

        return await GetCurrentAsync(ct);
    }

    /// <summary>
    /// Stores the id and code from the server response, not the arguments passed in.
    /// </summary>
    public async Task<UserIdentity> RecoverAsync(System.Guid userId, string recoveryCode, CancellationToken ct = default)
    {
        var response = await _api.RecoverStandaloneAsync(new(userId, recoveryCode), ct);
        await _store.SetAsync(UserIdKey, response.FokusUserId.ToString("D"), ct);
        await _store.SetAsync(RecoveryKey, response.RecoveryCode, ct);
        return new UserIdentity(response.FokusUserId, IdentitySource.Standalone, null, null, response.RecoveryCode);
    }

    public async Task<bool> StoreRotatedRecoveryCodeAsync(System.Guid userId, string recoveryCode, CancellationToken ct = default)
    {
        // Returns false, storing nothing, if no id is stored or it differs from userId.
        if (!System.Guid.TryParse(await _store.GetAsync(UserIdKey, ct), out var current) || current != userId)
            return false;
        await _store.SetAsync(RecoveryKey, recoveryCode, ct);
        return true;
    }

    public async Task<bool> WasDeletedByUserAsync(CancellationToken ct = default)
    {
        var marker = await _store.GetAsync(DeletedMarkerKey, ct);
        return marker is not null;
    }

    /// <summary>
    /// Identity keys are always dropped and the marker set; the deletion keys change only for a
    /// non-blank reference.
    /// </summary>
    public async Task ForgetAfterDeletionAsync(string? deletionReference = null,
        System.DateTimeOffset? requestedAt = null, CancellationToken ct = default)
    {
        await _store.RemoveAsync(UserIdKey, ct);
        await _store.RemoveAsync(RecoveryKey, ct);
        await _store.SetAsync(DeletedMarkerKey, "1", ct);
        // With a null or blank reference, any earlier reference, state and request time are left
        // as they were.
        if (!string.IsNullOrWhiteSpace(deletionReference))
        {
            await _store.SetAsync(DeletionReferenceKey, deletionReference, ct);
            // A new reference resets the state, and the request time is written or removed so a
            // time from an earlier reference is not kept.
            await _store.RemoveAsync(DeletionStateKey, ct);
            if (requestedAt is { } instant)
            {
                await SetDeletionRequestedAtAsync(instant, ct);
            }
            else
            {
                await _store.RemoveAsync(DeletionRequestedKey, ct);
            }
        }
    }

    public async Task<System.DateTimeOffset?> GetDeletionRequestedAtAsync(CancellationToken ct = default)
    {
        var raw = await _store.GetAsync(DeletionRequestedKey, ct);
        // Missing or non-integer text yields null; parsing uses the invariant culture to match the
        // writer.
        return long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var secs)
            ? System.DateTimeOffset.FromUnixTimeSeconds(secs)
            : null;
    }

    /// <summary>
    /// Stores whole Unix seconds, so a time with a 500 ms fraction reads back without it.
    /// </summary>
    public Task SetDeletionRequestedAtAsync(System.DateTimeOffset requestedAt, CancellationToken ct = default)
        => _store.SetAsync(DeletionRequestedKey,
            requestedAt.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture), ct);

    public Task<string?> GetDeletionReferenceAsync(CancellationToken ct = default)
        => _store.GetAsync(DeletionReferenceKey, ct);

    public Task<string?> GetDeletionStateAsync(CancellationToken ct = default)
        => _store.GetAsync(DeletionStateKey, ct);

    public Task SetDeletionStateAsync(string state, CancellationToken ct = default)
        => _store.SetAsync(DeletionStateKey, state, ct);

    /// <summary>
    /// Clears all three deletion keys but leaves the deleted marker in place.
    /// </summary>
    public async Task ForgetDeletionReferenceAsync(CancellationToken ct = default)
    {
        await _store.RemoveAsync(DeletionReferenceKey, ct);
        await _store.RemoveAsync(DeletionStateKey, ct);
        await _store.RemoveAsync(DeletionRequestedKey, ct);
    }
}
