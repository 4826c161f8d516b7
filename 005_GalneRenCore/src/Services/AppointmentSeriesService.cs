using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services;

/// <summary>
/// Aggregate-level orchestration for recurring appointments. Lives in the core
/// because it needs to expand a recurrence and reconcile concrete occurrences against the store.
/// </summary>
/// <remarks>
/// Identity of an occurrence within its series is <see cref="Appointment.SeriesOccurrenceDate" />;
/// its <see cref="Appointment.Id" /> is derived from the series and that date. Completion -- the one
/// thing that must never be regenerated or lost -- lives entirely on the concrete occurrence and is
/// never touched here. Derived fields (<see cref="Appointment.State" />, documentation) are
/// deliberately not copied from the series for the same reason: regenerating the schedule must not
/// wipe the state the practitioner has already recorded.
/// </remarks>
public sealed class AppointmentSeriesService
{
    private readonly IDataStore store;
    private readonly IClock clock;

    public AppointmentSeriesService(IDataStore store, IClock clock)
    {
        this.store = store;
        this.clock = clock;
    }

    /// <summary>Validates a series before it is saved.</summary>
    /// <returns>Null when valid; otherwise a translatable key (shared with <see cref="RecurrencePlanner" />).</returns>
    public string? Validate(AppointmentSeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        if (string.IsNullOrWhiteSpace(series.TimeZoneId) || series.TimeZoneId.Length > 64)
        {
            return "recurrence.timezone_invalid";
        }

        return RecurrencePlanner.Validate(series.ToRule());
    }

