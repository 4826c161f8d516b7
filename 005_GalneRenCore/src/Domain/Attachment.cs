namespace GalneRen.Core.Domain;

/// <summary>Eine Datei im Anhang eines Dokumentationseintrags oder eines Falls.</summary>
public sealed class Attachment : EntityBase
{
    public Guid? CaseId { get; set; }
    public Guid? DocumentationId { get; set; }
    public AttachmentKind Kind { get; set; }
    /// <summary>Dateiname im lokalen Ablageordner; null, solange die Datei nicht abgelegt ist.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? StoredFileName { get; set; }
}
