using System.Collections.Generic;
using System.Linq;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Der Katalog der Dokumentarten, die GalneRen als Entwurf anbietet — die einzige
/// Instanz der Schlüsselliste, die Workflow, Archiv, Rendering und Exportmanifest teilen
/// (DEC-021). Identifikatoren sind stabile englische Kebab-Schlüssel; ihre Bezeichnung ist
/// ein Ressourcenschlüssel (XAML L-001). Der Standardempfänger ist Entwurfslogik für
/// Vorbelegung, nicht die Berechtigung eines Abrufs.
/// </summary>
public static class DocumentTypeCatalog
{
    /// <summary>Identifikator der Vollnotiz (MD-64, Feldnotiz-Nachweis): Projekt R6.</summary>
    public const string CaseProgressNote = "case-progress-note";

    /// <summary>Identifikator der strukturierten Schmal-Kontaktnotiz (MD-63, Feldnotiz-Nachweis): Projekt R6.</summary>
    public const string ContactNote = "contact-note";

    /// <summary>Identifikator der strukturierten Telefonnotiz (MD-63): Projekt R6.</summary>
    public const string PhoneNote = "phone-note";

    /// <summary>Identifikator des Erstberichts einer assistierten Kontaktphase (Bericht-Nachweis): Projekt R17.</summary>
    public const string AssistedContactReport = "assisted-contact-report";

    /// <summary>Identifikator des Berichts einer beendeten assistierten Kontaktphase (Bericht-Nachweis): Projekt R17.</summary>
    public const string AssistedContactShortReport = "assisted-contact-short-report";

    /// <summary>Identifikator der Absagenachricht einer nie stattgefundenen assistierten Kontaktphase (Bericht-Nachweis): Projekt R17.</summary>
    public const string AssistedContactCancellation = "assisted-contact-cancellation";

    /// <summary>Identifikator des Zwischenberichts (Bericht-Nachweis): Projekt R17.</summary>
    public const string ProgressReport = "progress-report";

    /// <summary>Identifikator des Entwicklungsberichts (Bericht-Nachweis): Projekt R17.</summary>
    public const string DevelopmentReport = "development-report";

    /// <summary>Identifikator des Statusberichts (Bericht-Nachweis): Projekt R17.</summary>
    public const string StatusReport = "status-report";

    /// <summary>Identifikator des Abschlussberichts (Bericht-Nachweis): Projekt R17.</summary>
    public const string FinalReport = "final-report";

    /// <summary>Identifikator der Übergabenotiz zum Fallwechsel (Bericht-Nachweis): Projekt R17.</summary>
    public const string CaseHandover = "case-handover";

    /// <summary>Identifikator der Fallübersicht.</summary>
    public const string CaseOverview = "case-overview";

    /// <summary>Identifikator der Fallchronik.</summary>
    public const string CaseTimeline = "case-timeline";

    /// <summary>Identifikator der Hilfeplanvereinbarung (R11); bestätigte Vorschläge bekommen die Empfängerkategorie <see cref="RecipientCategory.Family"/>.</summary>
    public const string GoalAgreement = "goal-agreement";

    /// <summary>Identifikator des Meldebogens (Bericht-Nachweis): Projekt R17.</summary>
    public const string IncidentReport = "incident-report";

    /// <summary>Identifikator der Dokumentart Kindeswohlgefährdung (Bericht-Nachweis, MD-60): Projekt R18.</summary>
    public const string ChildProtectionAssessment = "child-protection-assessment";

    /// <summary>Identifikator der Dokumentart Leistungsstunden (Beleg-Nachweis).</summary>
    public const string ServiceHours = "service-hours";

    /// <summary>Identifikator der Dokumentart Leistungsdokumentation (Beleg-Nachweis).</summary>
    public const string ServiceRecord = "service-record";

    /// <summary>Identifikator der Dokumentart Leistungsdatensatz (Beleg-Nachweis): Projekt R13.</summary>
    public const string ActivityRecord = "activity-record";

    /// <summary>Identifikator der Fahrtenliste (Beleg-Nachweis): Projekt R13.</summary>
    public const string MileageReport = "mileage-report";

    /// <summary>Identifikator der Dokumentart für Eltern (Nur-für-Eltern-Nachweis): Projekt R12. Einziger Entwurfspfad dorthin.</summary>
    public const string FamilySummary = "family-summary";

    /// <summary>Identifikator der allgemeinen Fachdokumentation (MD-56, Freitext-Nachweis, GE020-017): Projekt R7.</summary>
    public const string FreeText = "free-text";

    /// <summary>Identifikator der Aktendokumentation: Projekt R7.</summary>
    public const string CaseFileEvidence = "case-file-evidence";

