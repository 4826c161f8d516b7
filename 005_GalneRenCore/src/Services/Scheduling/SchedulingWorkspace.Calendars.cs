using System.Net.Http;
using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

public sealed partial class SchedulingWorkspace
{
    /// <summary>
    /// Reads a calendar and keeps what it tells us about, once.
    /// </summary>
    /// <returns>What was read; an unusable file stores nothing, not even as far as it parsed.</returns>
    public async Task<CalendarImportSummary> ImportAsync(
        Guid caseId, Guid personId, string? label, CalendarSourceKind kind,
        string? source, string content, Guid? replaces = null,
        int autoRefreshHours = 72, Guid? expectedImportId = null,
        CancellationToken ct = default)
    {
        // Empty or oversized text is turned away before any parsing, so a huge download costs no
        // more than this length check.
        if (string.IsNullOrWhiteSpace(content)
            || content.Length > MaxCalendarChars)
        {
            return new CalendarImportSummary(
                CalendarImportStatus.NotACalendar, 0, null, null);
        }

        // A cheap look at the text first, so something that is plainly not a calendar never
        // reaches the full build.
        if (!IcsCalendar.LooksLikeCalendar(content))
        {
            return new CalendarImportSummary(
                CalendarImportStatus.NotACalendar, 0, null, null);
        }

        var read = CalendarImport.Build(
            content, caseId, personId, label, kind, source, Clock.Now,
            autoRefreshHours: autoRefreshHours);
        // Every rejection returns before the transaction, so a calendar that only partly parsed
        // leaves nothing behind.
        if (read.IsTooLarge)
        {
            return new CalendarImportSummary(
                CalendarImportStatus.TooLarge, 0, null, null);
        }
        if (read.UsesUnsupportedRules)
        {
            return new CalendarImportSummary(
                CalendarImportStatus.Unsupported, 0, null, null);
        }
        if (!read.IsUsable)
        {
            return new CalendarImportSummary(
                CalendarImportStatus.Damaged, 0, null, null);
        }

        var written = 0;
        Guid? calendarId = null;
        DateOnly? coveredUntil = null;
        var gone = false;
        await Store.RunInTransactionAsync(tx =>
        {
            // Checked inside the transaction, so the case and person cannot change between this
            // test and the writes below.
            if (!StillBelongsTogether(tx, caseId, personId))
            {
                // Deleted or moved since the caller last looked. Writing on
                // anyway would orphan the result.
                gone = true;
                return;
            }

            // Keeps the same calendar when it says what it is for, or the one
            // already shared from the same link. A refresh also has to find
            // the very import it started from.
            var target = replaces is { } replacing
                ? tx.Get<PersonCalendar>(replacing)
                : MatchCalendar(
                    tx.ByIndexKey<PersonCalendar>(personId.ToString()), kind,
                    source);
            // A refresh writes only when its target still matches the import it started from;
            // otherwise it reports Gone and writes nothing.
            if (expectedImportId is { } expected
                && !StillTheSameImport(
                    target, kind, source, autoRefreshHours, expected))
            {
                gone = true;
                return;
            }
            var calendar = read.Calendar;
            // Taking over the old id makes the upsert replace the existing calendar instead of
            // adding a second one next to it.
            calendar.Id = target?.Id ?? calendar.Id;
            // Counts up from the replaced calendar, so the first import is revision 1 and each
            // replacement adds one.
            calendar.ImportRevision = (target?.ImportRevision ?? 0) + 1;
            // Only a refresh keeps the timer of the calendar it replaces.
            if (expectedImportId is not null)
            {
                calendar.AutoRefreshHours = target?.AutoRefreshHours
                    ?? calendar.AutoRefreshHours;
            }
            // Keeps the first creation time across replacements; a brand-new calendar gets the
            // default value here.
            calendar.CreatedAt = target?.CreatedAt ?? default;
            // A fresh choice of a link counts as agreeing to refreshes, a file never does, and a
            // refresh carries over whatever was agreed before.
            calendar.AutoRefreshConfirmed = expectedImportId is not null
                ? target?.AutoRefreshConfirmed ?? false
                : kind == CalendarSourceKind.Url;
            // Cleared because this import succeeded, so the refresh timer starts over from the new
            // import.
            calendar.LastRefreshAttemptAt = null;
            // Commitments are keyed by their own guid and the store never sees
            // the calendar replaced, so the old ones go here.
            foreach (var stale in tx.ByParent<ExternalCommitment>(calendar.Id))
            {
                tx.Delete<ExternalCommitment>(stale.Id);
            }
            // The calendar is written only after its old commitments are deleted, so both sets
            // never stand side by side inside one transaction.
            tx.Upsert(calendar);
            foreach (var commitment in read.Commitments)
            {
                // Each commitment is stamped with the calendar, import and revision it came from,
                // which is how a later replacement or removal finds it.
                commitment.CalendarId = calendar.Id;
                commitment.ImportId = calendar.ImportId;
                commitment.ImportRevision = calendar.ImportRevision;
                tx.Upsert(commitment);
            }
            written = read.Commitments.Count;
            calendarId = calendar.Id;
            coveredUntil = calendar.CoveredUntil;
        }, ct).ConfigureAwait(false);
        return gone
            ? new CalendarImportSummary(CalendarImportStatus.Gone, 0, null, null)
            : new CalendarImportSummary(
                CalendarImportStatus.Imported, written, calendarId, coveredUntil);
    }

