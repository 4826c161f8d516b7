using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Abschluss einer aufgezeichneten Fahrt (ADR-0067) — die offizielle Schreibstelle
/// nach dem Anlegen-Vertrag: die interne <c>TripId</c> wird direkt gesetzt.
///
/// <c>Trip</c> und <c>WorkTimeEntry</c> entstehen gemeinsam in einer Store-Transaktion,
/// <see cref="IDataStore.RunInTransactionAsync"/>, und zwar über
/// <c>IStoreTransaction.Upsert</c>. Existiert der Eintrag zur
/// <c>RecordingId</c> bereits, ist das Speichern ein Replay ohne zweite Zeile.
/// </summary>
public sealed partial class TripCompletionService
{
    private IDataStore _store;
    private IClock _clock;

    public const double MaxKilometers = 40000d;
    public const int MaxEntryMinutes = 10080;

    /// <summary>Technischer Code der Reisezeit-Tätigkeit im Aktivitätskatalog.</summary>
    public const string TravelActivityCode = "travel-time";

    private readonly TimeEntryLockService _locks;

    public TripCompletionService(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
        // The lock service shares the same store as this service.
        _locks = new TimeEntryLockService(_store);
    }

    /// <summary>
    /// Minuten zwischen Start und Ende, auf ganze Minuten gerundet.
    /// Mindestens 1 — ein gespeicherter Zeiteintrag hat eine positive Dauer.
    /// </summary>
    public static int DurationMinutes(DateTimeOffset startedAt, DateTimeOffset endedAt)
    {
        var minutes = (int)Math.Round((endedAt - startedAt).TotalMinutes, MidpointRounding.AwayFromZero);
        // Example: 20 seconds rounds to 0, which becomes 1. 90 seconds is 1.5, which rounds away
        // from zero to 2. A negative span also gives 1.
        return Math.Max(1, minutes);
    }

    /// <summary>Gültiges Zeitfenster: Ende nach Start, Dauer innerhalb der Obergrenze.</summary>
    public static bool AreValidTimes(DateTimeOffset startedAt, DateTimeOffset endedAt) =>
        endedAt > startedAt && DurationMinutes(startedAt, endedAt) <= MaxEntryMinutes;

    /// <summary>
    /// Datum und Uhrzeit (minutengenau) zu einem lokalen Zeitpunkt in der
    /// angegebenen Zone zusammensetzen, ohne Zone in der lokalen Zone.
    /// </summary>
    public static DateTimeOffset ComposeLocal(
        DateTime date, TimeSpan time, TimeZoneInfo? zone = null)
    {
        var tz = zone ?? TimeZoneInfo.Local;
        var wall = DateTime.SpecifyKind(date.Date + new TimeSpan(time.Hours, time.Minutes, 0),
            DateTimeKind.Unspecified);
        // Frühjahrslücke: ungültige lokale Zeit um eine Stunde nach vorn ziehen.
        if (tz.IsInvalidTime(wall))
            wall = wall.AddHours(1);
        return new DateTimeOffset(wall, tz.GetUtcOffset(wall));
    }

    /// <summary>
    /// Kilometer auf eine Nachkommastelle. Nicht finite und nicht-positive Werte
    /// werden zu 0 — im Erfassungsfeld ist 0 der Normalfall, nicht ein Fehler.
    /// </summary>
    public static double RoundKilometers(double kilometers) =>
        double.IsFinite(kilometers) && kilometers > 0
            ? Math.Round(kilometers, 1, MidpointRounding.AwayFromZero)
            : 0.0;

    /// <summary>
    /// Noch nicht gespeicherter Vorschlag. Vorbelegung des Ziels: Adresse des
    /// verknüpften Termins, sonst Adresse des Falls oder Standardadresse des
    /// ersten Haushalts im Fall.
    /// </summary>
    public async Task<TripDraft> BuildDraftAsync(
        TripRecording recording, DateTimeOffset endedAt, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(recording);
        // An end before the start is clamped to the start, so the draft shows the minimum of 1
        // minute instead of a negative duration.
        if (endedAt < recording.StartedAt) endedAt = recording.StartedAt;
        var points = recording.Points;
        var destination = await DefaultDestinationAsync(
            recording.CaseId, recording.AppointmentId, ct).ConfigureAwait(false);
        return new TripDraft(
            recording.Id,
            recording.StartedAt,
            endedAt,
            RoundKilometers(recording.Kilometers),
            DurationMinutes(recording.StartedAt, endedAt),
            recording.CaseId,
            recording.AppointmentId,
            destination,
            points.Count > 0 ? TrackCompactor.Compact(points, 60000) : null,
            points.Count,
            recording.AutoFinished);
    }

