using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Wann ein hinterlegter Adresskalender erneut abgerufen wird.
/// </summary>
public static class CalendarRefresh
{
    /// <summary>
    /// Standardintervall in Stunden.
    /// </summary>
    public const int DefaultHours = 72;

    /// <summary>
    /// Höchstes einstellbares Intervall in Stunden (30 Tage).
    /// </summary>
    public const int MaxHours = 720;

    /// <summary>
    /// Auswahlwerte für das Intervall in Stunden; 0 schaltet das Nachladen ab.
    /// </summary>
    public static readonly int[] Choices =
    {
        0,
        24,
        72,
        24 * 7,
    };

    /// <summary>
    /// Hält einen Stundenwert innerhalb des Erlaubten; Werte bis 0 schalten das Nachladen ab.
    /// </summary>
    public static int Sanitize(int hours)
    {
        // Negative values mean off; 1000 becomes 720.
        return hours <= 0 ? 0 : Math.Clamp(hours, 1, MaxHours);
    }

    /// <summary>
    /// Kürzeste Zeit, die nach einem Abrufversuch bis zum nächsten verstreicht — unabhängig vom
    /// gewählten Intervall.
    /// </summary>
    public static readonly TimeSpan RetryAfterFailure = TimeSpan.FromHours(1);

    /// <summary>
    /// Ob dieser Kalender gerade einen Abruf verdient.
    /// </summary>
    public static bool IsDue(PersonCalendar calendar, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(calendar);

        if (calendar.SourceKind != CalendarSourceKind.Url)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(calendar.SourceUrl))
        {
            return false;
        }

        if (calendar.AutoRefreshHours <= 0)
        {
            return false;
        }

        if (!calendar.AutoRefreshConfirmed)
        {
            return false;
        }

        // Checked last among the static conditions, after the cheaper field checks.
        if (!CalendarSource.IsFetchable(calendar.SourceUrl))
        {
            return false;
        }

        // Nach einem Versuch wird frühestens nach RetryAfterFailure erneut abgerufen.
        if (calendar.LastRefreshAttemptAt is { } attempt && attempt + RetryAfterFailure > now)
        {
            // The hour is counted from the last attempt, successful or not, so a failing address
            // is polled at most hourly.
            return false;
        }

        // Interval is counted from the last successful import; Sanitize guards against stored
        // values above MaxHours.
        return calendar.ImportedAt.AddHours(Sanitize(calendar.AutoRefreshHours)) <= now;
    }
}
