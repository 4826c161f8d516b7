/*
 * Turns the case-file export's sections, template categories, kinds, statuses and stored
 * document-type IDs into display text from the desktop app's localizer. Current() collects every
 * field and column label into one CaseFileEvidenceLabels record. It passes Section, Kind, Status,
 * DocumentType and DocumentSignatureViewModel.RoleLabel as delegates, so names for individual
 * values are looked up only when the export builder calls them. DocumentType tries the
 * document-type catalog first, then the legacy scan keys, and otherwise shows the trimmed raw ID.
 */
using System;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.ViewModels;

using Loc = GalneRen.Desktop.Localization.Localizer;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Desktop-seitige Anzeige-Labels für das ZIP-Aktenexport – die App-Seite des reinen
/// Core-Builders <see cref="CaseFileExportBuilder"/> (er liefert nur Schlüssel und
/// Rohzustände; die Labels kommen hier aus der GalneRen.Desktop-App-i18n, denn die
/// Core-Sprachdateien sind raumfremd – dieselbe Trennung wie bei <c>StorageInfoText</c> /
/// <c>CaseAuditFormatter</c>).
/// </summary>
public static class CaseFileLabels
{
    /// <summary>
    /// Any section value not listed here, including values added to the enum later, gets the
    /// "Other" label instead of throwing.
    /// </summary>
    public static string Section(CaseFileSection section) => section switch
    {
        CaseFileSection.ContractsAndConsents => Loc.T("CaseFile_Section_Contracts"),
        CaseFileSection.ReportsAndDocumentation => Loc.T("CaseFile_Section_Reports"),
        CaseFileSection.Records => Loc.T("CaseFile_Section_Records"),
        CaseFileSection.Imports => Loc.T("CaseFile_Section_Imports"),
        CaseFileSection.Notes => Loc.T("CaseFile_Section_Notes"),
        _ => Loc.T("CaseFile_Section_Other"),
    };

    /// <summary>
    /// The resource key is built from the normalized category, so differently written forms of the
    /// same category share one key; the result is whatever the localizer returns for that composed
    /// key.
    /// </summary>
    public static string Category(string category) => Loc.T("CaseFile_Category_" + DocumentTemplateCategories.Normalize(category));

    /// <summary>
    /// Only PdfForm is tested, so every other template kind is labeled as Docx.
    /// </summary>
    public static string Kind(DocumentTemplateKind kind) => kind == DocumentTemplateKind.PdfForm
        ? Loc.T("CaseFile_Kind_PdfForm")
        : Loc.T("CaseFile_Kind_Docx");

    /// <summary>
    /// Only Draft and Reviewed are matched explicitly; every other level falls through to the Final
    /// label.
    /// </summary>
    public static string Status(DocumentStatusLevel status) => status switch
    {
        DocumentStatusLevel.Draft => Loc.T("CaseFile_Status_Draft"),
        DocumentStatusLevel.Reviewed => Loc.T("CaseFile_Status_Reviewed"),
        _ => Loc.T("CaseFile_Status_Final"),
    };

    /// <summary>Die gespeicherte Dokumentart-ID → angezeigter Name: die ausgelieferten im SELBEN
    /// Bestand wie beim Anlegen (<see cref="DocumentTypeCatalog.NameKey"/>), die alten
    /// Scan-Stubs noch aus der Scan-i18n; unbekannte bleiben unverändert.</summary>
    public static string DocumentType(string? id)
    {
        // Null, empty or whitespace-only IDs return an empty string without any lookup.
        if (string.IsNullOrWhiteSpace(id))
        {
            return string.Empty;
        }
        // The catalog key wins, and the scan mapping is used only when the catalog returns null.
        // For example, "scan-report" without a catalog entry resolves to "DocTypeId_ScanReport".
        var key = DocumentTypeCatalog.NameKey(id) ?? ScanTypeKey(id);
        if (key is null)
        {
            // An ID that neither source knows is shown as stored, only trimmed: " custom " becomes
            // "custom".
            return id.Trim();
        }
        // The lookup happens on each call, so the text follows the localizer's state at that
        // moment.
        var shown = Loc.T(key);
        // A blank result, or one identical to the key, counts as a missing translation and falls
        // back to the trimmed ID, so the raw resource key is never displayed.
        return string.IsNullOrWhiteSpace(shown) || string.Equals(shown, key, StringComparison.Ordinal) ? id.Trim() : shown;
    }