    /// <summary>Termin liefert Vorrang, sonst der Fall. <c>null</c>, wenn nichts bekannt ist.</summary>
    public async Task<string?> DefaultDestinationAsync(
        Guid? caseId, Guid? appointmentId, CancellationToken ct = default)
    {
        if (appointmentId is { } apptId
            && await _store.Appointments.GetAsync(apptId, ct).ConfigureAwait(false) is { } appointment
            && !string.IsNullOrWhiteSpace(appointment.Location))
            return appointment.Location.Trim();

        if (caseId is not { } cid) return null;
        if (await _store.Cases.GetAsync(cid, ct).ConfigureAwait(false) is { } @case
            && !string.IsNullOrWhiteSpace(@case.Address))
            return @case.Address.Trim();

        var households = await _store.GetHouseholdsForCaseAsync(cid, ct).ConfigureAwait(false);
        // The household with the lowest SortOrder that has a non-empty default address wins.
        // Households without an address are skipped, not treated as a stop.
        var first = households.OrderBy(h => h.SortOrder)
            .FirstOrDefault(h => h.DefaultAddress is { IsEmpty: false });
        var line = first?.DefaultAddress?.ToSingleLine();
        return string.IsNullOrWhiteSpace(line) ? null : line.Trim();
    }

    /// <summary>
    /// Trip und verknüpften Reisezeit-Eintrag gemeinsam speichern (ADR-0067
    /// Anlegen-Vertrag): gleiche Id, Stundenwert wird abgeleitet, nie manuell erfasst.
    /// </summary>
    public async Task<TripSaveResult> SaveAsync(
        TripSaveRequest request, TimeZoneInfo? zone = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Zero kilometers is accepted. Negative, non-finite and values above MaxKilometers are
        // rejected here instead of being turned into 0 by RoundKilometers.
        if (!double.IsFinite(request.Kilometers) || request.Kilometers < 0
            || request.Kilometers > MaxKilometers)
            return new TripSaveResult(TripSaveStatus.InvalidKilometers, null, null, null);
        if (!AreValidTimes(request.StartedAt, request.EndedAt))
            return new TripSaveResult(TripSaveStatus.InvalidDuration, null, null, null);

        var minutes = DurationMinutes(request.StartedAt, request.EndedAt);
        var tz = zone ?? TimeZoneInfo.Local;
        var localStart = TimeZoneInfo.ConvertTime(request.StartedAt, tz);
        var localEnd = TimeZoneInfo.ConvertTime(request.EndedAt, tz);
        // Trip.Date ist das lokale Fahrtdatum: reines Kalenderdatum, bewusst keine
        // UTC-Grenze.
        var date = DateOnly.FromDateTime(localStart.DateTime);

        // Guid.Empty counts as "not given" for both ids. Without this, an empty RecordingId would
        // make every save after the first look like a replay.
        var caseId = request.CaseId is { } cid && cid != Guid.Empty ? cid : (Guid?)null;
        var recordingId = request.RecordingId is { } rid && rid != Guid.Empty ? rid : (Guid?)null;

        // Vorabprüfung — Replay (ADR-0066): gleicher Eintrag zur RecordingId
        // existiert bereits, kein zweiter Trip, kein veränderter Eintrag.
        if (recordingId is { } existingTripId
            && await _store.WorkTimeEntries.GetAsync(DeriveEntryId(existingTripId), ct).ConfigureAwait(false) is { } existingEntry)
        {
            var existingTrip = await _store.Trips.GetAsync(existingTripId, ct).ConfigureAwait(false);
            return new TripSaveResult(TripSaveStatus.AlreadySaved, existingTrip, existingEntry, null);
        }

        // Abrechnungssperre: kein nachträglicher Wert in einen abgerechneten Zeitraum.
        var lockEx = await _locks.FindLockAsync(date, caseId, ct).ConfigureAwait(false);
        if (lockEx is not null)
            return new TripSaveResult(TripSaveStatus.PeriodClosed, null, null, lockEx);

        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var now = _clock.Now;
        var requestTrack = request.Track;
        // A track that is empty or fails TrackCodec validation is dropped. The trip is still
        // saved, just without a track.
        var track = requestTrack is { Length: > 0 } && TrackCodec.IsValid(requestTrack)
            ? requestTrack
            : null;

        var trip = new Trip
        {
            CaseId = caseId,
            AppointmentId = request.AppointmentId,
            Date = date,
            StartLocation = Clean(request.StartLocation),
            Destination = Clean(request.Destination),
            Purpose = Clean(request.Purpose),
            Note = Clean(request.Note),
            Kilometers = RoundKilometers(request.Kilometers),
            DurationMinutes = minutes,
            Direction = TripDirection.OneWay,
            StartedAt = request.StartedAt,
            EndedAt = request.EndedAt,
            Track = track,
            OwnerUserId = settings.ServerUserId,
            CreatedAt = now,
            UpdatedAt = now,
        };
        // The trip id must be set before the entry is built, because the entry copies trip.Id into
        // TripId. With a RecordingId the trip takes that id, so a repeated save lands on the same
        // trip and the same derived entry id.
        if (recordingId is { } recordedTripId) trip.Id = recordedTripId;

        var entry = new WorkTimeEntry
        {
            Id = recordingId is { } tripId ? DeriveEntryId(tripId) : Guid.NewGuid(),
            CaseId = caseId,
            AppointmentId = request.AppointmentId,
            Kind = WorkTimeKind.Travel,
            Date = date,
            StartTime = TimeOnly.FromDateTime(localStart.DateTime),
            EndTime = TimeOnly.FromDateTime(localEnd.DateTime),
            Minutes = minutes,
            ActivityDescription = Clean(request.Purpose),
            ContactMode = ContactMode.Indirect,
            // Die interne TripId wird direkt gesetzt — nie LinkId/ExternalSource.
            TripId = trip.Id,
            OwnerUserId = settings.ServerUserId,
            CreatedAt = now,
            UpdatedAt = now,
        };

        // Reisezeit wird nie manuell erfasst (ADR-0067): die Tätigkeit kommt aus
        // dem Aktivitätskatalog, Maßnahme und Tarif aus den Maßnahmen des Falls.
        entry.ActivityTypeId = await ResolveTravelActivityAsync(ct).ConfigureAwait(false);
        // Without a case there is no measure, rate item or billing status; only the activity type
        // is set.
        if (caseId is { } resolvedCase)
            await ResolveMeasureAndRateAsync(entry, resolvedCase, ct).ConfigureAwait(false);

        var replay = false;
        await _store.RunInTransactionAsync(tx =>
        {
            // Replay-Sicherung innerhalb derselben Transaktion (ADR-0066):
            // der Vorabcheck oben liegt außerhalb der Transaktion —
            // die zweite Prüfung verhindert parallele Doppelanlage für
            // dieselbe RecordingId.
            if (tx.Get<WorkTimeEntry>(entry.Id) != null) { replay = true; return; }
            tx.Upsert(trip);
            tx.Upsert(entry);
        }, ct).ConfigureAwait(false);

        // On a replay, return what is actually stored rather than the trip and entry built in this
        // call, since those were never written.
        if (replay)
        {
            var storedTrip = await _store.Trips.GetAsync(trip.Id, ct).ConfigureAwait(false);
            var storedEntry = await _store.WorkTimeEntries.GetAsync(entry.Id, ct).ConfigureAwait(false);
            return new TripSaveResult(TripSaveStatus.AlreadySaved, storedTrip, storedEntry, null);
        }
        return new TripSaveResult(TripSaveStatus.Saved, trip, entry, null);
    }

