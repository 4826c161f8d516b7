using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using GalneRen.Licensing.Contracts;
using Microsoft.Extensions.Options;

namespace GalneRen.Client.Core;

/// <summary>Deletes the standalone Flutter product identity and cached licensing state.</summary>
public interface ILicenseIdentityDeletionService
{
    /// <summary>
    /// Requests deletion of the standalone identity, or succeeds without network
    /// when one never existed. Deletion is final for that identity.
    /// </summary>
    /// <param name="acknowledgeActiveStoreSubscription">Required only when a
    /// store-provider subscription is still active; the backend never cancels
    /// a store subscription on the product's behalf.</param>
    Task<LicenseIdentityDeletionResult> DeleteAsync(
        bool acknowledgeActiveStoreSubscription,
        CancellationToken ct = default);

    /// <summary>
    /// Reads deletion progress using only the locally stored opaque reference.
    /// Returns null when no scheduled deletion reference is stored. Offline it
    /// returns the last recorded progress (including interrupted) without
    /// touching identity or licensing state.
    /// </summary>
    Task<LicenseDeletionStatus?> CheckDeletionStatusAsync(CancellationToken ct = default);

    /// <summary>
    /// The only place local identity residue is cleared after a monitored
    /// deletion: removes the opaque deletion reference once the server reports
    /// completed. Returns false when the reference is missing or not yet completed.
    /// </summary>
    Task<bool> ConfirmDeletionCompletedAsync(CancellationToken ct = default);
}

/// <summary>
/// Client-side standalone identity deletion orchestration. One entry point used
/// by the authenticated account and self-service deletion containers; it never
/// weakens the website's separate sign-in/MFA policy.
/// </summary>
public sealed class LicenseIdentityDeletionService : ILicenseIdentityDeletionService
{
    /// <summary>
    /// The delete flow always calls the backend directly, never through LicenseService, so no
    /// licensing endpoint override set there applies to these requests.
    /// </summary>
    private readonly LicensingApiClient _api;
    private readonly StandaloneUserIdentityProvider _standalone;
    private readonly IDeviceKeyStore _deviceKeys;
    private readonly ILicenseCache _cache;
    private readonly IStandaloneRecoveryService? _recovery;
    private readonly IOptions<LicensingClientOptions>? _options;
    /// <summary>
    /// Guards ConfirmDeletionCompletedAsync only; a single permit makes each confirmation run start
    /// to finish before the next reads the stored state.
    /// </summary>
    private readonly SemaphoreSlim _confirmGate = new(1, 1);
    private readonly TimeProvider _clock;

