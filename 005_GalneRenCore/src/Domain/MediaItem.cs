namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Foto oder Video zu einem Fall oder Termin. Die Datei bleibt verschlüsselt im privaten
/// Container; hier liegen nur ihr Dateiname und die Angaben dazu.
/// </summary>
public sealed class MediaItem : EntityBase
{
    public Guid? CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    public MediaKind Kind { get; set; }
    public MediaSource Source { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Title { get; set; }
    public DateTimeOffset CapturedAt { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string FileName { get; set; } = string.Empty;
    /// <summary>Vorschaubild; null, wenn keines erzeugt wurde.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? ThumbFileName { get; set; }
    public long SizeBytes { get; set; }
    /// <summary>Nur bei Videos.</summary>
    public int DurationSeconds { get; set; }
}