    /// <summary>
    /// 1:1-Verknüpfung Fahrt → Reisezeit-Eintrag. Bevorzugt die deterministische Id,
    /// fällt sonst auf die interne <c>TripId</c> im Datum des Fahrt-Trips zurück.
    /// </summary>
    public async Task<WorkTimeEntry?> FindEntryAsync(Trip trip, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(trip);
        // The entry found under the derived id is used only if it really points back to this trip.
        // Otherwise every entry on the trip's date is searched. Entries on other dates are not
        // found.
        if (await _store.WorkTimeEntries.GetAsync(DeriveEntryId(trip.Id), ct).ConfigureAwait(false) is { } direct
            && direct.TripId == trip.Id)
            return direct;
        var entries = await _store.GetWorkTimeInRangeAsync(trip.Date, trip.Date, null, ct)
            .ConfigureAwait(false);
        return entries.FirstOrDefault(e => e.TripId == trip.Id);
    }

    /// <summary>
    /// <c>true</c>, wenn Trip oder Eintrag einem anderen Inhaber gehören als dem
    /// aktuellen Anwender (ADR-0028) — dann nur Lesen ohne Änderungsaktionen.
    /// Ungeclaimte Werte (<c>OwnerUserId == null</c>) und ein noch nicht geladener
    /// Anwender sind nie fremd.
    /// </summary>
    public static bool IsForeign(Trip trip, WorkTimeEntry? entry, Guid? currentUserId)
    {
        ArgumentNullException.ThrowIfNull(trip);
        return IsOtherOwner(trip.OwnerUserId, currentUserId)
            || IsOtherOwner(entry?.OwnerUserId, currentUserId);
    }

