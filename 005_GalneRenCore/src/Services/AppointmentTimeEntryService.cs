using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Deterministic identities for appointment-level time entries.
/// </summary>
public static class AppointmentTimeEntryIdentity
{
    /// <summary>Fixed namespace for appointment time-entry IDs.</summary>
    private static readonly Guid Namespace = new("7c1f5b2e-9d34-4a6b-8e0f-2b6d1c9a4e73");

    /// <summary>
    /// The id of the appointment's time entry: a name-based UUID (version 5, SHA-1) of the
    /// appointment id in <see cref="Namespace"/>, so every device derives the same id.
    /// </summary>
    public static Guid DeriveEntryId(Guid appointmentId)
    {
        var name = new byte[32];
        Namespace.TryWriteBytes(name.AsSpan(0, 16), bigEndian: true, out _);
        appointmentId.TryWriteBytes(name.AsSpan(16, 16), bigEndian: true, out _);
        var hash = System.Security.Cryptography.SHA1.HashData(name);
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash.AsSpan(0, 16), bigEndian: true);
    }
}

/// <summary>
/// Result of <see cref="AppointmentTimeEntryService.CreateFromAppointmentAsync"/>.
/// </summary>
public sealed record AppointmentTimeEntryResult(
    AppointmentTimeEntryStatus Status,
    WorkTimeEntry? Entry);

/// <summary>
/// Creates a deterministic appointment-level time entry from an <see cref="Appointment"/>.
///
/// Idempotency: if a time entry already exists for the appointment, no new entry is created.
/// </summary>
public sealed class AppointmentTimeEntryService
{
    private readonly IDataStore store;
    private readonly IClock clock;

    public AppointmentTimeEntryService(IDataStore store, IClock clock)
    {
        this.store = store;
        this.clock = clock;
    }

    /// <summary>
    /// Derives an appointment-level <see cref="WorkTimeEntry"/> from the given appointment.
    ///
    /// Returns <see cref="AppointmentTimeEntryStatus.AlreadyExists"/> without writing when a
    /// time entry for that appointment already exists.
    /// Returns <see cref="AppointmentTimeEntryStatus.NoDuration"/> when neither actual nor
    /// planned duration is available.
    /// </summary>
    public async Task<AppointmentTimeEntryResult> CreateFromAppointmentAsync(
        Appointment appointment,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(appointment);

        var existing = await store.GetWorkTimeForAppointmentAsync(appointment.Id, ct)
            .ConfigureAwait(false);

        // Only existence is checked, not content: a later change to the appointment does not
        // update the entry already written, and the first entry found is returned.
        if (existing.Count > 0)
        {
            return new AppointmentTimeEntryResult(AppointmentTimeEntryStatus.AlreadyExists, existing[0]);
        }

        var entry = await BuildDraftAsync(appointment, ct).ConfigureAwait(false);

        if (entry is null)
        {
            return new AppointmentTimeEntryResult(AppointmentTimeEntryStatus.NoDuration, null);
        }

        await store.WorkTimeEntries.UpsertAsync(entry, ct).ConfigureAwait(false);

        return new AppointmentTimeEntryResult(AppointmentTimeEntryStatus.Created, entry);
    }

    /// <summary>
    /// Builds (but does <b>not</b> persist) the deterministic appointment-level entry derived
    /// from <paramref name="appointment"/>, including activity type and rate. Returns
    /// <c>null</c> when there is no duration to derive from.
    /// </summary>
    public async Task<WorkTimeEntry?> BuildDraftAsync(Appointment appointment, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(appointment);

        var settings = await store.GetSettingsAsync(ct).ConfigureAwait(false);

        var minutes = DurationCalculator.ActualMinutes(appointment);
        // fromActual is fixed before any fallback, so the start and end times come from the same
        // source as the minutes.
        var fromActual = minutes is > 0;
        // A zero or negative actual duration counts as missing; the planned duration is used
        // instead.
        if (minutes is null || minutes <= 0)
        {
            minutes = DurationCalculator.PlannedMinutes(appointment);
        }

        // A null planned duration also ends here, because the comparison with a null value is
        // false; the null is then rejected by minutes.Value below instead of returning null.
        if (minutes <= 0)
        {
            return null;
        }

        var kind = appointment.Kind is AppointmentKind.TeamMeeting or AppointmentKind.DocumentationTime
            ? WorkTimeKind.Other
            : WorkTimeKind.DirectContact;

        var entry = new WorkTimeEntry
        {
            Id = AppointmentTimeEntryIdentity.DeriveEntryId(appointment.Id),
            CaseId = appointment.CaseId != Guid.Empty ? appointment.CaseId : null,
            AppointmentId = appointment.Id,
            MeasureId = appointment.MeasureId,
            Kind = kind,
            Date = appointment.Date,
            StartTime = fromActual
                ? appointment.ActualStart is { } actualStart
                    ? TimeOnly.FromDateTime(actualStart.LocalDateTime)
                    : appointment.PlannedStart
                : appointment.PlannedStart,
            EndTime = fromActual
                ? appointment.ActualEnd is { } actualEnd
                    ? TimeOnly.FromDateTime(actualEnd.LocalDateTime)
                    : appointment.PlannedEnd
                : appointment.PlannedEnd,
            Minutes = minutes.Value,
            IsAutoGenerated = true,
            ContactMode = Services.Reporting.ContactModeResolver.Default(appointment.Kind),
            OwnerUserId = settings.ServerUserId,
            CreatedAt = clock.Now,
            UpdatedAt = clock.Now,
        };

        // The rate lookup reads ActivityTypeId, so the activity type must be set before
        // ResolveRateAsync runs.
        entry.ActivityTypeId = await ResolveActivityTypeAsync(kind, ct).ConfigureAwait(false);
        await ResolveRateAsync(entry, ct).ConfigureAwait(false);

        return entry;
    }

    private async Task<Guid?> ResolveActivityTypeAsync(WorkTimeKind kind, CancellationToken ct)
    {
        var code = TimeActivityMigration.CodeForKind(kind);
        var types = await store.GetActivityTypesAsync(ct).ConfigureAwait(false);
        // The code is matched exactly and case-sensitively; when no type matches, the ID stays
        // null and no error is raised.
        return types.FirstOrDefault(t => string.Equals(t.Code, code, StringComparison.Ordinal))?.Id;
    }

    /// <summary>Snapshot of the applicable rate and the billing status derived from it.</summary>
    private async Task ResolveRateAsync(WorkTimeEntry entry, CancellationToken ct)
    {
        // Without a measure there are no agreements to look in, so the rate and billing status
        // stay at their defaults.
        if (entry.MeasureId is not { } measureId)
        {
            return;
        }

        var agreements = await store.GetRateAgreementsForMeasureAsync(measureId, ct).ConfigureAwait(false);
        var items = new List<ServiceRateItem>();
        // Items from every active agreement are pooled, and RateResolver chooses among them by
        // activity type and entry date.
        foreach (var agreement in agreements.Where(a => a.IsActive))
        {
            items.AddRange(await store.GetRateItemsForAgreementAsync(agreement.Id, ct).ConfigureAwait(false));
        }

        var rate = RateResolver.Resolve(items, entry.ActivityTypeId, entry.Date);
        entry.RateItemId = rate?.Id;
        entry.BillingStatus = BillingStatusResolver.Derive(rate);
    }
}