    /// <summary>Identifikator der Stammübersicht (MD-58): Projekt R14.</summary>
    public const string CaseCoverSheet = "case-cover-sheet";

    /// <summary>Identifikator einer im Archiv gewählten, bereits vorliegenden Datei (QS-1.0-COMP-004). Familie ist Freitext-Nachweis; übrige Nachweise behalten ihren Weg (MD-56).</summary>
    public const string Imported = "imported";

    /// <summary>Identifikator der zusammengeführten Bestandsdokumentation (GE060-003.1, MD-91): eine Gliederung aus einer Vollnotiz, Feldnotizen und weiteren Dokumentationspunkten, gelegt von den Dokumentationsansichten über eine Beziehung mit Zweck <c>contributing-note</c> (GE060-002.0). Nie signiert (GE060-005.1 Box 4); neue Zusammenführungen gibt es nicht mehr (GE020-059, A-159).</summary>
    public const string LegacyDocumentation = "documentation";

    /// <summary>
    /// Liefert den Ressourcenschlüssel der Bezeichnung; unbekannte Identifikatoren bleiben <c>null</c>
    /// (die Rückgabe der Bezeichnung ist belegt, MD-170).
    /// </summary>
    public static string? NameKey(string? id) =>
        !string.IsNullOrWhiteSpace(id) && NameKeys.TryGetValue(id.Trim(), out var key) ? key : null;

    /// <summary>
    /// Die anzuzeigende Bezeichnung der Fassung (GE060-035) — für bekannte Arten der lokalisierte
    /// Feststandtext, für eigene Arten ihr gespeicherter Layoutname; ein leerer Identifikator liefert
    /// den Leertext einer fehlenden Dokumentart.
    /// </summary>
    public static string DisplayName(string? id) =>
        string.IsNullOrWhiteSpace(id) ? string.Empty
        : NameKey(id) is { } key ? CoreStrings.Get(key)
        : id.Trim();

    /// <summary>Freitextbereiche sind die Bereiche, deren Text geschrieben werden darf.</summary>
    public static bool IsEditable(string id) => id == FreeText;

    /// <summary>Eine Dokumentation ist schreibbar, solange sie nicht signiert ist.</summary>
    public static bool IsEditable(StoredDocument document) =>
        IsEditable(document.DocumentTypeId) && !document.IsSigned;

    /// <summary>
    /// Matches exactly: case-sensitive, no trimming, unlike NameKey. A null, padded or differently
    /// cased id returns null. Imported and LegacyDocumentation are not in All, so they also return
    /// null even though they have display names.
    /// </summary>
    public static DocumentTypeInfo? Find(string id) => All.FirstOrDefault(d => d.Id == id);

    /// <summary>
    /// Die Standarddokumentart zur Kennzeichnung einer Dokumentation (MD-56, MD-64, GE020-059):
    /// der Feldnotiz-Nachweis je Kennzeichnung (Vollnotiz, Telefon-/Kontaktnotiz); Hilfeplanpflege
    /// legt einen Zwischenbericht an, Vernetzung eine Kontaktnotiz und Kinderschutz die Dokumentart
    /// Kindeswohlgefährdung.
    /// </summary>
    public static DocumentTypeInfo ForDocumentation(DocumentationType type) => type switch
    {
        DocumentationType.Contact => All.First(d => d.Id == ContactNote),
        DocumentationType.Phone => All.First(d => d.Id == PhoneNote),
        DocumentationType.HelpPlan => All.First(d => d.Id == ProgressReport),
        DocumentationType.Network => All.First(d => d.Id == ContactNote),
        DocumentationType.ChildProtection => All.First(d => d.Id == ChildProtectionAssessment),
        // R20 (MD-92): Entwicklungsberichte tragen keine Dokumentationsnotiz und legen daher
        // ihren eigenen Bericht-Nachweis an (QS020-007), nicht einen Freitext-Nachweis.
        DocumentationType.DevelopmentReport => All.First(d => d.Id == DevelopmentReport),
        _ => All.First(d => d.Id == CaseProgressNote),
    };

