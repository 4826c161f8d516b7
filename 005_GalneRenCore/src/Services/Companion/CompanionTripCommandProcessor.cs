/*
 * Executes the companion's trip start and trip end commands against the trip recorder, one command
 * at a time. HandleAsync checks the command ledger, clamps the reported time and dispatches to
 * StartAsync or EndAsync. Only on success does it record the command ID, ask the sink to open the
 * trip when one was actually started or ended, and signal a state change. Repeated or already
 * satisfied commands report success without touching the recorder again.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Companion;

/// <summary>
/// Verarbeitet die Fahrt-Befehle des Pendants („Losgefahren“ und „Angekommen“). Bereits quittierte
/// Befehls-IDs werden nicht noch einmal ausgeführt.
/// </summary>
public sealed class CompanionTripCommandProcessor
{
    public const string TripStart = "trip_start";
    public const string TripEnd = "trip_end";

    /// <summary>Ältere Fahrtbeginne werden nicht mehr angelegt.</summary>
    public static readonly TimeSpan MaxTripAge = TimeSpan.FromMinutes(10080);

    /// <summary>
    /// Compares exactly against the two strings that the switch in HandleAsync dispatches on; any
    /// other string counts as not a trip command.
    /// </summary>
    public static bool IsTripCommand(string command) =>
        command is TripStart or TripEnd;

    private IDataStore store;
    /// <summary>
    /// A single permit makes concurrent HandleAsync calls on this instance run one after another,
    /// so one command's ledger check, recorder work and ledger completion never interleave with
    /// another's.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    private IClock clock;
    private ICompanionTripRecorder recorder;
    private ICompanionCommandLedger ledger;
    private ICompanionTripSink sink;

    public CompanionTripCommandProcessor(IDataStore store, IClock clock,
        ICompanionTripRecorder recorder, ICompanionCommandLedger ledger, ICompanionTripSink sink)
    {
        this.store = store;
        this.clock = clock;
        this.recorder = recorder;
        this.ledger = ledger;
        this.sink = sink;
    }

    /// <summary>
    /// Ein Fahrt-Befehl. Ohne Fahrten-Id wird der Befehl mit „not_found“ abgewiesen.
    /// </summary>
    public async Task<CompanionCommandResult> HandleAsync(string command, Guid tripId,
        DateTimeOffset at, Guid? caseId, Guid? appointmentId, string? commandId,
        CancellationToken ct = default)
    {
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // This check comes first, so a completed ID returns success even if the trip ID is
            // empty or the command is unknown; a null or empty ID skips the ledger.
            if (commandId is { Length: > 0 } && ledger.IsCompleted(commandId))
                return CompanionCommandResult.Success;

            if (tripId == Guid.Empty)
                return CompanionCommandResult.Fail("not_found");

            var now = Captured(at);
            (CompanionCommandResult result, bool needsClientRefresh) outcome = command switch
            {
                TripStart => await StartAsync(tripId, now, caseId, appointmentId, ct).ConfigureAwait(false),
                TripEnd => await EndAsync(tripId, now, ct).ConfigureAwait(false),
                _ => (CompanionCommandResult.Fail("unknown_command"), false),
            };

            // Failures leave the ledger untouched, so a retry with the same command ID runs again.
            if (!outcome.result.Ok) return outcome.result;

            if (commandId is { Length: > 0 })
                ledger.Complete(commandId);
            // This is true only when the recorder really started or ended a trip; idempotent
            // successes still reach StateChangedAsync.
            if (outcome.needsClientRefresh)
                sink.TripOpenRequested(tripId);
            await sink.StateChangedAsync(ct).ConfigureAwait(false);
            return outcome.result;
        }
        finally
        {
            gate.Release();
        }
    }

    private DateTimeOffset Captured(DateTimeOffset at)
    {
        var now = clock.Now;
        // A timestamp more than MaxClockSkew ahead of the clock is replaced by the clock's time,
        // and earlier times are kept; the result is then converted to local time.
        return (at > now + CompanionCommandProcessor.MaxClockSkew ? now : at).ToLocalTime();
    }

    private async Task<(CompanionCommandResult result, bool needsClientRefresh)> StartAsync(
        Guid tripId, DateTimeOffset at, Guid? caseId, Guid? appointmentId, CancellationToken ct)
    {
        var current = await recorder.CurrentAsync(ct).ConfigureAwait(false);
        if (current != null)
        {
            // Eine laufende Fahrt: derselbe Start gilt als erledigt, ein anderer wird abgewiesen.
            return current.Id == tripId
                ? (CompanionCommandResult.Success, false)
                : (CompanionCommandResult.Fail("trip_running"), false);
        }

        // A trip already stored counts as a duplicate start and succeeds without being restarted.
        var finished = await store.Trips.GetAsync(tripId, ct).ConfigureAwait(false);
        if (finished != null)
            return (CompanionCommandResult.Success, false);

        // MaxTripAge is 10080 minutes, which is seven days: a start reported eight days ago fails
        // with stale, while one from six days ago proceeds. Because of the checks above, a stale
        // start for a known trip still succeeds.
        if (clock.Now - at > MaxTripAge)
            return (CompanionCommandResult.Fail("stale"), false);

        var (linkedCaseId, linkedAppointmentId) =
            await ResolveLinkAsync(caseId, appointmentId, ct).ConfigureAwait(false);
        var started = await recorder.StartAsync(tripId, at, linkedCaseId, linkedAppointmentId, ct)
            .ConfigureAwait(false);
        if (!started)
            return (CompanionCommandResult.Fail("error"), false);
        return (CompanionCommandResult.Success, true);
    }

    private async Task<(CompanionCommandResult result, bool needsClientRefresh)> EndAsync(Guid tripId,
        DateTimeOffset at, CancellationToken ct)
    {
        var open = await recorder.CurrentAsync(ct).ConfigureAwait(false);
        if (open == null || open.Id != tripId)
        {
            // Eine bereits geschlossene Fahrt zählt als vollbracht.
            var finished = await store.Trips.GetAsync(tripId, ct).ConfigureAwait(false);
            return finished != null
                ? (CompanionCommandResult.Success, false)
                : (CompanionCommandResult.Fail("not_found"), false);
        }

        // A trip that has already arrived and awaits review is not arrived again; the repeated end
        // is reported as success.
        if (open.Phase == CompanionTripPhase.AwaitingReview)
            return (CompanionCommandResult.Success, false);

        // The arrival can never precede the start: a trip started at 09:00 with an end reported at
        // 08:55 arrives at 09:00.
        var arrival = at < open.StartedAt ? open.StartedAt : at;
        var ended = await recorder.ArriveAsync(tripId, arrival, ct).ConfigureAwait(false);
        if (!ended)
            return (CompanionCommandResult.Fail("error"), false);
        return (CompanionCommandResult.Success, true);
    }

    private async Task<bool> IsOpenCaseAsync(Guid caseId, CancellationToken ct)
    {
        var entry = await store.Cases.GetAsync(caseId, ct).ConfigureAwait(false);
        return entry is { Status: CaseStatus.Active or CaseStatus.Paused };
    }

    /// <summary>
    /// Only open (Active or Paused) cases are linked. An explicit case with appointment of case B
    /// gives (case, null). Without a usable case, the appointment's open case is adopted together
    /// with it. An appointment of a closed case gives (null, null).
    /// </summary>
    private async Task<(Guid? caseId, Guid? appointmentId)> ResolveLinkAsync(Guid? caseId,
        Guid? appointmentId, CancellationToken ct)
    {
        var resolvedCaseId = caseId is { } id && id != Guid.Empty && await IsOpenCaseAsync(id, ct).ConfigureAwait(false)
            ? id
            : (Guid?)null;
        if (appointmentId is not { } appointmentKey || appointmentKey == Guid.Empty)
            return (resolvedCaseId, null);

        var appointment = await store.Appointments.GetAsync(appointmentKey, ct).ConfigureAwait(false);
        if (appointment is null)
            return (resolvedCaseId, null);

        if (resolvedCaseId is null)
            return appointment.CaseId != Guid.Empty
                   && await IsOpenCaseAsync(appointment.CaseId, ct).ConfigureAwait(false)
                ? (appointment.CaseId, appointmentKey)
                : (null, null);

        return appointment.CaseId == resolvedCaseId.Value
            ? (resolvedCaseId, appointmentKey)
            : (resolvedCaseId, null);
    }
}
