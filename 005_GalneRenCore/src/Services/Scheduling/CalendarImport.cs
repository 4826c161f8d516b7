using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Ergebnis einer Kalenderprüfung: der hinterlegte Kalender und die daraus abgeleiteten Termine.
/// </summary>
/// <param name="Commitments">
/// Termine aus diesem Importstand.
/// </param>
public sealed record CalendarImportResult(
    PersonCalendar Calendar,
    IReadOnlyList<ExternalCommitment> Commitments,
    bool IsCalendar,
    bool IsIntact,
    bool IsTooLarge,
    bool UsesUnsupportedRules)
{
    /// <summary>
    /// Always equals the number of built entries, which never exceeds MaxCommitments.
    /// </summary>
    public int EventCount => Commitments.Count;

    /// <summary>
    /// Darf diese Zeile <i>verfügbar ohne Kalenderprüfung</i> ersetzen: alles gelesen, keine
    /// unbekannte Regel und ein Inhalt, der nicht durch Abschneiden entstanden ist.
    /// </summary>
    public bool IsUsable => IsCalendar && IsIntact && !IsTooLarge && !UsesUnsupportedRules;
}

/// <summary>
/// Einlesen eines Kalenders (<c>.ics</c>) zu den Zusagen einer Person.
/// <para>
/// Der Kalender wird nur gelesen und nie geändert.
/// </para>
/// <para>
/// Mehrtägige Einträge werden mit ihrem lokalen Zeitraum auf die eingelesenen Tage verteilt.
/// </para>
/// </summary>
public static class CalendarImport
{
    /// <summary>
    /// Höchstzahl der Zusagen je Kalender; darüber gilt der Import als zu groß.
    /// </summary>
    public const int MaxCommitments = 20_000;

    /// <param name="icsContent">Inhalt des Kalenderdokuments.</param>
    /// <param name="caseId">Fall, zu dem der Kalender gehört.</param>
    /// <param name="personId">Person, der er zugeordnet ist.</param>
    /// <param name="label">Anzeigename; leer, nimmt die Quelle.</param>
    /// <param name="sourceKind">Woher das Dokument stammt.</param>
    /// <param name="source">Adresse oder Dateiname.</param>
    /// <param name="now">Zeitpunkt des Einlesens; bestimmt auch den eingelesenen Zeitraum.</param>
    /// <param name="zone">
    /// Zeitzone für das Einlesen.
    /// </param>
    /// <param name="calendarId">
    /// Bestehende Identität bei erneutem Einlesen, sonst eine neue.
    /// </param>
    /// <param name="revision">
    /// Revision des Importstands; Werte unter 1 werden zu 1.
    /// </param>
    public static CalendarImportResult Build(
        string icsContent,
        Guid caseId,
        Guid personId,
        string label,
        CalendarSourceKind sourceKind,
        string source,
        DateTimeOffset now,
        TimeZoneInfo? zone = null,
        Guid? calendarId = null,
        int revision = 1,
        int autoRefreshHours = CalendarRefresh.DefaultHours)
    {
        // Read window is derived from the local date of now; the arguments 30 and 400 are passed
        // through unchanged.
        var window = IcsImportWindow.Around(DateOnly.FromDateTime(now.LocalDateTime), 30, 400);
        var read = IcsCalendar.Read(icsContent, window, zone);

        // Every build gets a new ImportId, so entries of earlier imports never match this one.
        var calendar = new PersonCalendar
        {
            Id = calendarId ?? Guid.NewGuid(),
            CaseId = caseId,
            PersonId = personId,
            Label = string.IsNullOrWhiteSpace(label)
                ? DefaultLabel(sourceKind, source)
                : label.Trim(),
            SourceKind = sourceKind,
            SourceUrl = sourceKind == CalendarSourceKind.Url ? source : null,
            SourceFileName = sourceKind == CalendarSourceKind.File ? source : null,
            ImportedAt = now,
            ImportId = Guid.NewGuid(),
            ImportRevision = revision < 1 ? 1 : revision,
            // Nur Adresskalender können nachladen — ein Dateieinlesen besitzt keine Adresse.
            AutoRefreshHours = sourceKind == CalendarSourceKind.Url
                ? CalendarRefresh.Sanitize(autoRefreshHours)
                : 0,
            CoveredFrom = read.CoveredFrom,
            CoveredUntil = read.CoveredUntil,
        };

        var commitments = new List<ExternalCommitment>();
        // A read already reported as too large stays too large even if the loop stays under the
        // limit.
        var exceeded = read.IsTooLarge;

        foreach (var entry in read.Events.Where(static entry => entry.IsValid))
        {
            foreach (var (date, start, end, allDay) in Slice(entry, window))
            {
                // The limit is checked per sliced day, so a single long entry can fill it.
                if (commitments.Count >= MaxCommitments)
                {
                    exceeded = true;
                    // Breaks only the inner loop; the check after it ends the outer loop too.
                    break;
                }

                // Der Eintrag behält den Titel aus dem Kalender, damit sichtbar bleibt, woher ein
                // Block stammt; Import-Schlüssel und Revision verbinden ihn mit diesem Importstand,
                // die UID mit dem Ausgangseintrag im Kalender.
                commitments.Add(new ExternalCommitment
                {
                    CaseId = caseId,
                    PersonId = personId,
                    CalendarId = calendar.Id,
                    ImportId = calendar.ImportId,
                    ImportRevision = calendar.ImportRevision,
                    Source = ExternalCommitmentSource.CalendarImport,
                    Title = string.IsNullOrWhiteSpace(entry.Summary) ? null : entry.Summary,
                    ExternalUid = entry.Uid,
                    Date = date,
                    StartTime = start,
                    EndTime = end,
                    IsAllDay = allDay,
                });
            }

            if (exceeded)
            {
                break;
            }
        }

        // Bei überschrittener Höchstmenge ist der gelesene Zeitraum nicht mehr belegt.
        if (exceeded)
        {
            // Clearing the range keeps a truncated import from claiming coverage it does not have.
            calendar.CoveredFrom = null;
            calendar.CoveredUntil = null;
        }

        // EventCount is what CalendarCoverage later compares with stored entries to judge
        // completeness.
        calendar.EventCount = commitments.Count;
        // CoversFrom/CoversUntil describe the actual entry dates, unlike CoveredFrom/CoveredUntil,
        // which describe the read window.
        calendar.CoversFrom = commitments.Count == 0 ? null : commitments.Min(entry => entry.Date);
        calendar.CoversUntil = commitments.Count == 0 ? null : commitments.Max(entry => entry.Date);

        return new CalendarImportResult(
            calendar, commitments, read.IsCalendar, read.IsIntact, exceeded,
            read.UsesUnsupportedRules);
    }

