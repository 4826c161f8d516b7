using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Location;

/// <summary>
/// Orchestrates location based case detection.
///
/// The service is the composition point between the platform adapters (which
/// it never references) and the matching and value logic.  Every failure mode
/// resolves to a reason the caller can show, so the coordinator stays silent
/// instead of guessing.
///
/// Manual pins are user entered data: turning the feature off only removes
/// cached geocoder results.
/// </summary>
public sealed class CaseLocationService
{
    /// <summary>
    /// Serialises every load-transform-save of the pin store, so a manual pin edit and a geocoding
    /// commit never overwrite each other's snapshot.
    /// </summary>
    private readonly SemaphoreSlim _mutation = new(1, 1);
    /// <summary>
    /// Held for the whole of a refresh; a second refresh that cannot take it at once returns 0
    /// instead of queuing.
    /// </summary>
    private readonly SemaphoreSlim _geocoding = new(1, 1);
    /// <summary>
    /// Guards only the enabled flag, the generation counter and the cancellation source, so it is
    /// never held across an await.
    /// </summary>
    private readonly Lock _state = new();

    private ICaseAddressSource _source;
    private IAddressGeoPinStore _store;
    private IDevicePositionSource _position;
    private IAddressGeocoder _geocoder;
    private GalneRen.Core.Abstractions.IClock _clock;
    private CaseAutoOpenDebouncer _debouncer;
    private bool _geocodingEnabled = true;
    /// <summary>
    /// Bumped by disabling, clearing geocoded pins and clearing everything; a refresh that captured
    /// an older value drops its results instead of committing them.
    /// </summary>
    private long _generation;
    private CancellationTokenSource _refreshCancellation = new();

    public CaseLocationService(
        ICaseAddressSource source,
        IAddressGeoPinStore store,
        IDevicePositionSource position,
        IAddressGeocoder geocoder,
        GalneRen.Core.Abstractions.IClock clock,
        CaseAutoOpenDebouncer debouncer)
    {
        _source = source;
        _store = store;
        _position = position;
        _geocoder = geocoder;
        _clock = clock;
        _debouncer = debouncer;
    }

    /// <summary>The debouncer state exposed for tests and diagnostics.</summary>
    public CaseAutoOpenDebouncer Debouncer => _debouncer;

    /// <summary>
    /// Evaluates whether to propose a case for the current position.
    ///
    /// The call is cheap until a GPS fix is available; the debouncer is
    /// consulted first so an in flight or cooling evaluation wastes neither a
    /// GPS round trip nor a database read.
    /// </summary>
    public async Task<CaseAutoOpenDecision> EvaluateAsync(
        Guid? currentCaseId,
        CancellationToken ct = default)
    {
        var now = _clock.Now;
        // Checked before permission, store reads and GPS, so a debounced call costs no I/O at all.
        if (!_debouncer.TryBeginEvaluation(now))
        {
            return new CaseAutoOpenDecision(CaseAutoOpenOutcome.Throttled);
        }

        if (!await _position.IsAuthorizedAsync(ct).ConfigureAwait(false))
        {
            return new CaseAutoOpenDecision(CaseAutoOpenOutcome.NotAuthorized);
        }

        var cases = await _source.GetCasesAsync(ct).ConfigureAwait(false);
        var households = await _source.GetHouseholdsAsync(ct).ConfigureAwait(false);
        var pins = await _store.LoadAsync(ct).ConfigureAwait(false);
        var candidates = CaseLocationMatcher.BuildCandidates(cases, households, pins);
        if (candidates.Count == 0)
        {
            // Nothing could possibly match, so do not wake GPS at all.  This is
            // the common state while the feature is new and has no pins yet.
            return new CaseAutoOpenDecision(CaseAutoOpenOutcome.NoCandidates);
        }

        // A timeout inside the position source surfaces as cancellation; only the caller's own
        // token propagates, and any other cancellation reads as no fix.
        GeoFix? fix;
        try
        {
            fix = await _position
                .GetCurrentAsync(CaseLocationRules.LocationTimeout, ct)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            fix = null;
        }

        if (fix is null)
        {
            return new CaseAutoOpenDecision(CaseAutoOpenOutcome.NoPosition);
        }

        // Freshness is judged against a new clock reading because the GPS wait may have taken up
        // to the location timeout.
        if (!CaseLocationRules.IsUsable(fix, _clock.Now))
        {
            return new CaseAutoOpenDecision(CaseAutoOpenOutcome.Inaccurate);
        }

        var match = CaseLocationMatcher.Match(fix, candidates);
        switch (match.Kind)
        {
            case CaseLocationMatchKind.None:
                return new CaseAutoOpenDecision(CaseAutoOpenOutcome.NoMatch);
            case CaseLocationMatchKind.Ambiguous:
                return new CaseAutoOpenDecision(CaseAutoOpenOutcome.Ambiguous);
        }

        // Only None and Ambiguous leave the switch, so a case identifier is present here.
        var caseId = match.CaseId!.Value;
        if (!_debouncer.CanOpen(caseId, currentCaseId, _clock.Now))
        {
            // Already open, or the user just closed it.  Surfaced as its own
            // outcome so nothing notifies - re-matching the fix that led into
            // a case would otherwise re-open it the instant it closed.
            return new CaseAutoOpenDecision(
                CaseAutoOpenOutcome.AlreadyOpen, caseId, match.DistanceMeters);
        }

        // Recorded before returning so a second evaluation right after this one sees the case as
        // already opened.
        _debouncer.RecordOpened(caseId, _clock.Now);
        return new CaseAutoOpenDecision(
            CaseAutoOpenOutcome.Open, caseId, match.DistanceMeters);
    }

