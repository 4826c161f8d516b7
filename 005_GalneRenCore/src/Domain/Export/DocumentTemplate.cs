namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Hochgeladenes, wiederverwendbares Dokument-Template für den Officeweg (Dokument-Wizard, Umbau-Plan Kap. 10.4).
/// In der DB liegen nur Metadaten.
/// </summary>
public sealed class DocumentTemplate : EntityBase
{
    [Classified(DataSensitivity.Operational)]
    public string Name { get; set; } = string.Empty;
    /// <summary>Dokumenttyp aus der Palette (z. B. "activity_report"); stabile ID, kein Enum (Namensraum-Regel, Kap. 4.7).</summary>
    public string DocumentTypeId { get; set; } = string.Empty;
    public string Category { get; set; } = "other";
    public string TemplateVersion { get; set; } = "1.0";
    public string Language { get; set; } = "de";
    [Classified(DataSensitivity.Operational)]
    public string? Organization { get; set; }
    public DocumentTemplateKind Kind { get; set; }
    public DateOnly? ValidFrom { get; set; }
    public DateOnly? ValidTo { get; set; }
    /// <summary>
    /// Kommagetrennte Liste der Platzhalter, die tatsächlich im Dokument vorkommen. Wird beim Import
    /// einmal aufgelöst und mitsynchronisiert, damit der Wizard keine Vorlagendatei parsen muss.
    /// </summary>
    [Classified(DataSensitivity.Operational)]
    public string? Placeholders { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string StoredFileName { get; set; } = string.Empty;
    /// <summary>
    /// Felder eines PDF-Formulars wie ('Vorname') → Fachdaten wie ('Person.FirstName'). Null bei Word-
    /// Vorlagen, die über Platzhalter gefüllt werden; Format siehe PdfFormMapping.
    /// </summary>
    [Classified(DataSensitivity.Operational)]
    public string? FormMappingJson { get; set; }

    /// <summary>Serverseitige ID für Template-Discovery/Download.</summary>
    public Guid? ServerId { get; set; }
    public string? ServerContentHash { get; set; }
    public long? ServerRevision { get; set; }

    /// <summary>
    /// IsPdfForm, FileExtension and OutputFormat all key off the same Kind check, so adding a new
    /// kind changes all three together.
    /// </summary>
    public bool IsPdfForm => Kind == DocumentTemplateKind.PdfForm;
    /// <summary>
    /// Any kind other than PdfForm is treated as a Word template, and this extension matches
    /// OutputFormat.
    /// </summary>
    public string FileExtension => Kind == DocumentTemplateKind.PdfForm ? "pdf" : "docx";
    /// <summary>Ausgabeformat des aus dieser Vorlage erzeugten Dokuments.</summary>
    public ExportFormat OutputFormat => Kind == DocumentTemplateKind.PdfForm ? ExportFormat.Pdf : ExportFormat.Docx;

    /// <summary>
    /// Parse runs on every read and the result is not cached, so callers that need the mapping more
    /// than once should keep their own copy.
    /// </summary>
    public PdfFormMapping FormMapping => PdfFormMapping.Parse(FormMappingJson);

    /// <summary>Platzhalter-Namen aus der kommagetrennten Liste, getrimmt und ohne leere Einträge.</summary>
    public IReadOnlyList<string> PlaceholderList =>
        string.IsNullOrWhiteSpace(Placeholders)
            ? Array.Empty<string>()
            : Placeholders.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
}