    // Ein Eintrag geht auf alle Tage über, die er berührt: endet er genau um Mitternacht, zählt
    // der Folgetag nicht mehr. Tage zwischen erstem und letztem Tag gelten als ganztägig.
    private static IEnumerable<(DateOnly Date, TimeOnly Start, TimeOnly End, bool AllDay)> Slice(
        IcsEvent entry,
        IcsImportWindow window)
    {
        var eventFirst = DateOnly.FromDateTime(entry.Start);
        // One tick back makes an end at exactly midnight fall on the previous day: 22:00 to 00:00
        // next day touches one day.
        var eventLast = DateOnly.FromDateTime(entry.End.AddTicks(-1));
        if (eventLast < eventFirst)
        {
            // A zero-length or inverted entry still occupies its start day.
            eventLast = eventFirst;
        }

        // Nur Tage innerhalb des eingelesenen Zeitraums.
        var first = eventFirst < window.From ? window.From : eventFirst;
        // Clamping keeps days outside the window from being emitted; an entry wholly outside
        // yields nothing.
        var last = eventLast > window.Until ? window.Until : eventLast;

        for (var day = first; day <= last; day = day.AddDays(1))
        {
            var isFirst = day == eventFirst;
            var isLast = day == eventLast;
            // Middle days of a multi-day entry are marked all-day.
            var allDay = entry.IsAllDay || !isFirst && !isLast;

            var start = isFirst && !entry.IsAllDay ? TimeOnly.FromDateTime(entry.Start) : TimeOnly.MinValue;
            var end = isLast && !entry.IsAllDay
                ? TimeOnly.FromDateTime(entry.End)
                : new TimeOnly(23, 59);
            // A last day ending at midnight or earlier than the start on the same day is stretched
            // to end of day.
            if (!allDay && end <= start)
            {
                end = new TimeOnly(23, 59);
            }

            yield return (day, start, end, allDay);
        }
    }

    private static string DefaultLabel(CalendarSourceKind kind, string source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            // A blank source yields an empty label.
            return string.Empty;
        }

        // For addresses the host serves as label; an unparsable address is shown trimmed.
        return kind == CalendarSourceKind.File
            ? source.Trim()
            : Uri.TryCreate(source, UriKind.Absolute, out var uri)
                ? uri.Host
                : source.Trim();
    }
}