    public LicenseIdentityDeletionService(
        LicensingApiClient api,
        StandaloneUserIdentityProvider standalone,
        IDeviceKeyStore deviceKeys,
        ILicenseCache cache,
        IStandaloneRecoveryService? recovery = null,
        TimeProvider? clock = null,
        IOptions<LicensingClientOptions>? options = null)
    {
        _api = api;
        _standalone = standalone;
        _deviceKeys = deviceKeys;
        _cache = cache;
        _recovery = recovery;
        _options = options;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Retention is at least one day, so a configured value of zero or below still gives a one-day
    /// window; unset options give 180 days.
    /// </summary>
    private TimeSpan ReferenceRetention =>
        TimeSpan.FromDays(Math.Max(1, _options?.Value.DeletionReferenceRetentionDays ?? 180));

    public async Task<LicenseIdentityDeletionResult> DeleteAsync(
        bool acknowledgeActiveStoreSubscription,
        CancellationToken ct = default)
    {
        var identity = await _standalone.GetCurrentAsync(ct);
        if (identity is null)
        {
            return new LicenseIdentityDeletionResult(
                LicenseIdentityDeletionOutcome.NoStandaloneIdentity,
                false, false, null);
        }

        // A stored enrollment authorization is preferred; rotation is only attempted when it is
        // blank, so a healthy identity needs one round trip.
        var authorization = identity.EnrollmentAuthorization;
        if (string.IsNullOrWhiteSpace(authorization))
        {
            authorization = await TryRotateAsync(ct);
            if (authorization is null)
            {
                // Registration is disabled or rate-limited: the request cannot
                // prove possession of this identity, so the backend does nothing.
                return new LicenseIdentityDeletionResult(
                    LicenseIdentityDeletionOutcome.ProofRejected,
                    false, false, null);
            }
        }

        var scheduled = false;
        string? reference = null;
        DateTimeOffset? expectedBy = null;
        bool storeSubscriptionContinues;
        bool subscriptionCanceled;
        try
        {
            StandaloneDeleteResponse? response = null;
            string? rotated = null;
            try
            {
                // The first attempt uses the stored or freshly rotated authorization; a
                // recovery_failed rejection falls through to a single retry with a new rotation.
                response = await _api.DeleteStandaloneAsync(
                    new StandaloneDeleteRequest(identity.UserId, authorization,
                        acknowledgeActiveStoreSubscription), ct);
            }
            catch (LicensingApiException exception)
                when (exception.Code == "identity.recovery_failed"
                    && _recovery is not null)
            {
                // An updated client may not yet be enrolled, or can hold a token
                // this installation is no longer entitled to use. Prove possession
                // once and retry the same idempotent delete request.
                rotated = await TryRotateAsync(ct);
                // Rethrowing reaches the outer recovery_failed arm, which reports ProofRejected
                // without touching local state.
                if (rotated is null)
                {
                    throw;
                }
            }

            // Response is still null only when the catch above rotated successfully, so rotated is
            // non-null here.
            if (response is null)
            {
                response = await _api.DeleteStandaloneAsync(
                    new StandaloneDeleteRequest(identity.UserId, rotated!,
                        acknowledgeActiveStoreSubscription), ct);
            }

            storeSubscriptionContinues = response.StoreSubscriptionContinues;
            subscriptionCanceled = response.SubscriptionCanceled;
            // Any status other than deletion_scheduled is treated as immediate deletion, and no
            // reference or expected time is kept.
            scheduled = response.Status == "deletion_scheduled";
            if (scheduled)
            {
                reference = response.DeletionReference;
                expectedBy = response.ExpectedByUtc;
            }
        }
        catch (LicensingApiException exception)
            when (exception.Code == "identity.invalid"
                && exception.StatusCode == 404)
        {
            // The server has no identity for this account (already gone or
            // remote data disabled). The backend still did nothing, which is
            // safe because client cleanup below is always explicit.
            storeSubscriptionContinues = false;
            // Falling out of this catch continues to local cleanup, treating a missing server
            // identity as already deleted.
            subscriptionCanceled = false;
        }
        catch (LicensingApiException exception)
        {
            // Every arm returns before local cleanup, so a rejected or failed request leaves
            // identity, device key and cache unchanged.
            return exception.Code switch
            {
                "identity.store_subscription_active" => new(
                    LicenseIdentityDeletionOutcome.StoreSubscriptionActive,
                    false, false, null),
                "identity.recovery_failed" => new(
                    LicenseIdentityDeletionOutcome.ProofRejected, false, false, null),
                "identity.delete_forbidden" => new(
                    LicenseIdentityDeletionOutcome.OrganizationManaged, false, false, null),
                _ => new(LicenseIdentityDeletionOutcome.Unavailable, false, false, null),
            };
        }
        catch (HttpRequestException)
        {
            return new(LicenseIdentityDeletionOutcome.Unavailable, false, false, null);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            // Only timeouts are mapped to Unavailable; cancellation by the caller propagates.
            return new(LicenseIdentityDeletionOutcome.Unavailable, false, false, null);
        }

        // Local identity is forgotten before device keys and cache, with the reference (null when
        // not scheduled) kept for later status checks.
        await _standalone.ForgetAfterDeletionAsync(reference, _clock.GetUtcNow(), ct);
        if (!scheduled)
        {
            // Immediate deletion leaves nothing to monitor, so any earlier reference is dropped.
            await _standalone.ForgetDeletionReferenceAsync(ct);
        }
        else if (expectedBy is { } expectedAt)
        {
            // A scheduled deletion without an expected time stores no progress; the first status
            // check records it instead.
            await _standalone.SetDeletionStateAsync(
                Encode(LicenseDeletionProgress.Scheduled, expectedAt, null), ct);
        }

        // Device keys and the cached lease are cleared only after the server accepted the deletion
        // or had no identity.
        await _deviceKeys.ForgetAsync(ct);
        await _cache.ClearAsync(ct);
        return new LicenseIdentityDeletionResult(
            scheduled
                ? LicenseIdentityDeletionOutcome.DeletionScheduled
                : LicenseIdentityDeletionOutcome.Deleted,
            storeSubscriptionContinues,
            subscriptionCanceled,
            expectedBy);
    }

    public async Task<LicenseDeletionStatus?> CheckDeletionStatusAsync(
        CancellationToken ct = default)
    {
        var reference = await _standalone.GetDeletionReferenceAsync(ct);
        if (string.IsNullOrWhiteSpace(reference))
        {
            return null;
        }

        try
        {
            var response = await _api.GetDeletionStatusAsync(
                new StandaloneDeletionStatusRequest(reference), ct);
            // Unrecognized server states are shown as Scheduled rather than failing the check.
            var progress = response.State switch
            {
                "completed" => LicenseDeletionProgress.Completed,
                "manual_review" => LicenseDeletionProgress.ManualReview,
                "in_progress" => LicenseDeletionProgress.InProgress,
                _ => LicenseDeletionProgress.Scheduled,
            };
            var status = new LicenseDeletionStatus(
                progress, response.ExpectedBy, response.CompletedAt);
            // The successful answer is persisted so offline checks and
            // ConfirmDeletionCompletedAsync can rely on it.
            await _standalone.SetDeletionStateAsync(
                Encode(progress, response.ExpectedBy, response.CompletedAt), ct);
            return status;
        }
        catch (LicensingApiException exception)
            when (exception.StatusCode == 404
                && exception.Code == "deletion.unknown")
        {
            // The backend retains only an unreadable, rate-limited reference and
            // collapses unknown/foreign references here. Give the raw bearer reference
            // a fixed lifetime so a stale device cannot retry it forever; never route
            // this into a successful local-identity removal.
            var now = _clock.GetUtcNow();
            // The retention clock starts at the first unknown response when no request time was
            // recorded, so a reference lives at most ReferenceRetention after that.
            var requestedAt = await _standalone.GetDeletionRequestedAtAsync(ct);
            var retentionStart = requestedAt ?? now;
            if (requestedAt is null)
            {
                await _standalone.SetDeletionRequestedAtAsync(retentionStart, ct);
            }
            if (now - retentionStart >= ReferenceRetention)
            {
                // After retention the reference is dropped and null returned, matching the
                // no-reference result.
                await _standalone.ForgetDeletionReferenceAsync(ct);
                return null;
            }
            // While inside retention an unknown reference is reported as in progress, never
            // completed.
            const LicenseDeletionProgress progress = LicenseDeletionProgress.InProgress;
            await _standalone.SetDeletionStateAsync(Encode(progress, null, null), ct);
            return new LicenseDeletionStatus(progress, null, null);
        }
        catch (Exception exception) when (
            exception is LicensingApiException or HttpRequestException or JsonException
            || (exception is TaskCanceledException && !ct.IsCancellationRequested))
        {
            // Transient failure: redisplay the last recorded truth, or treat an
            // unknown but present reference as at least in progress. Never clear
            // the identity or reference from here.
            var cached = Decode(await _standalone.GetDeletionStateAsync(ct))
                ?? new LicenseDeletionStatus(
                    LicenseDeletionProgress.Unknown, null, null,
                    Interrupted: true);
            // Decode always marks a stored state as Interrupted, so callers can tell it was not
            // freshly read.
            return cached;
        }
    }

    public async Task<bool> ConfirmDeletionCompletedAsync(CancellationToken ct = default)
    {
        // Serialize whole confirmations: without this, two callers could both
        // observe the completed state and both attempt removal. Existing shared
        // preference interfaces still do not offer compare-and-swap primitives.
        await _confirmGate.WaitAsync(ct);
        try
        {
            // No reference means nothing to confirm, including a second caller after the first
            // already removed it.
            if (string.IsNullOrWhiteSpace(await _standalone.GetDeletionReferenceAsync(ct)))
            {
                return false;
            }

            // A locally valid referenced status is the durable terminal record;
            // a transient network error must not veto a confirmation already
            // written by Settings. The container may retry the completed status.
            if (Decode(await _standalone.GetDeletionStateAsync(ct))?.Progress
                != LicenseDeletionProgress.Completed)
            {
                // Only the stored Completed state counts; this method never calls the backend.
                return false;
            }

            await _standalone.ForgetDeletionReferenceAsync(ct);
            return true;
        }
        finally
        {
            _confirmGate.Release();
        }
    }

    /// <summary>
    /// Format is "progress|expectedSeconds|completedSeconds", with empty fields for null; e.g.
    /// Scheduled with no times encodes as "&lt;n&gt;||".
    /// </summary>
    private static string Encode(
        LicenseDeletionProgress progress,
        DateTimeOffset? expectedBy,
        DateTimeOffset? completedAt)
        => string.Join('|',
            ((int)progress).ToString(CultureInfo.InvariantCulture),
            expectedBy?.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) ?? "",
            completedAt?.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) ?? "");

    /// <summary>
    /// Returns null for any value without exactly three parts or with an undefined progress number,
    /// so corrupt state reads as absent.
    /// </summary>
    private static LicenseDeletionStatus? Decode(string? raw)
    {
        var parts = raw?.Split('|');
        if (parts is null || parts.Length != 3
            || !int.TryParse(parts[0], out var progress)
            || !Enum.IsDefined(typeof(LicenseDeletionProgress), progress))
        {
            return null;
        }

        return new LicenseDeletionStatus(
            (LicenseDeletionProgress)progress, Time(parts[1]), Time(parts[2]), Interrupted: true);
    }

    /// <summary>
    /// Empty or non-numeric fields become null; sub-second precision is lost by the seconds
    /// encoding.
    /// </summary>
    private static DateTimeOffset? Time(string value)
        => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds)
            ? DateTimeOffset.FromUnixTimeSeconds(seconds) : null;

    private async Task<string?> TryRotateAsync(CancellationToken ct)
    {
        if (_recovery is null)
        {
            return null;
        }

        try
        {
            // Only network, API and timeout failures become null; caller cancellation and other
            // exceptions propagate.
            return await _recovery.RotateAsync(ct);
        }
        catch (Exception exception) when (
            exception is LicensingApiException or HttpRequestException
            || (exception is TaskCanceledException && !ct.IsCancellationRequested))
        {
            return null;
        }
    }
}