    /// <summary>
    /// Refreshes every linked calendar whose refresh has fallen due, the
    /// longest-imported first. Each attempt is recorded before the download.
    /// </summary>
    /// <returns>How many were refreshed.</returns>
    public async Task<int> RefreshDueAsync(
        HttpClient http, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(http);
        // Oldest imports come first, so when the run is cancelled part-way the calendars that have
        // waited longest were handled.
        var due = (await Store.PersonCalendars.AllAsync(ct)
                .ConfigureAwait(false))
            .Where(calendar => CalendarRefresh.IsDue(calendar, Clock.Now))
            .OrderBy(calendar => calendar.ImportedAt)
            .ToList();
        var refreshed = 0;
        foreach (var calendar in due)
        {
            ct.ThrowIfCancellationRequested();
            var attemptedAt = Clock.Now;
            // Recorded before the download, so a failing or hanging source does not become due
            // again on the very next run.
            await Store.PersonCalendars.TryPatchAsync(
                calendar.Id, entry => entry.LastRefreshAttemptAt = attemptedAt,
                ct).ConfigureAwait(false);
            var content = await CalendarSource
                .DownloadAsync(http, calendar.SourceUrl, ct)
                .ConfigureAwait(false);
            if (content is null)
            {
                // The attempt is already recorded, so the next try waits its turn.
                continue;
            }
            // Through the same road a choice takes, so the restriction is
            // decided once, in one place.
            var result = await ImportAsync(calendar.CaseId, calendar.PersonId,
                calendar.Label, CalendarSourceKind.Url, calendar.SourceUrl,
                content, calendar.Id, calendar.AutoRefreshHours,
                // Only the import that was just tried, so a calendar changed
                // in the meantime is not overwritten.
                calendar.ImportId, ct).ConfigureAwait(false);
            // A Gone or rejected result still counts as an attempt, because the attempt time was
            // already stored above.
            if (result.Success)
            {
                refreshed++;
            }
        }
        return refreshed;
    }

    /// <summary>
    /// The calendar already shared from the same source, if there is one.
    /// Choosing that source again replaces it rather than keeping a second copy
    /// that nothing tells apart from the first.
    /// </summary>
    public async Task<PersonCalendar?> FindSameSourceAsync(
        Guid personId, CalendarSourceKind kind, string? source,
        CancellationToken ct = default) =>
        MatchCalendar(await GetCalendarsAsync(personId, ct).ConfigureAwait(false),
            kind, source, includeFiles: true);

