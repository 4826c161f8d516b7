using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Skizze — eigene Entität, *kein* ErfassungsObjekt (ADR 0005: es gibt keine Beobachtung ohne Fall).
/// Genau eine der beiden Zuordnungen ist gefüllt: einem Fall (<see cref="CaseId"/>) oder nur einem Termin
/// (<see cref="AppointmentId"/>, <see cref="CaseId"/> dann null). Die Zeichnung selbst bleibt verschlüsselt im
/// privaten Container; in der Workspace-Datenbank liegt nur ihr Dateiname und optionaler Text.
/// </summary>
public sealed class Sketch : EntityBase
{
    /// <summary>Null, wenn die Skizze nur einem Termin gehört.</summary>
    public Guid? CaseId { get; set; }
    /// <summary>
    /// Left out of the JSON when null, so sketches bound to a case serialize without this field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? AppointmentId { get; set; }

    /// <summary>
    /// Anzeigename der Skizze — klassifiziert: ein freier Name kann einen Fall bezeichnen (ADR 0010).
    /// </summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? Title { get; set; }

    /// <summary>Eine frei eingetippte Notiz zur Skizze.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Note { get; set; }

    /// <summary>
    /// Der erkannte Text-Inhalt (Handschrifterkennung), eigener Block — klassifiziert. Leer = kein Text erkannt.
    /// </summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? RecognizedText { get; set; }

    /// <summary>Zeitpunkt der Skizze (Anlage) — für die zeitliche Zuordnung im grafischen Verlauf.</summary>
    public DateTimeOffset DrawnAt { get; set; }

    /// <summary>Dateiname der verschlüsselten Zeichnung im privaten Container, z. B. "6f9c…skizze.enc".</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string FileName { get; set; } = string.Empty;

    /// <summary>Shared-Blob-Id — null, wenn nur lokal abgelegt.</summary>
    public Guid? ServerBlobId { get; set; }
    /// <summary>
    /// Hash of the shared blob; it belongs with ServerBlobId and is unset for local-only sketches.
    /// </summary>
    public string? BlobSha256 { get; set; }

    /// <summary>nicht mit dem Sync geteilt.</summary>
    public bool IsPrivate { get; set; }

    /// <summary>welcher Papierstil beim Zeichnen galt.</summary>
    public SketchPaper PaperType { get; set; }
}
