using GalneRen.Core.Localization;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Die festen Einordnungen einer Dokumentvorlage — abgeschlossener Katalog (ADR 0014). Unbekannte Eintraege
/// fallen auf <see cref="Other"/>, nie schweigend weg.
/// </summary>
public static class DocumentTemplateCategories
{
    public const string Consent = "consent";
    public const string Contract = "contract";
    public const string Report = "report";
    public const string Form = "form";
    public const string Other = "other";

    /// <summary>
    /// Other is included, so Normalize can always return a member of this list.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Consent, Contract, Report, Form, Other];

    /// <summary>
    /// Trims and lower-cases the input. For example " Report " becomes "report", while null, blank
    /// or unknown values become "other".
    /// </summary>
    public static string Normalize(string? category) =>
        string.IsNullOrWhiteSpace(category) || !All.Contains(category.Trim().ToLowerInvariant())
            ? Other
            : category.Trim().ToLowerInvariant();

    /// <summary>
    /// Unlike Normalize, this returns false for unknown input, so callers can tell a real match
    /// from the fallback.
    /// </summary>
    public static bool IsKnown(string? category) =>
        !string.IsNullOrWhiteSpace(category) && All.Contains(category.Trim().ToLowerInvariant());
}

/// <summary>
/// Die Typschlüssel der aktenführungsrelevanten Dokumentenablage (Profil <c>case-file-scan</c>, ADR 0014).
/// Je Abschnitt genau einer: der Abschnitt legt den Schlüssel bei der Ablage fest.
/// </summary>
public static class CaseFileScanTypes
{
    /// <summary>
    /// Compared ordinally in IsScan, so the match is exact and case-sensitive.
    /// </summary>
    public const string ProfileId = "case-file-scan";

    /// <summary>Abschnitt „Vertraege und Einwilligungen".</summary>
    public const string Contract = "scan-contract";
    /// <summary>Abschnitt „Berichte und Dokumentation".</summary>
    public const string Report = "scan-report";
    /// <summary>Abschnitt „Akten".</summary>
    public const string Record = "scan-record";
    /// <summary>Abschnitt „Weiteres".</summary>
    public const string Other = "scan-other";

    /// <summary>Die Abschnitte, die als aktenfuehrungsrelevante Dokumentenablage gelten, in Anzeige-Reihenfolge.</summary>
    public static readonly IReadOnlyList<CaseFileSection> Sections =
    [
        CaseFileSection.Imports,
        CaseFileSection.ContractsAndConsents,
        CaseFileSection.ReportsAndDocumentation,
        CaseFileSection.Records,
        CaseFileSection.Other,
    ];

    /// <summary>Hat der Abschnitt eine Aktenablage?</summary>
    public static bool Supports(CaseFileSection section) => Sections.Contains(section);

    /// <summary>Der Typschlüssel, unter dem der Abschnitt die Datei ablegt.</summary>
    public static string DocumentTypeFor(CaseFileSection section) => section switch
    {
        CaseFileSection.Imports => "imported",
        CaseFileSection.ContractsAndConsents => Contract,
        CaseFileSection.ReportsAndDocumentation => Report,
        CaseFileSection.Records => Record,
        CaseFileSection.Other => Other,
        _ => throw new ArgumentOutOfRangeException(nameof(section)),
    };

    /// <summary>Ist die Datei eine unter diesem Profil abgelegte Akte?</summary>
    public static bool IsScan(StoredDocument document) =>
        string.Equals(document.ProfileId, ProfileId, StringComparison.Ordinal);
}