    /// <summary>
    /// The calendar already shared from the same source, if there is one.
    /// Files only count when <paramref name="includeFiles"/> is set.
    /// </summary>
    private static PersonCalendar? MatchCalendar(
        IReadOnlyList<PersonCalendar> calendars, CalendarSourceKind kind,
        string? source, bool includeFiles = false)
    {
        // A blank source never matches. Files are left out unless asked for, because two different
        // files can share the same name.
        if (string.IsNullOrWhiteSpace(source)
            || (kind == CalendarSourceKind.File && !includeFiles))
        {
            return null;
        }
        // When several match, the most recently imported one wins.
        return calendars
            .Where(calendar => calendar.SourceKind == kind)
            .OrderByDescending(calendar => calendar.ImportedAt)
            .FirstOrDefault(calendar => kind == CalendarSourceKind.Url
                ? SameLink(calendar.SourceUrl, source)
                : string.Equals(
                    calendar.SourceFileName, source, StringComparison.Ordinal));
    }

    /// <summary>
    /// Whether two links point at the same place: the same text, or the same
    /// scheme, host, port and path with query, where scheme and host are
    /// compared without regard to case.
    /// </summary>
    private static bool SameLink(string? left, string right) =>
        !string.IsNullOrWhiteSpace(left)
        && !string.IsNullOrWhiteSpace(right)
        && (string.Equals(left, right, StringComparison.Ordinal)
            || (Uri.TryCreate(left, UriKind.Absolute, out var first)
                && Uri.TryCreate(right, UriKind.Absolute, out var second)
                && string.Equals(first.Scheme, second.Scheme,
                    StringComparison.OrdinalIgnoreCase)
                && string.Equals(first.Host, second.Host, StringComparison.OrdinalIgnoreCase)
                && first.Port == second.Port
                && string.Equals(first.PathAndQuery, second.PathAndQuery, StringComparison.Ordinal)));

    /// <summary>
    /// Stops following a calendar and forgets what it was read into.
    /// </summary>
    public async Task RemoveCalendarAsync(
        Guid calendarId, CancellationToken ct = default)
    {
        // Its own commitments are keyed by a Guid of their own and the
        // calendar owns nobody, so nothing else ever finds them again.
        var owned = (await Store.ExternalCommitments.AllAsync(ct)
                .ConfigureAwait(false))
            .Where(commitment => commitment.CalendarId == calendarId);
        // The commitments are deleted before the calendar, so a failure part-way leaves the
        // calendar and never commitments without their calendar.
        foreach (var commitment in owned)
        {
            await Store.ExternalCommitments.DeleteAsync(commitment.Id, ct).ConfigureAwait(false);
        }
        await Store.PersonCalendars.DeleteAsync(calendarId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Records a commitment, such as one entered by hand with no calendar
    /// behind it.
    /// </summary>
    /// <returns>False when the case or person it is for is gone.</returns>
    public async Task<bool> SaveCommitmentAsync(
        ExternalCommitment commitment, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(commitment);
        // One with no calendar behind it was entered by hand.
        if (commitment.CalendarId is null)
        {
            // Marked as manual here, so callers cannot leave a commitment without a calendar
            // labelled as one that came from a calendar.
            commitment.Source = ExternalCommitmentSource.Manual;
        }
        var saved = false;
        await Store.RunInTransactionAsync(tx =>
        {
            // Saves nothing when the case is gone or the person now belongs to another case, and
            // the caller gets false.
            if (!StillBelongsTogether(tx, commitment.CaseId, commitment.PersonId))
            {
                return;
            }
            tx.Upsert(commitment);
            saved = true;
        }, ct).ConfigureAwait(false);
        return saved;
    }

    /// <summary>
    /// The refresh being acted on, rather than one that moved the source or
    /// switched the timer off in the meantime. Source, timer, confirmation and
    /// import all have to be as they were.
    /// </summary>
    private static bool StillTheSameImport(
        PersonCalendar? target, CalendarSourceKind kind, string? source,
        int autoRefreshHours, Guid expectedImportId) =>
        target is not null
        && target.SourceKind == kind
        && target.AutoRefreshHours == autoRefreshHours
        && target.AutoRefreshConfirmed
        && target.ImportId == expectedImportId
        && string.Equals(target.SourceUrl, source, StringComparison.Ordinal);
}
