using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

public sealed partial class SchedulingWorkspace
{
    /// <summary>
    /// Finds the times to offer for a request: what others told us first,
    /// then what was booked, read together. Everything else is the planning
    /// engine's business.
    /// </summary>
    /// <param name="movedAppointmentId">
    /// An appointment being moved: it keeps its time for now, so it must not
    /// count against being booked somewhere else.
    /// </param>
    public async Task<SlotSearchResult> FindSlotsAsync(
        Guid caseId, SchedulingRequest request, Guid? movedAppointmentId = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Leaving the moved appointment out means its current time does not block the new times
        // being looked for.
        var appointments = (await Store.GetAppointmentsInRangeAsync(
                request.From, request.Until, ct).ConfigureAwait(false))
            .Where(appointment => movedAppointmentId is not { } moved
                || appointment.Id != moved)
            .ToList();
        var commitments = await GetCommitmentsAsync(caseId, ct: ct).ConfigureAwait(false);
        // The practitioner has no person record or shared calendar, so only the other participants
        // are looked up here.
        var persons = request.Participants
            .Where(id => id != AvailabilityBoard.Practitioner)
            .ToHashSet();
        var calendars = (await Store.PersonCalendars.AllAsync(ct).ConfigureAwait(false))
            .Where(calendar => persons.Contains(calendar.PersonId))
            .ToList();
        var knowledge = AvailabilityBoard.Build(
            appointments, calendars, commitments, persons,
            request.From, request.Until);
        // Persons still pending are passed back beside the slots, so the caller can see which
        // answers are incomplete.
        return new SlotSearchResult(
            SlotFinder.Find(request, knowledge.Busy, knowledge.Unknown),
            knowledge.PendingPersons);
    }
}
