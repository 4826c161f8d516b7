using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Dokumentationseintrag eines Falls (Verlauf, Kontakt, Hilfeplan …), optional zu einem
/// Termin. Der Text liegt in <see cref="DocumentationSection"/>-Zeilen.
/// </summary>
public sealed class Documentation : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    public DocumentationType Type { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string Title { get; set; } = string.Empty;
    [Classified(DataSensitivity.Sensitive)]
    public string? Author { get; set; }
    public DateOnly Date { get; set; }
    /// <summary>Berichtszeitraum, z. B. bei einem Entwicklungsbericht.</summary>
    public DateOnly? PeriodStart { get; set; }
    public DateOnly? PeriodEnd { get; set; }
    public DocumentationStatus Status { get; set; }
    public DateTimeOffset? FinalizedAt { get; set; }

    /// <summary>Handschriftliche Unterschriften unter dem Eintrag.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public List<DocumentSignature> Signatures { get; set; } = [];
    public SignatureState SignatureState { get; set; }
    public DateTimeOffset? SignedAt { get; set; }
    /// <summary>Fingerabdruck des unterschriebenen Inhalts; weicht der Inhalt ab, gelten die Unterschriften nicht mehr.</summary>
    public string? SignatureFingerprint { get; set; }
    public DateTimeOffset? SignaturesInvalidatedAt { get; set; }
}
