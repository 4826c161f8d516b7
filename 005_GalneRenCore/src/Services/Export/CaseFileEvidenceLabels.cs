/*
 * Supplies every caption the case-file evidence page displays, as plain strings plus lookup
 * delegates that turn stable domain values (sections, signer roles, template kinds, status levels,
 * document-type ids) into display text. The German instance fills the strings with fixed German
 * wording and wires the delegates to the static helpers and lambdas here. Document-type ids go
 * through DocumentTypeNameGerman, which reads the GermanDocumentTypes table only when it is
 * called. So although German is initialized before that table in declaration order, the table is
 * already filled by the time any caller can invoke the delegate.
 */
namespace GalneRen.Core.Services.Export;

/// <summary>
/// Localized label surface for the generated case-file evidence page.
///
/// The evidence page shows stable domain values: section names, signer
/// roles, template kinds, status levels and document-type identifiers.
/// This record translates those stable codes into their German
/// equivalents for display.
/// </summary>
public sealed record CaseFileEvidenceLabels(
    string Title,
    string DocumentSection,
    string DisplayName,
    string OriginalTitle,
    string Section,
    string DocumentType,
    string Status,
    string Version,
    string CreatedAt,
    string GeneratedAt,
    string UpdatedAt,
    string Author,
    string AuthorUserId,
    string DocumentId,
    string CaseId,
    string TemplateSection,
    string TemplateName,
    string TemplateVersion,
    string TemplateKind,
    string TemplateCategory,
    string TemplateId,
    string FilledAt,
    string FilesSection,
    string FileName,
    string FileSize,
    string FileSha256,
    string FileFormat,
    string SignaturesSection,
    string SignerName,
    string SignerRole,
    string SignedAt,
    string SignatureSha256,
    string SignerUserId,
    string SignerDevice,
    string Consent,
    string NoSignatures,
    string FlagsSection,
    string Pseudonymized,
    string Encrypted,
    string Locked,
    string Yes,
    string No,
    string None,
    /// <summary>Display names of the case-file sections.</summary>
    Func<Domain.Export.CaseFileSection, string> SectionName,
    /// <summary>Signer-role labels (German default: <c>DocumentSignatureBlock.Label</c>).</summary>
    Func<Domain.Export.DocumentSignerRole, string> RoleName,
    /// <summary>Template-kind wording for the template evidence block.</summary>
    Func<Domain.Export.DocumentTemplateKind, string> KindName,
    /// <summary>Status-level labels.</summary>
    Func<Domain.Export.DocumentStatusLevel, string> StatusName,
    /// <summary>Title for a document-type identifier, falling back to the raw id.</summary>
    Func<string, string> DocumentTypeName)
{
    /// <summary>
    /// Each named section gets its own caption. Any other value, including a number cast to the
    /// enum or a member added later, falls through to "Sonstiges", so this method never throws and
    /// never returns an empty string.
    /// </summary>
    public static string SectionNameGerman(Domain.Export.CaseFileSection section)
        => section switch
        {
            Domain.Export.CaseFileSection.ContractsAndConsents => "Verträge & Einwilligungen",
            Domain.Export.CaseFileSection.ReportsAndDocumentation => "Berichte & Dokumentationen",
            Domain.Export.CaseFileSection.Records => "Nachweise",
            Domain.Export.CaseFileSection.Imports => "Importe",
            Domain.Export.CaseFileSection.Notes => "Notizen",
            _ => "Sonstiges",
        };

    /// <summary>
    /// Null, empty or whitespace-only input returns an empty string, not the fallback. Other input
    /// is trimmed and looked up case-insensitively: " Phone-Note " yields "Telefonnotiz". On a miss
    /// the original id comes back untrimmed, so "custom-x" is shown as "custom-x".
    /// </summary>
    public static string DocumentTypeNameGerman(string? id)
        => string.IsNullOrWhiteSpace(id)
            ? string.Empty
            : GermanDocumentTypes.TryGetValue(id.Trim(), out var title) ? title : id;

    /// <summary>
    /// The shared German label set that the page renders with. Some captions repeat on purpose, so
    /// TemplateSection and TemplateName are both "Vorlage", and AuthorUserId and SignerUserId are
    /// both "Benutzer-ID". KindName checks only for PdfForm; every other kind reads "DOCX-Vorlage".
    /// StatusName names Draft and Reviewed, and any other level, including values outside the enum,
    /// reads "Abgeschlossen". Role captions are delegated to DocumentSignatureBlock.Label.
    /// </summary>
    public static CaseFileEvidenceLabels German { get; } = new(
        Title: "Aktenblatt",
        DocumentSection: "Dokument",
        DisplayName: "Bezeichnung",
        OriginalTitle: "Ursprünglicher Titel",
        Section: "Bereich der E-Akte",
        DocumentType: "Dokumenttyp",
        Status: "Status",
        Version: "Version",
        CreatedAt: "Angelegt am",
        GeneratedAt: "Erzeugt am",
        UpdatedAt: "Zuletzt geändert",
        Author: "Erstellt von",
        AuthorUserId: "Benutzer-ID",
        DocumentId: "Dokument-ID",
        CaseId: "Fall-ID",
        TemplateSection: "Vorlage",
        TemplateName: "Vorlage",
        TemplateVersion: "Vorlagenversion",
        TemplateKind: "Vorlagenart",
        TemplateCategory: "Kategorie",
        TemplateId: "Vorlagen-ID",
        FilledAt: "Ausgefüllt am",
        FilesSection: "Dateien",
        FileName: "Dateiname",
        FileSize: "Größe",
        FileSha256: "SHA-256",
        FileFormat: "Format",
        SignaturesSection: "Unterschriften",
        SignerName: "Name",
        SignerRole: "Rolle",
        SignedAt: "Unterschrieben am",
        SignatureSha256: "Prüfsumme (SHA-256)",
        SignerUserId: "Benutzer-ID",
        SignerDevice: "Gerät",
        Consent: "Einwilligungstext",
        NoSignatures: "Keine Unterschriften",
        FlagsSection: "Merkmale",
        Pseudonymized: "Pseudonymisiert",
        Encrypted: "Verschlüsselt",
        Locked: "Unveränderlich",
        Yes: "Ja",
        No: "Nein",
        None: "—",
        SectionName: SectionNameGerman,
        RoleName: DocumentSignatureBlock.Label,
        KindName: k => k == Domain.Export.DocumentTemplateKind.PdfForm ? "PDF-Formular" : "DOCX-Vorlage",
        StatusName: s => s switch
        {
            Domain.Export.DocumentStatusLevel.Draft => "Entwurf",
            Domain.Export.DocumentStatusLevel.Reviewed => "Geprüft",
            _ => "Abgeschlossen",
        },
        DocumentTypeName: DocumentTypeNameGerman);

    /// <summary>
    /// Maps document-type ids to German titles, and it is the only source of the names
    /// DocumentTypeNameGerman can return. Because the comparer is OrdinalIgnoreCase, "FINAL-REPORT"
    /// matches "final-report". The entries use indexer assignment, so a repeated key silently
    /// overwrites the earlier title instead of throwing during type initialization. An id that is
    /// not listed here is displayed raw.
    /// </summary>
    private static readonly Dictionary<string, string> GermanDocumentTypes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // App-created document types.
            ["case-progress-note"] = "Verlaufsdokumentation",
            ["contact-note"] = "Gesprächsnotiz",
            ["phone-note"] = "Telefonnotiz",
            ["assisted-contact-report"] = "Umgangsbericht",
            ["assisted-contact-short-report"] = "Umgangskurzbericht",
            ["assisted-contact-cancellation"] = "Umgangsabsage",
            ["progress-report"] = "Fortschreibungsbericht",
            ["development-report"] = "Entwicklungsbericht",
            ["status-report"] = "Sachstandsbericht",
            ["final-report"] = "Abschlussbericht",
            ["case-handover"] = "Fallübergabe",
            ["case-overview"] = "Fallübersicht",
            ["case-timeline"] = "Fallchronologie",
            ["goal-agreement"] = "Zielvereinbarung",
            ["incident-report"] = "Vorfallmeldung",
            ["child-protection-assessment"] = "Kinderschutz Gefährdungseinschätzung",
            ["service-hours"] = "Fachleistungsstunden",
            ["service-record"] = "Leistungsnachweis",
            ["activity-record"] = "Tätigkeitsnachweis",
            ["mileage-report"] = "Kilometerliste",
            ["family-summary"] = "Familienübersicht",
            ["free-text"] = "Freitext",
            ["case-file-evidence"] = "Aktenblatt",
            ["case-cover-sheet"] = "Aktenvorblatt",
            // Recognized import fallbacks.
            ["imported"] = "Importiertes Dokument",
            ["documentation"] = "Dokumentation",
            ["scan-contract"] = "Gescannter Vertrag oder Einwilligung",
            ["scan-report"] = "Gescannter Bericht",
            ["scan-record"] = "Gescannter Nachweis",
            ["scan-other"] = "Gescanntes Dokument",
        };
}