    /// <summary>
    /// Field initializers run in textual order, so All must stay above AllIds, which reads it while
    /// the type initializes. If it were moved below, AllIds would see null and type initialization
    /// would fail. ForDocumentation uses First on this list, so removing or renaming an entry it
    /// targets throws InvalidOperationException at call time instead of returning a fallback. Ids
    /// must stay unique, because Find and First return only the first match. Source is set only
    /// where a documentation marker produces the type. ContactNote's Source is Contact even though
    /// Network also maps to it. Imported and LegacyDocumentation are deliberately kept out, so they
    /// can never be offered as a draft type or chosen as a default.
    /// </summary>
    public static readonly IReadOnlyList<DocumentTypeInfo> All =
    [
        new(CaseProgressNote, RecipientCategory.Internal, DocumentationType.Progress),
        new(ContactNote, RecipientCategory.Internal, DocumentationType.Contact),
        new(PhoneNote, RecipientCategory.Internal, DocumentationType.Phone),
        new(AssistedContactReport, RecipientCategory.YouthWelfareOffice),
        new(AssistedContactShortReport, RecipientCategory.YouthWelfareOffice),
        new(AssistedContactCancellation, RecipientCategory.YouthWelfareOffice),
        new(ProgressReport, RecipientCategory.YouthWelfareOffice),
        new(DevelopmentReport, RecipientCategory.YouthWelfareOffice),
        new(StatusReport, RecipientCategory.YouthWelfareOffice),
        new(FinalReport, RecipientCategory.YouthWelfareOffice),
        new(CaseHandover, RecipientCategory.CaseHandover),
        new(CaseOverview, RecipientCategory.Internal),
        new(CaseTimeline, RecipientCategory.Internal),
        new(GoalAgreement, RecipientCategory.Family),
        new(IncidentReport, RecipientCategory.YouthWelfareOffice),
        new(ChildProtectionAssessment, RecipientCategory.Internal, DocumentationType.ChildProtection),
        new(ServiceHours, RecipientCategory.Billing),
        new(ServiceRecord, RecipientCategory.Billing),
        new(ActivityRecord, RecipientCategory.Billing),
        new(MileageReport, RecipientCategory.Billing),
        new(FamilySummary, RecipientCategory.Family),
        new(FreeText, RecipientCategory.Internal),
        new(CaseFileEvidence, RecipientCategory.Internal),
        new(CaseCoverSheet, RecipientCategory.Internal),
    ];

    /// <summary>
    /// Jede Kennung, die eine Dokumentartfassung tragen oder tragen kann: der Katalog plus
    /// <see cref="Imported"/> und der geerbte <see cref="LegacyDocumentation"/> (nur lesbar).
    /// Basis des Bezeichnungsschlüssel-Tests (DEC-021, SR-WS-005).
    /// </summary>
    public static readonly IReadOnlyList<string> AllIds = All
        .Select(d => d.Id)
        .Concat([Imported, LegacyDocumentation])
        .ToArray();

    /// <summary>
    /// Lookup ignores case, so "Final-Report" resolves the same as "final-report". Any id missing
    /// here falls back in DisplayName to the trimmed raw id, shown as if it were a stored layout
    /// name. Every id in AllIds therefore needs an entry, including the two outside All. Indexer
    /// initialization overwrites instead of throwing, so a duplicate id would silently keep only
    /// the last key.
    /// </summary>
    private static readonly Dictionary<string, string> NameKeys = new(System.StringComparer.OrdinalIgnoreCase)
    {
        [CaseProgressNote] = "DocTypeId_CaseProgressNote",
        [ContactNote] = "DocTypeId_ContactNote",
        [PhoneNote] = "DocTypeId_PhoneNote",
        [AssistedContactReport] = "DocTypeId_AssistedContactReport",
        [AssistedContactShortReport] = "DocTypeId_AssistedContactShortReport",
        [AssistedContactCancellation] = "DocTypeId_AssistedContactCancellation",
        [ProgressReport] = "DocTypeId_ProgressReport",
        [DevelopmentReport] = "DocTypeId_DevelopmentReport",
        [StatusReport] = "DocTypeId_StatusReport",
        [FinalReport] = "DocTypeId_FinalReport",
        [CaseHandover] = "DocTypeId_CaseHandover",
        [CaseOverview] = "DocTypeId_CaseOverview",
        [CaseTimeline] = "DocTypeId_CaseTimeline",
        [GoalAgreement] = "DocTypeId_GoalAgreement",
        [IncidentReport] = "DocTypeId_IncidentReport",
        [ChildProtectionAssessment] = "DocTypeId_ChildProtectionAssessment",
        [ServiceHours] = "DocTypeId_ServiceHours",
        [ServiceRecord] = "DocTypeId_ServiceRecord",
        [ActivityRecord] = "DocTypeId_ActivityRecord",
        [MileageReport] = "DocTypeId_MileageReport",
        [FamilySummary] = "DocTypeId_FamilySummary",
        [FreeText] = "DocTypeId_FreeText",
        [CaseFileEvidence] = "DocTypeId_CaseFileEvidence",
        [CaseCoverSheet] = "DocTypeId_CaseCoverSheet",
        [Imported] = "DocTypeId_Imported",
        [LegacyDocumentation] = "DocTypeId_Documentation",
    };
}
