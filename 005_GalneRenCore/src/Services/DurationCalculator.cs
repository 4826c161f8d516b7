using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Rechnet die tatsächliche und die geplante Dauer eines Termins aus den festgehaltenen Zeitpunkten
/// aus und formatiert Minutenzahlen als Dauertext. Reine Funktionen – damit dies ohne Dienst, UI und
/// Speicher geprüft werden kann.
/// </summary>
public static class DurationCalculator
{
    /// <summary>
    /// Ist-Minuten zwischen realem Start und realem Ende, auf volle Minuten gerundet; negative Werte
    /// werden auf null gekappt. <c>null</c>, solange Start oder Ende fehlt (nie geraten).
    /// </summary>
    public static int? ActualMinutes(Appointment appointment)
    {
        ArgumentNullException.ThrowIfNull(appointment);
        if (appointment.ActualStart is not { } start
            || appointment.ActualEnd is not { } end)
            return null;

        // Example: 22.5 minutes rounds to 23 and 22.4 to 22; AwayFromZero avoids the default
        // banker's rounding, which would give 22 for 22.5.
        var minutes = (int)Math.Round((end - start).TotalMinutes, MidpointRounding.AwayFromZero);
        return minutes < 0 ? 0 : minutes;
    }

    /// <summary>
    /// Geplante Minuten des Termins: Ende minus Start, auf volle Minuten gerundet. Ein negativer
    /// Unterschied wird auf null gehalten statt geraten.
    /// </summary>
    public static int PlannedMinutes(Appointment appointment)
    {
        ArgumentNullException.ThrowIfNull(appointment);
        // Unlike ActualMinutes, this never returns null, because planned start and end are always
        // present.
        var minutes = (int)Math.Round(
            (appointment.PlannedEndLocal - appointment.PlannedStartLocal).TotalMinutes,
            MidpointRounding.AwayFromZero);
        return minutes < 0 ? 0 : minutes;
    }

    /// <summary>
    /// Formatiert eine Minutenzahl als deutschen Dauertext: unter einer Stunde „23 min“, volle Stunden
    /// „1 h“, darüber „1 h 22 min“. Negative Werte werden als 0 behandelt.
    /// </summary>
    public static string FormatMinutes(int minutes)
    {
        if (minutes < 0) minutes = 0;
        // Example: 82 gives hours 1 and rest 22, formatted "1 h 22 min"; 60 gives "1 h"; 0 gives
        // "0 min".
        var hours = minutes / 60;
        var rest = minutes % 60;
        if (hours == 0)
            return $"{rest} min";
        return rest == 0 ? $"{hours} h" : $"{hours} h {rest} min";
    }

}
