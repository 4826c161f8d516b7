namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Aus einer abgeschlossenen Aufzeichnung vorbereiteter Fahrtentwurf, den der
/// Benutzer prüft und übernimmt.
/// </summary>
/// <param name="PointCount">Zahl der Punkte in der Aufzeichnung.</param>
/// <param name="AutoFinished">Die Aufzeichnung wurde nicht von Hand, sondern automatisch beendet.</param>
public sealed record TripDraft(
    Guid RecordingId,
    DateTimeOffset StartedAt,
    DateTimeOffset EndedAt,
    double Kilometers,
    int DurationMinutes,
    Guid? CaseId,
    Guid? AppointmentId,
    string Destination,
    string Track,
    int PointCount,
    bool AutoFinished = false)
{
    /// <summary>
    /// Die Zeiten müssen von Hand geprüft werden: die Aufzeichnung endete automatisch
    /// oder Start und Ende ergeben keine gültige Fahrtzeit.
    /// </summary>
    public bool NeedsTimeCorrection => AutoFinished || !TripCompletionService.AreValidTimes(StartedAt, EndedAt);
}
