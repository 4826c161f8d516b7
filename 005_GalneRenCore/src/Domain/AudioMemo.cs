using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Sprachnotiz zu einem Fall oder Termin; die Aufnahme bleibt verschlüsselt im privaten
/// Container.
/// </summary>
public sealed class AudioMemo : EntityBase
{
    public Guid? CaseId { get; set; }
    /// <summary>
    /// Left out of the JSON when null, so memos bound to a case alone serialize without this field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? AppointmentId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Title { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Note { get; set; }
    /// <summary>Abschrift der Aufnahme, falls erstellt.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Transcript { get; set; }
    public DateTimeOffset RecordedAt { get; set; }
    public int DurationSeconds { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string FileName { get; set; } = string.Empty;
}
