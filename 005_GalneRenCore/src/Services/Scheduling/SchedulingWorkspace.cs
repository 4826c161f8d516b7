using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Shared calendars, the commitments read from them or entered by hand, and
/// the search for times to offer.
/// </summary>
public sealed partial class SchedulingWorkspace(IDataStore store, IClock clock)
{
    /// <summary>
    /// Assigned once from the primary constructor and never reassigned anywhere in this class.
    /// </summary>
    private IDataStore Store = store;
    private IClock Clock = clock;

    /// <summary>The longest calendar text that is read at all.</summary>
    public const int MaxCalendarChars = 4 * 1024 * 1024;

    /// <summary>
    /// The calendars this person has shared, newest first.
    /// </summary>
    /// <returns>Sorted by the time each calendar was last imported, most recent first.</returns>
    public async Task<IReadOnlyList<PersonCalendar>> GetCalendarsAsync(
        Guid personId, CancellationToken ct = default) =>
        (await Store.PersonCalendars.AllAsync(ct).ConfigureAwait(false))
            .Where(calendar => calendar.PersonId == personId)
            .OrderByDescending(calendar => calendar.ImportedAt)
            .ToList();

    /// <summary>
    /// The commitments recorded for a case, earliest first. <paramref
    /// name="personId"/> narrows this to one person.
    /// </summary>
    public async Task<IReadOnlyList<ExternalCommitment>> GetCommitmentsAsync(
        Guid caseId, Guid? personId = null, CancellationToken ct = default) =>
        (await Store.ExternalCommitments.AllAsync(ct)
                .ConfigureAwait(false))
            .Where(commitment => commitment.CaseId == caseId)
            .Where(commitment => !personId.HasValue || commitment.PersonId == personId.Value)
            .OrderBy(commitment => commitment.Date)
            .ThenBy(commitment => commitment.StartTime)
            .ToList();
}