    /// <summary>Die alten Scan-Stub-Namen (NUR für eventuell noch stehende Alt-Zeilen, kein
    /// eigener Pflegebestand mehr). Verträge/Berichte/Atteste lösen über
    /// <see cref="DocumentTypeCatalog.NameKey"/>.</summary>
    public static string? ScanTypeKey(string? id) => id?.Trim() switch
    {
        "scan-contract" => "DocTypeId_ScanContract",
        "scan-report" => "DocTypeId_ScanReport",
        "scan-record" => "DocTypeId_ScanRecord",
        "scan-other" => "DocTypeId_ScanOther",
        _ => null,
    };

    /// <summary>Alle Bezeichnungen des Aktenexports aus der GalneRen.Desktop-App-i18n –
    /// inkl. der Auditfelder und Spaltenköpfe.</summary>
    public static CaseFileEvidenceLabels Current() => new(
        Title: Loc.T("CaseFile_EvidenceTitle"),
        DocumentSection: Loc.T("CaseFile_Ev_Document"),
        DisplayName: Loc.T("CaseFile_Ev_DisplayName"),
        OriginalTitle: Loc.T("CaseFile_Ev_OriginalTitle"),
        Section: Loc.T("CaseFile_Ev_Section"),
        DocumentType: Loc.T("CaseFile_Ev_DocumentType"),
        Status: Loc.T("CaseFile_Ev_Status"),
        Version: Loc.T("CaseFile_Ev_Version"),
        CreatedAt: Loc.T("CaseFile_Ev_CreatedAt"),
        GeneratedAt: Loc.T("CaseFile_Ev_GeneratedAt"),
        UpdatedAt: Loc.T("CaseFile_Ev_UpdatedAt"),
        Author: Loc.T("CaseFile_Ev_Author"),
        AuthorUserId: Loc.T("CaseFile_Ev_AuthorUserId"),
        DocumentId: Loc.T("CaseFile_Ev_DocumentId"),
        CaseId: Loc.T("CaseFile_Ev_CaseId"),
        TemplateSection: Loc.T("CaseFile_Ev_TemplateSection"),
        TemplateName: Loc.T("CaseFile_Ev_TemplateName"),
        TemplateVersion: Loc.T("CaseFile_Ev_TemplateVersion"),
        TemplateKind: Loc.T("CaseFile_Ev_TemplateKind"),
        TemplateCategory: Loc.T("CaseFile_Ev_TemplateCategory"),
        TemplateId: Loc.T("CaseFile_Ev_TemplateId"),
        FilledAt: Loc.T("CaseFile_Ev_FilledAt"),
        FilesSection: Loc.T("CaseFile_Ev_Files"),
        FileName: Loc.T("CaseFile_Ev_FileName"),
        FileSize: Loc.T("CaseFile_Ev_FileSize"),
        FileSha256: Loc.T("CaseFile_Ev_FileSha256"),
        FileFormat: Loc.T("CaseFile_Ev_FileFormat"),
        SignaturesSection: Loc.T("CaseFile_Ev_Signatures"),
        SignerName: Loc.T("CaseFile_Ev_SignerName"),
        SignerRole: Loc.T("CaseFile_Ev_SignerRole"),
        SignedAt: Loc.T("CaseFile_Ev_SignedAt"),
        SignatureSha256: Loc.T("CaseFile_Ev_SignatureSha256"),
        SignerUserId: Loc.T("CaseFile_Ev_SignerUserId"),
        SignerDevice: Loc.T("CaseFile_Ev_SignerDevice"),
        Consent: Loc.T("CaseFile_Ev_Consent"),
        NoSignatures: Loc.T("CaseFile_Ev_NoSignatures"),
        FlagsSection: Loc.T("CaseFile_Ev_Flags"),
        Pseudonymized: Loc.T("CaseFile_Ev_Pseudonymized"),
        Encrypted: Loc.T("CaseFile_Ev_Encrypted"),
        Locked: Loc.T("CaseFile_Ev_Locked"),
        Yes: Loc.T("CaseFile_Ev_Yes"),
        No: Loc.T("CaseFile_Ev_No"),
        None: "—",
        SectionName: Section,
        RoleName: DocumentSignatureViewModel.RoleLabel,
        KindName: Kind,
        StatusName: Status,
        DocumentTypeName: DocumentType);
}