    /// <summary>Saves a new series and creates its occurrences.</summary>
    public async Task<SeriesSyncResult> CreateAsync(AppointmentSeries series, CancellationToken ct = default)
    {
        var error = Validate(series);
        if (error is not null)
        {
            throw new ArgumentException($"Invalid appointment series: {error}", nameof(series));
        }

        // A caller-supplied creation time is kept; only an unset one is stamped.
        if (series.CreatedAt == default)
        {
            series.CreatedAt = clock.Now;
        }

        series.UpdatedAt = clock.Now;
        await store.AppointmentSeries.UpsertAsync(series, ct).ConfigureAwait(false);
        return await SynchronizeAsync(series, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies changes made to the series -- rule OR default content -- to every regenerable
    /// occurrence. The schedule (date) regenerates; completed documentation
    /// and per-occurrence exceptions do not. Settled work (completed, cancelled occurrences and
    /// past ones) is never silently rewritten.
    /// </summary>
    public async Task<SeriesSyncResult> ApplyToEntireSeriesAsync(AppointmentSeries series, CancellationToken ct = default)
    {
        var error = Validate(series);
        if (error is not null)
        {
            throw new ArgumentException($"Invalid appointment series: {error}", nameof(series));
        }

        series.UpdatedAt = clock.Now;
        await store.AppointmentSeries.UpsertAsync(series, ct).ConfigureAwait(false);

        var updated = 0;
        var existing = await store.GetAppointmentsForSeriesAsync(series.Id, ct).ConfigureAwait(false);
        foreach (var occurrence in existing)
        {
            // Settled occurrences are skipped, so series edits never overwrite recorded work or
            // per-occurrence exceptions.
            if (!IsRegenerable(occurrence, clock.Today))
            {
                continue;
            }

            ApplySeriesFields(series, occurrence);
            occurrence.UpdatedAt = clock.Now;
            await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
            updated++;
        }

        // Synchronization runs after the updates and adds dates the changed rule now covers, along
        // with removing regenerable ones it no longer covers.
        var created = await SynchronizeAsync(series, ct).ConfigureAwait(false);
        return created with { Updated = updated };
    }

    /// <summary>
    /// Splits the series at <paramref name="fromOccurrenceDate" />: occurrences before it are
    /// untouched, occurrences from it onwards belong to <paramref name="newSeries" />. The current
    /// series' rule is truncated to end the day before the split. This is how "this and all
    /// future occurrences" stays distinct from "all occurrences".
    /// </summary>
    public async Task<SeriesSyncResult> SplitFollowingAsync(
        AppointmentSeries series,
        DateOnly fromOccurrenceDate,
        AppointmentSeries newSeries,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(newSeries);
        // Splitting at or before the start would leave the current series empty, so it is refused
        // rather than truncated to nothing; use TruncateFromAsync for that case.
        if (fromOccurrenceDate <= series.StartDate)
        {
            throw new ArgumentException("Invalid series split: recurrence.split_invalid", nameof(fromOccurrenceDate));
        }

        // The new series is validated before the current one is shortened, so an invalid successor
        // throws while the original series is still unchanged.
        var error = Validate(newSeries);
        if (error is not null)
        {
            throw new ArgumentException($"Invalid appointment series: {error}", nameof(newSeries));
        }

        series.EndDate = fromOccurrenceDate.AddDays(-1);
        // Clearing the count makes the new end date the only bound; a leftover count could
        // otherwise end the rule before or after the split.
        series.OccurrenceCount = null;
        series.UpdatedAt = clock.Now;
        await store.AppointmentSeries.UpsertAsync(series, ct).ConfigureAwait(false);

        var existing = await store.GetAppointmentsForSeriesAsync(series.Id, ct).ConfigureAwait(false);
        foreach (var occurrence in existing)
        {
            // Occurrences without a series date, and those before the split, stay with the current
            // series.
            if (occurrence.SeriesOccurrenceDate is not { } occurrenceDate || occurrenceDate < fromOccurrenceDate)
            {
                continue;
            }

            if (IsRegenerable(occurrence, clock.Today))
            {
                // Not started work: nothing to preserve, the new series will regenerate it.
                await store.DeleteAppointmentCascadeAsync(occurrence.Id, ct).ConfigureAwait(false);
            }
            else
            {
                // Completed / documented / cancelled occurrences are history. They stay where
                // they are (now the split-off series') and keep every recorded fact.
                occurrence.SeriesId = newSeries.Id;
                occurrence.UpdatedAt = clock.Now;
                await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
            }
        }

        if (newSeries.CreatedAt == default)
        {
            newSeries.CreatedAt = clock.Now;
        }

        newSeries.UpdatedAt = clock.Now;
        await store.AppointmentSeries.UpsertAsync(newSeries, ct).ConfigureAwait(false);
        // The new series is saved only after the current series is truncated, so the two never
        // claim the same dates at once.
        return await SynchronizeAsync(newSeries, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the whole series. Undocumented planned or cancelled occurrences from today onwards
    /// are removed outright; everything else is kept as an ordinary, detached appointment so the
    /// practice does not destroy its own records.
    /// </summary>
    /// <returns>The number of occurrences removed (kept ones are detached, not removed).</returns>
    public async Task<int> DeleteSeriesAsync(AppointmentSeries series, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(series);

        var removed = 0;
        var today = clock.Today;
        var existing = await store.GetAppointmentsForSeriesAsync(series.Id, ct).ConfigureAwait(false);
        foreach (var occurrence in existing)
        {
            // Planned or cancelled occurrences from today onwards are removed only while
            // undocumented; a past, documented or completed occurrence is detached instead.
            var removable = occurrence.Date >= today && !occurrence.IsDocumented
                && occurrence.State is AppointmentState.Planned or AppointmentState.Cancelled;
            if (removable)
            {
                await store.DeleteAppointmentCascadeAsync(occurrence.Id, ct).ConfigureAwait(false);
                removed++;
                continue;
            }

            // Clearing all three series fields makes the kept appointment an ordinary one, so no
            // later synchronization counts it against a series.
            occurrence.SeriesId = null;
            occurrence.SeriesOccurrenceDate = null;
            occurrence.IsSeriesException = false;
            occurrence.UpdatedAt = clock.Now;
            await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
        }

        // The series row is deleted last, after every occurrence has been removed or detached, so
        // no occurrence is left pointing at a missing series.
        await store.AppointmentSeries.DeleteAsync(series.Id, ct).ConfigureAwait(false);
        return removed;
    }

    /// <summary>
    /// Detaches every occurrence from the series and removes the series itself, leaving all
    /// occurrences as ordinary appointments.
    /// </summary>
    public async Task DetachSeriesAsync(AppointmentSeries series, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(series);

        var existing = await store.GetAppointmentsForSeriesAsync(series.Id, ct).ConfigureAwait(false);
        foreach (var occurrence in existing)
        {
            occurrence.SeriesId = null;
            occurrence.SeriesOccurrenceDate = null;
            occurrence.IsSeriesException = false;
            occurrence.UpdatedAt = clock.Now;
            await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
        }

        await store.AppointmentSeries.DeleteAsync(series.Id, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Shortens the series so it ends the day before <paramref name="fromOccurrenceDate" />. Unlike
    /// <see cref="SplitFollowingAsync" /> this creates no successor series. Regenerable occurrences
    /// in the removed range are dropped by synchronization; settled ones stay. Truncating at or
    /// before the series' start deletes the whole series.
    /// </summary>
    public async Task<SeriesSyncResult> TruncateFromAsync(
        AppointmentSeries series,
        DateOnly fromOccurrenceDate,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(series);
        // At or before the start nothing of the rule remains, so this falls back to full deletion,
        // which also detaches settled occurrences.
        if (fromOccurrenceDate <= series.StartDate)
        {
            // Nothing left of the series once it is truncated from its own start.
            var removed = await DeleteSeriesAsync(series, ct).ConfigureAwait(false);
            // Deletion reports only a removed count; no occurrences are created and none are
            // updated.
            return new SeriesSyncResult([], removed, 0);
        }

        series.EndDate = fromOccurrenceDate.AddDays(-1);
        series.OccurrenceCount = null;
        series.UpdatedAt = clock.Now;
        await store.AppointmentSeries.UpsertAsync(series, ct).ConfigureAwait(false);
        return await SynchronizeAsync(series, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Cancels a single occurrence without touching the series. It is recorded as cancelled and
    /// marked as an exception so a later <see cref="ApplyToEntireSeriesAsync" /> does not silently
    /// revive it.
    /// </summary>
    public async Task CancelOccurrenceAsync(Appointment occurrence, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(occurrence);
        occurrence.State = AppointmentState.Cancelled;
        // With the exception flag and the cancelled state, IsRegenerable returns false, so neither
        // ApplyToEntireSeriesAsync nor a shortening can rewrite or remove this occurrence.
        occurrence.IsSeriesException = true;
        occurrence.UpdatedAt = clock.Now;
        await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Reconciles the persisted occurrences with the expansion of the rule: dates now covered by
    /// the rule but missing are created, and regenerable occurrences that fell outside it (after an
    /// end-date shortening) are removed. Implemented as a diff over
    /// <see cref="Appointment.SeriesOccurrenceDate" />.
    /// </summary>
    public async Task<SeriesSyncResult> SynchronizeAsync(AppointmentSeries series, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(series);

        var dates = RecurrencePlanner.Expand(series.ToRule());
        // The set gives quick membership checks; the list is still iterated for creation so new
        // occurrences follow the planner's order.
        var wanted = new HashSet<DateOnly>(dates);

        var existing = await store.GetAppointmentsForSeriesAsync(series.Id, ct).ConfigureAwait(false);
        var byOccurrenceDate = new HashSet<DateOnly>();
        var removed = 0;
        foreach (var occurrence in existing)
        {
            // Detached or manual appointments carry no occurrence date and take no part in the
            // diff.
            if (occurrence.SeriesOccurrenceDate is not { } occurrenceDate)
            {
                continue;
            }

            // Every existing date is recorded, including those removed just below, so a removed
            // date is not recreated in the same pass; a removed date is by definition outside the
            // wanted set.
            byOccurrenceDate.Add(occurrenceDate);
            // An occurrence outside the rule that is settled work stays in place, and its date
            // still blocks creating a duplicate.
            if (!wanted.Contains(occurrenceDate) && IsRegenerable(occurrence, clock.Today))
            {
                await store.DeleteAppointmentCascadeAsync(occurrence.Id, ct).ConfigureAwait(false);
                removed++;
            }
        }

        var created = new List<Appointment>();
        foreach (var date in dates)
        {
            if (byOccurrenceDate.Contains(date))
            {
                continue;
            }

            // The ID is derived from the series and the date, so repeated synchronizations upsert
            // onto the same record instead of adding another one.
            var occurrence = BuildOccurrence(series, date);
            await store.Appointments.UpsertAsync(occurrence, ct).ConfigureAwait(false);
            created.Add(occurrence);
        }

        return new SeriesSyncResult(created, removed, 0);
    }

    /// <summary>
    /// Builds one occurrence of <paramref name="series" /> for <paramref name="date" />: the
    /// series' own fields with a deterministic identity. Not persisted.
    /// </summary>
    public Appointment BuildOccurrence(AppointmentSeries series, DateOnly date)
    {
        ArgumentNullException.ThrowIfNull(series);
        var occurrence = new Appointment
        {
            Id = RecurrencePlanner.OccurrenceId(series.Id, date),
            Date = date,
            SeriesId = series.Id,
            SeriesOccurrenceDate = date,
            CreatedAt = clock.Now,
            UpdatedAt = clock.Now,
        };
        ApplySeriesFields(series, occurrence);
        return occurrence;
    }

    /// <summary>
    /// Only schedule and default content are copied; State, documentation and exception flags stay
    /// as the practitioner recorded them.
    /// </summary>
    private static void ApplySeriesFields(AppointmentSeries series, Appointment occurrence)
    {
        occurrence.CaseId = series.CaseId;
        occurrence.MeasureId = series.MeasureId;
        occurrence.Kind = series.Kind;
        occurrence.CustomKind = series.CustomKind;
        occurrence.PlannedStart = series.PlannedStart;
        occurrence.PlannedEnd = series.PlannedEnd;
        occurrence.Location = series.Location;
        occurrence.ReminderMinutesBefore = series.ReminderMinutesBefore;
        occurrence.ExpectedTravelMinutes = series.ExpectedTravelMinutes;
    }

    /// <summary>
    /// Whether regeneration may rewrite or remove this occurrence. Anything that is no longer
    /// planned, is documented, is a per-occurrence exception or lies in the past is settled work
    /// and is left alone.
    /// </summary>
    private static bool IsRegenerable(Appointment occurrence, DateOnly today)
    {
        // An occurrence dated today still counts as regenerable; only earlier dates are treated as
        // past.
        return occurrence.State == AppointmentState.Planned
            && !occurrence.IsDocumented
            && !occurrence.IsSeriesException
            && occurrence.Date >= today;
    }
}

/// <summary>What a series synchronization changed.</summary>
public sealed record SeriesSyncResult(
    IReadOnlyList<Appointment> Created,
    int Removed,
    int Updated);
