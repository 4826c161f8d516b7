using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine erfasste Fahrt, gelegt in den Arbeitstag und/oder <b>direkt im Fall</b> (<see cref="CaseId"/> —
/// <see cref="AppointmentId"/> nur bei der Erfassung vom Termin aus). Reine Abrechnungsdaten.
/// </summary>
public sealed class Trip : EntityBase
{
    public Guid? CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    public DateOnly Date { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? StartLocation { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Destination { get; set; }
    /// <summary>Beruflicher Anlass, z. B. Hausbesuch/Krisengespräch/Koordination.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? Purpose
    {
        get;
        set;
    }
    /// <summary>
    /// A double in kilometres; how far the trip goes is given separately by Direction.
    /// </summary>
    public double Kilometers { get; set; }
    /// <summary>
    /// New trips default to a round trip instead of the enum's zero value.
    /// </summary>
    public TripDirection Direction { get; set; } = TripDirection.RoundTrip;
    /// <summary>
    /// Null means no duration was recorded. It is independent of StartedAt and EndedAt.
    /// </summary>
    public int? DurationMinutes { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Note { get; set; }

    /// <summary>Wann die Fahrt gestartet wurde.</summary>
    public DateTimeOffset? StartedAt
    {
        get;
        set;
    }
    /// <summary>Wann die Fahrt beendet wurde; null = läuft noch oder nicht erfasst.</summary>
    public DateTimeOffset? EndedAt
    {
        get;
        set;
    }
    /// <summary>Die während der Fahrt erfasste GPS-Spur.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Track { get; set; }

    /// <summary>Besitzer der Fahrt; reiner UI-Filter innerhalb einer Einrichtung (ADR 0013).</summary>
    [LocalOnly]
    public Guid? OwnerUserId
    {
        get;
        set;
    }
}