    /// <summary>
    /// Whether geocoded pins may be stored and used for matching.  Manual pins
    /// are not governed by this flag.
    /// </summary>
    public bool IsGeocodingEnabled
    {
        get
        {
            using (_state.EnterScope())
            {
                return _geocodingEnabled;
            }
        }
    }

    /// <summary>Turns geocoding back on after <see cref="DisableGeocodingAsync"/>.</summary>
    public void EnableGeocoding()
    {
        using (_state.EnterScope())
        {
            if (_geocodingEnabled)
            {
                return;
            }

            _geocodingEnabled = true;
            // The previous source was cancelled when geocoding was disabled; a fresh one is needed
            // or every later refresh would stop at once.
            _refreshCancellation = new CancellationTokenSource();
        }
    }

    /// <summary>Cancels in flight geocoding work, then removes geocoded pins.</summary>
    public async Task DisableGeocodingAsync(CancellationToken ct = default)
    {
        CancellationTokenSource cancellation;
        using (_state.EnterScope())
        {
            // Flag and generation change together under the lock, so a refresh between its two
            // checks either sees disabled or holds a stale generation.
            _geocodingEnabled = false;
            _generation++;
            cancellation = _refreshCancellation;
        }

        // Cancelled outside the lock because cancellation callbacks run inline and must not
        // re-enter it.
        await cancellation.CancelAsync().ConfigureAwait(false);

        // Wait out any refresh already inside its provider call.  Cancellation
        // stops that call, but the guard below also rejects a late result if
        // the request is not cancellable.
        await _geocoding.WaitAsync(ct).ConfigureAwait(false);
        // Only waiting is needed: once the semaphore is free, no refresh can be inside its
        // provider call.
        _geocoding.Release();

        await ClearGeocodedAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Geocodes a bounded batch of unresolved households and stores the
    /// results.  Returns how many pins resolved.
    /// </summary>
    public async Task<int> RefreshGeocodingAsync(CancellationToken ct = default)
    {
        if (!IsGeocodingEnabled)
        {
            return 0;
        }

        // A zero timeout makes this a try-acquire.
        if (!await _geocoding.WaitAsync(0, ct).ConfigureAwait(false))
        {
            // Another refresh is already working; never stack requests behind
            // a geocoder whose usage policy allows roughly one per second.
            return 0;
        }

        try
        {
            long generation;
            CancellationToken stop;
            using (_state.EnterScope())
            {
                // Rechecked under the lock after taking the semaphore, because disabling may have
                // run between the first check and here.
                if (!_geocodingEnabled)
                {
                    return 0;
                }

                generation = _generation;
                stop = _refreshCancellation.Token;
            }

            using var run = CancellationTokenSource.CreateLinkedTokenSource(ct, stop);
            try
            {
                return await RefreshCoreAsync(generation, run.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
                when (!ct.IsCancellationRequested && stop.IsCancellationRequested)
            {
                return 0;
            }
        }
        finally
        {
            _geocoding.Release();
        }
    }

    private async Task<int> RefreshCoreAsync(long generation, CancellationToken ct)
    {
        var cases = await _source.GetCasesAsync(ct).ConfigureAwait(false);
        var households = await _source.GetHouseholdsAsync(ct).ConfigureAwait(false);
        var pins = await _store.LoadAsync(ct).ConfigureAwait(false);

        // Results collect outside the mutation lock because each lookup may be
        // an HTTP round trip the user did not ask for.  Committing afterwards
        // re-reads the store, so a manual pin entered meanwhile is kept.
        var results = new List<AddressGeoPin>();
        foreach (var request in CaseLocationMatcher
                     .PendingGeocoding(cases, households, pins, _clock.Now)
                     .Take(10).ToList())
        {
            ct.ThrowIfCancellationRequested();
            if (!IsCurrent(generation))
            {
                return 0;
            }

            GeoPoint? point;
            try
            {
                // WaitAsync stops waiting on cancellation even when the geocoder ignores the
                // token.
                point = await _geocoder.GeocodeAsync(request.Query, ct)
                    .WaitAsync(ct)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception)
            {
                // One failed lookup (network, service busy) must not discard
                // the rest of the batch.  The next refresh retries it, never
                // inside this one.
                continue;
            }

            // Disabling while a lookup was in flight must win: the answer is
            // dropped rather than written back after the user turned the
            // feature off.
            if (!IsCurrent(generation))
            {
                return 0;
            }

            // An invalid or missing point is stored as unresolved with the current time, so the
            // household is not retried in the same pass.
            results.Add(point is { IsValid: true } validPoint
                ? AddressGeoPin.Resolved(
                    request.HouseholdId, request.AddressHash,
                    GeoPinSource.Geocoded, validPoint, _clock.Now)
                : AddressGeoPin.Unresolved(
                    request.HouseholdId, request.AddressHash, _clock.Now));
        }

        // The generation is checked again inside the mutation lock, so a clear that ran during the
        // lookups wins.
        var committed = await CommitAsync(current =>
        {
            // Only geocoded pins for households in this batch are replaced; manual pins and other
            // households' pins pass through unchanged.
            var kept = current
                .Where(p => p.Source != GeoPinSource.Geocoded
                            || !results.Any(r => r.HouseholdId == p.HouseholdId))
                .Concat(results);
            return CaseLocationMatcher.Prune(households, kept);
        }, ct, generation).ConfigureAwait(false);
        // Counts resolved pins only; unresolved markers are stored but not reported.
        return committed ? results.Count(p => p.IsResolved) : 0;
    }

    private bool IsCurrent(long generation)
    {
        using (_state.EnterScope())
        {
            return _geocodingEnabled && _generation == generation;
        }
    }

    /// <summary>The pin a household carries, if any.  Used by the settings view.</summary>
    public async Task<AddressGeoPin?> GetManualPinAsync(
        Household household, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(household);
        // A pin only belongs to the household's current address; a null hash means no address to
        // pin, so no pin is returned.
        var hash = AddressFingerprint.Compute(household.DefaultAddress);
        if (hash is null)
        {
            return null;
        }

        var pins = await _store.LoadAsync(ct).ConfigureAwait(false);
        return pins.FirstOrDefault(p =>
            p.HouseholdId == household.Id && p.AddressHash == hash);
    }

    /// <summary>
    /// Pins a household to a map location.  Applies immediately, so the next
    /// matching pass through a saved location already uses it.
    /// </summary>
    public async Task<bool> SetManualPinAsync(
        Household household, GeoPoint point, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(household);
        var hash = AddressFingerprint.Compute(household.DefaultAddress);
        if (hash is null || !point.IsValid)
        {
            return false;
        }

        var pin = AddressGeoPin.Resolved(
            household.Id, hash, GeoPinSource.Manual, point, _clock.Now);

        // Replaces any earlier manual pin for the household while keeping its geocoded pin, which
        // stays usable if the manual one is later removed.
        await MutateAsync(current => current
            .Where(p => p.HouseholdId != household.Id
                        || p.Source != GeoPinSource.Manual)
            .Append(pin), ct).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Removes a household's manual pin.  It may still match afterwards if a
    /// geocoded pin exists.
    /// </summary>
    public Task RemoveManualPinAsync(Guid householdId, CancellationToken ct = default)
    {
        return MutateAsync(current => current
            .Where(p => p.HouseholdId != householdId || p.Source != GeoPinSource.Manual), ct);
    }

    /// <summary>Removes every geocoded pin, keeping manual ones.</summary>
    public Task ClearGeocodedAsync(CancellationToken ct = default)
    {
        return MutateAsync(
            current => current.Where(p => p.Source == GeoPinSource.Manual), ct,
            invalidatesGeocoding: true);
    }

    /// <summary>
    /// Removes every pin, manual ones included, and resets the debouncer.
    /// </summary>
    public async Task ClearAllAsync(CancellationToken ct = default)
    {
        await _mutation.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            using (_state.EnterScope())
            {
                // Also invalidates any running geocoding batch, so it cannot write pins back after
                // the wipe.
                _generation++;
            }

            await _store.DeleteAllAsync(ct).ConfigureAwait(false);
            _debouncer.Reset();
        }
        finally
        {
            _mutation.Release();
        }
    }

    private Task MutateAsync(
        Func<IReadOnlyList<AddressGeoPin>, IEnumerable<AddressGeoPin>> change,
        CancellationToken ct, bool invalidatesGeocoding = false)
    {
        return CommitAsync(change, ct, null, invalidatesGeocoding);
    }

    /// <summary>
    /// Loads, transforms and saves the store under one lock.  A required
    /// generation prevents an old geocoding batch, still holding results from
    /// a pre-clear snapshot, from resurrecting pins afterwards.
    /// </summary>
    private async Task<bool> CommitAsync(
        Func<IReadOnlyList<AddressGeoPin>, IEnumerable<AddressGeoPin>> change,
        CancellationToken ct, long? requiredGeneration,
        bool invalidatesGeocoding = false)
    {
        await _mutation.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (requiredGeneration is { } required && !IsCurrent(required))
            {
                return false;
            }

            if (invalidatesGeocoding)
            {
                using (_state.EnterScope())
                {
                    _generation++;
                }
            }

            var current = await _store.LoadAsync(ct).ConfigureAwait(false);
            // The change runs on a store read taken under the lock, not on the caller's earlier
            // snapshot, so edits made meanwhile survive.
            await _store.SaveAsync(change(current).ToList(), ct).ConfigureAwait(false);
            return true;
        }
        finally
        {
            _mutation.Release();
        }
    }
}
