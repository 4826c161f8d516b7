using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Companion;

/// <summary>Outcome of one mobile command against an appointment.</summary>
public sealed record CompanionCommandResult(bool Ok, string? Error)
{
    /// <summary>
    /// One shared success instance is returned by every successful path.
    /// </summary>
    public static readonly CompanionCommandResult Success = new(true, null);

    public static CompanionCommandResult Fail(string error) => new(false, error);
}

/// <summary>
/// Applies the three commands the mobile companion (MobilDash, ADR-0041) can issue —
/// start, end, note — against the canonical store (ADR-0014), so appointment list,
/// timeline and time account stay in lockstep with company-PC data.
/// </summary>
/// <remarks>
/// Offline-replay safety is explicit, not incidental (ADR-0042):
/// <list type="bullet">
/// <item><b>state</b> — a "start" for an appointment that is already running succeeds without
/// change, and an "end" for a finished appointment only settles its time entry again;</item>
/// <item><b>idempotency</b> — a command id seen before short-circuits before any mutation;</item>
/// <item><b>runtime</b> (ADR-0045) — a start older than <see cref="MaxStartAge"/> belongs to
/// yesterday and is refused rather than producing a 14-hour session, and a captured instant
/// is never allowed into the future beyond <see cref="MaxClockSkew"/> (a companion clock a
/// week ahead would otherwise win every "latest timestamp" argument).</item>
/// </list>
/// </remarks>
public sealed class CompanionCommandProcessor
{
    public const string Start = "start";
    public const string End = "end";
    public const string Note = "note";

    /// <summary>ADR-0045: a start reported more than this long after it happened is stale.</summary>
    public static readonly TimeSpan MaxStartAge = TimeSpan.FromHours(12);

    /// <summary>ADR-0045: a timestamp more than this far in the future is replaced by the current time.</summary>
    public static readonly TimeSpan MaxClockSkew = TimeSpan.FromMinutes(5);

    /// <summary>ADR-0045: a note within this window of an identical existing note collapses.</summary>
    private static readonly TimeSpan NoteDeduplicationWindow = TimeSpan.FromSeconds(2);

    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly AppointmentWorkflow _workflow;
    private readonly AppointmentTimeEntryService _timeEntries;
    private readonly ICompanionCommandLedger _ledger;
    private readonly ICompanionCommandSink _sink;

    /// <summary>
    /// Commands run against read-modify-write code paths
    /// (<see cref="StartAsync"/> reads <c>GetRunningAppointmentAsync</c>); processing two
    /// concurrently would let both reads see "nothing running". Gating keeps the no-two-running
    /// check honest (ADR-0042).
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public CompanionCommandProcessor(
        IDataStore store,
        IClock clock,
        AppointmentWorkflow workflow,
        AppointmentTimeEntryService timeEntries,
        ICompanionCommandLedger ledger,
        ICompanionCommandSink sink)
    {
        _store = store;
        _clock = clock;
        _workflow = workflow;
        _timeEntries = timeEntries;
        _ledger = ledger;
        _sink = sink;
    }