    /// <summary>
    /// A missing owner or an unknown current user never counts as foreign.
    /// </summary>
    private static bool IsOtherOwner(Guid? owner, Guid? currentUserId) =>
        owner is { } ownerId && currentUserId is { } userId && ownerId != userId;

    /// <summary>Abrechnungsabschluss für Eintrag oder Trip.</summary>
    public async Task<ActivityReportClosure?> FindLockAsync(
        Trip trip, WorkTimeEntry? entry, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(trip);
        var e = entry is null ? null : await _locks.FindLockAsync(entry, ct).ConfigureAwait(false);
        // A lock on the entry takes precedence. Only when the entry has none, or there is no
        // entry, is the trip's date and case checked.
        return e ?? await _locks.FindLockAsync(trip.Date, trip.CaseId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Speichert einen bearbeiteten Eintrag und überträgt Datum, Fall und Zeiten
    /// auf die verknüpfte Fahrt, sofern sie demselben Inhaber gehört und kein
    /// Abrechnungsabschluss greift.
    /// </summary>
    public async Task<TripUpdateResult> SaveEntryWithTripAsync(
        WorkTimeEntry entry, TimeZoneInfo? zone = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var trip = entry.TripId is { } tid
            ? await _store.Trips.GetAsync(tid, ct).ConfigureAwait(false)
            : null;
        // A trip owned by someone other than the entry's owner is left untouched. The entry is
        // still saved alone unless its period is closed, and the result reports a null trip.
        if (trip is not null && IsOtherOwner(trip.OwnerUserId, entry.OwnerUserId))
            trip = null;

        if (trip is not null)
        {
            // Both periods are checked: the trip's current date and case, and the entry's new date
            // and case. This catches moving a trip out of a billed period as well as moving one
            // into it.
            var tripLock = await _locks.FindLockAsync(trip.Date, trip.CaseId, ct).ConfigureAwait(false);
            if (tripLock is not null)
                return new TripUpdateResult(TripUpdateStatus.PeriodClosed, trip, entry, false, tripLock);
            var entryLock = await _locks.FindLockAsync(entry.Date, entry.CaseId, ct).ConfigureAwait(false);
            if (entryLock is not null)
                return new TripUpdateResult(TripUpdateStatus.PeriodClosed, trip, entry, false, entryLock);
            // The changes are applied before the transaction so that the entry and the trip are
            // written together or not at all.
            ApplyEntry(trip, entry, zone ?? TimeZoneInfo.Local);
        }
        else if (await _locks.FindLockAsync(entry.Date, entry.CaseId, ct).ConfigureAwait(false) is { } soloLock)
        {
            return new TripUpdateResult(TripUpdateStatus.PeriodClosed, null, entry, false, soloLock);
        }

        await _store.RunInTransactionAsync(tx =>
        {
            tx.Upsert(entry);
            if (trip is not null) tx.Upsert(trip);
        }, ct).ConfigureAwait(false);
        return new TripUpdateResult(TripUpdateStatus.Updated, trip, entry, false);
    }

    private static void ApplyEntry(Trip trip, WorkTimeEntry entry, TimeZoneInfo tz)
    {
        trip.Date = entry.Date;
        // The appointment is replaced only when the case changes, so that an appointment from the
        // old case does not stay linked to the new one.
        if (trip.CaseId != entry.CaseId)
        {
            trip.CaseId = entry.CaseId;
            trip.AppointmentId = entry.AppointmentId;
        }
        trip.DurationMinutes = entry.Minutes;
        if (entry.StartTime is { } entryStart && entry.EndTime is { } entryEnd)
        {
            var startTime = entryStart;
            var endTime = entryEnd;
            var date = entry.Date.ToDateTime(TimeOnly.MinValue);
            trip.StartedAt = ComposeLocal(date, startTime.ToTimeSpan(), tz);
            // An end time not later than the start is taken to cross midnight. For example, 22:00
            // to 01:00 ends on the next day, and equal times give 24 hours.
            trip.EndedAt = ComposeLocal(
                endTime > startTime ? date : date.AddDays(1),
                endTime.ToTimeSpan(), tz);
        }
        else if (trip.StartedAt is { } oldStart)
        {
            // Keine eigenen Bearbeitungszeiten: das Datum des Eintrags setzt den Tag,
            // die bisherige Start-Uhrzeit bleibt erhalten. Das Ende wird aus den
            // Minuten abgeleitet.
            var localOld = TimeZoneInfo.ConvertTime(oldStart, tz);
            // Example: an old start of 08:15 local and an entry date of the 12th give 08:15 on the
            // 12th. The end is then start plus entry.Minutes.
            var startedAt = ComposeLocal(
                entry.Date.ToDateTime(TimeOnly.MinValue), localOld.TimeOfDay, tz);
            trip.StartedAt = startedAt;
            trip.EndedAt = startedAt.AddMinutes(entry.Minutes);
        }
    }

    public async Task<Trip?> FindTripAsync(WorkTimeEntry entry, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return entry.TripId is { } tid
            ? await _store.Trips.GetAsync(tid, ct).ConfigureAwait(false)
            : null;
    }

    private async Task<Guid?> ResolveTravelActivityAsync(CancellationToken ct)
    {
        var types = await _store.GetActivityTypesAsync(ct).ConfigureAwait(false);
        var match = types.FirstOrDefault(
            t => t.IsActive && string.Equals(t.TechnicalCode, TravelActivityCode, StringComparison.Ordinal));
        // An active entry with the technical code is preferred. After that, a plain Code match is
        // used whether it is active or not. If neither exists, the result is null.
        return match?.Id
            ?? types.FirstOrDefault(
                t => string.Equals(t.Code, TravelActivityCode, StringComparison.Ordinal))?.Id;
    }

    private async Task ResolveMeasureAndRateAsync(
        WorkTimeEntry entry, Guid caseId, CancellationToken ct)
    {
        var services = await _store.GetMeasuresForCaseAsync(caseId, ct).ConfigureAwait(false);
        var picked = MeasureService.AutoSelect(MeasureService.Active(services));
        if (picked is null) return;
        entry.MeasureId = picked.Id;
        await ResolveRateAsync(entry, picked.Id, false, ct).ConfigureAwait(false);
    }

    private async Task ResolveRateAsync(
        WorkTimeEntry entry, Guid measureId, bool keepValidRate, CancellationToken ct)
    {
        var items = new List<ServiceRateItem>();
        var agreements = await _store.GetRateAgreementsForMeasureAsync(measureId, ct).ConfigureAwait(false);
        foreach (var agreement in agreements.Where(a => a.IsActive))
            items.AddRange(await _store.GetRateItemsForAgreementAsync(agreement.Id, ct).ConfigureAwait(false));

        // Called from SaveAsync with keepValidRate false, so the rate is always resolved anew.
        if (keepValidRate && entry.RateItemId is { } current
            && RateResolver.Candidates(items, entry.ActivityTypeId, entry.Date)
                .Any(i => i.Id == current))
            return;

        var resolved = RateResolver.Resolve(items, entry.ActivityTypeId, entry.Date);
        entry.RateItemId = resolved?.Id;
        // Without a matching rate item, the rate is cleared and the status is NotEvaluated.
        entry.BillingStatus = resolved is null
            ? BillingStatus.NotEvaluated
            : BillingStatusResolver.Derive(resolved);
    }

    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static readonly Guid EntryNamespace = new("3b8e4f61-2c7a-4d95-9e18-6a0f5c2d7b43");
}
