namespace GalneRen.Core.Abstractions;

/// <summary>
/// Callers should check IsSupported before any other member, since platforms without an adapter
/// offer no calendar.
/// </summary>
public interface ICalendarService
{
    /// <summary>
    /// False on the desktop targets, where no adapter is registered. Lets a
    /// Caller (e.g. the Kalender-Synchronisationseinstellungen) branch in code instead of
    /// riding on a failed request.
    /// </summary>
    bool IsSupported { get; }

    /// <summary>
    /// Operating system access for an appointment calendar. False when the user has
    /// declined or the platform has no calendar facility.
    /// </summary>
    Task<bool> RequestAccessAsync();

    /// <summary>Create or update an appointment in the system calendar.</summary>
    Task<string> UpsertEventAsync(string? existingId, CalendarEventData data);

    /// <summary>Erase an appointment from the system calendar.</summary>
    Task RemoveEventAsync(string id);

    /// <summary>
    /// Calendars enumerated from the system appointment calendar.
    /// </summary>
    Task<IReadOnlyList<CalendarInfo>> GetCalendarsAsync();

    /// <summary>
    /// Returns calendar events.
    /// </summary>
    Task<IReadOnlyList<ExternalCalendarEvent>> GetEventsAsync(string calendarId, DateTimeOffset start, DateTimeOffset end);
}