    public async Task<CompanionCommandResult> HandleAsync(
        string command, Guid appointmentId, DateTimeOffset at, string? text,
        string? commandId, CancellationToken ct = default)
    {
        // Every command waits for the single slot, so the ledger check, the state checks and the
        // writes run one command at a time.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A command id that is already completed returns success before the appointment is
            // even loaded; a null or empty id skips the ledger entirely.
            if (commandId is { Length: > 0 } && _ledger.IsCompleted(commandId))
                return CompanionCommandResult.Success;

            var appointment = await _store.Appointments.GetAsync(appointmentId, ct).ConfigureAwait(false);
            if (appointment is null)
                return CompanionCommandResult.Fail("not_found");

            // The captured time is clamped once here, so start, end and note all see the same
            // corrected instant.
            var captured = Captured(at);
            var result = command switch
            {
                Start => await StartAsync(appointment, captured, ct).ConfigureAwait(false),
                End => await EndAsync(appointment, captured, ct).ConfigureAwait(false),
                Note => await NoteAsync(appointment, captured, text, ct).ConfigureAwait(false),
                _ => CompanionCommandResult.Fail("unknown_command")
            };
            // Failed commands are not recorded in the ledger, so a retry with the same id is
            // evaluated again, and the sink is not notified.
            if (!result.Ok)
                return result;

            // The id is recorded only after the handler succeeded and before the sink is told, so
            // a retry arriving after the notification is already deduplicated.
            if (commandId is { Length: > 0 })
                _ledger.Complete(commandId); // record before telling the UI, so a retry races nothing

            await _sink.StateChangedAsync(ct).ConfigureAwait(false);
            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>ADR-0045: timestamps too far in the future are clamped to the current time, then made local.</summary>
    private DateTimeOffset Captured(DateTimeOffset at)
    {
        var now = _clock.Now;
        // Example: with the clock at 10:00, 10:04 is kept and 10:06 becomes 10:00. Past times are
        // never clamped here.
        return (at > now + MaxClockSkew ? now : at).ToLocalTime();
    }

    private async Task<CompanionCommandResult> StartAsync(
        Appointment appointment, DateTimeOffset at, CancellationToken ct)
    {
        // Checked before CanStart, so a repeated start is reported as success rather than a state
        // failure.
        if (appointment.State == AppointmentState.Running)
            return CompanionCommandResult.Success; // replay, or the UI and the device raced

        if (!AppointmentWorkflow.CanStart(appointment))
            return CompanionCommandResult.Fail("state");

        // ADR-0045: "start 09:30" reported at 23:00 is not a 13½-hour session.
        if (_clock.Now - at > MaxStartAge)
            return CompanionCommandResult.Fail("stale");

        // Only one appointment may be running; this read is why commands are serialised by the
        // gate.
        if (await _store.GetRunningAppointmentAsync(ct).ConfigureAwait(false) is not null)
            return CompanionCommandResult.Fail("already_running");

        _workflow.Start(appointment);
        // The reported time replaces whatever start the workflow may have set, so a delayed
        // command keeps its real start time.
        appointment.ActualStart = at;
        await _store.Appointments.UpsertAsync(appointment, ct).ConfigureAwait(false);
        return CompanionCommandResult.Success;
    }

    private async Task<CompanionCommandResult> EndAsync(
        Appointment appointment, DateTimeOffset at, CancellationToken ct)
    {
        // Completed and cancelled appointments skip the transition but still settle the time entry
        // and request follow-up.
        if (appointment.State is AppointmentState.Completed or AppointmentState.Cancelled)
            return await FinishEndAsync(appointment, ct).ConfigureAwait(false); // replayed end → idempotent

        if (!AppointmentWorkflow.CanEnd(appointment))
            return CompanionCommandResult.Fail("state");

        _workflow.End(appointment);
        // An end earlier than the recorded start is raised to the start, so the session length is
        // never negative; a missing start keeps the reported end.
        appointment.ActualEnd = appointment.ActualStart is { } start && at < start ? start : at;
        await _store.Appointments.UpsertAsync(appointment, ct).ConfigureAwait(false);
        return await FinishEndAsync(appointment, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Settlement shared by the live transition and the replay path: the account entry is an
    /// idempotent upsert (ADR-0042), so a retried or replayed "end" converges on one entry,
    /// and a legacy session whose end arrived without an entry gets one now.
    /// </summary>
    private async Task<CompanionCommandResult> FinishEndAsync(
        Appointment appointment, CancellationToken ct)
    {
        // Called on every end, including replays, so it must tolerate being run repeatedly for one
        // appointment.
        await _timeEntries.CreateFromAppointmentAsync(appointment, ct).ConfigureAwait(false);
        _sink.FollowUpRequested(appointment.Id);
        return CompanionCommandResult.Success;
    }

    private async Task<CompanionCommandResult> NoteAsync(
        Appointment appointment, DateTimeOffset at, string? text, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(text))
            return CompanionCommandResult.Fail("empty");

        // Comparison and storage both use the trimmed text, so notes differing only in surrounding
        // whitespace count as the same note.
        var trimmed = text.Trim();
        var existing = await _store.GetMarkersForAppointmentAsync(appointment.Id, ct).ConfigureAwait(false);

        // ADR-0045: timeline markers carry no idempotency id, so a retry would write the note twice.
        // Identity is the pair (appointment, wording): the same text submitted twice seconds
        // apart is the same note; the same text in an hour is a different observation.
        if (existing.Any(m => string.Equals(m.Text, trimmed, StringComparison.Ordinal)
                              && (m.At - at).Duration() < NoteDeduplicationWindow))
            return CompanionCommandResult.Success;

        // New notes are ordered after all existing markers of the appointment by taking the
        // current count as their sort order.
        await _store.TimelineMarkers.UpsertAsync(new TimelineMarker
        {
            AppointmentId = appointment.Id,
            CaseId = appointment.CaseId,
            At = at,
            Kind = StatementKind.Observation,
            Text = trimmed,
            SortOrder = existing.Count
        }, ct).ConfigureAwait(false);

        return CompanionCommandResult.Success;
    }
}
