namespace GalneRen.Core.Domain.Export;

using System.Collections.Generic;

/// <summary>
/// Maps template data (<c>Category</c> / <c>DocumentTypeId</c>) and stored documents
/// onto <see cref="CaseFileSection"/>.
///
/// <para>A known category wins; an unknown or empty category (<see cref="CaseFileSection.Other"/>)
/// falls through to the document-type keys and hints.</para>
/// </summary>
public static class CaseFileSections
{
    /// <summary>Canonical case-file print order.</summary>
    public static readonly IReadOnlyList<CaseFileSection> Ordered =
    [
        CaseFileSection.ContractsAndConsents,
        CaseFileSection.ReportsAndDocumentation,
        CaseFileSection.Records,
        CaseFileSection.Imports,
        CaseFileSection.Notes,
        CaseFileSection.Other
    ];

    private static readonly HashSet<string> ReportTypes = new(new[]
    {
        "case-progress-note", "contact-note", "phone-note",
        "assisted-contact-report", "assisted-contact-short-report", "assisted-contact-cancellation",
        "progress-report", "development-report", "status-report", "final-report",
        "case-handover", "case-overview", "case-timeline", "incident-report",
        "child-protection-assessment", "family-summary", "documentation",
        "scan-report"
    }, System.StringComparer.OrdinalIgnoreCase);

    private static readonly HashSet<string> RecordTypes = new(new[]
    {
        "service-hours", "service-record", "activity-record", "mileage-report",
        "case-file-evidence", "scan-record"
    }, System.StringComparer.OrdinalIgnoreCase);

    private static readonly HashSet<string> ContractTypes = new(new[]
    {
        "goal-agreement", "consent", "contract", "scan-contract"
    }, System.StringComparer.OrdinalIgnoreCase);

    private static readonly string[] ContractHints =
        ["consent", "contract", "einwilligung", "entbindung", "schweigepflicht", "datenschutz", "vertrag", "vereinbarung", "agreement"];
    private static readonly string[] ReportHints =
        ["report", "bericht", "doku", "protokoll", "notiz"];
    private static readonly string[] RecordHints =
        ["nachweis", "record", "stunden", "hours", "abrechnung", "billing", "fahrt"];

    /// <summary>Category-first mapping; unknown or empty categories map to Other.</summary>
    public static CaseFileSection ForCategory(string? category) => DocumentTemplateCategories.Normalize(category) switch
    {
        "consent" => CaseFileSection.ContractsAndConsents,
        "contract" => CaseFileSection.ContractsAndConsents,
        "report" => CaseFileSection.ReportsAndDocumentation,
        _ => CaseFileSection.Other
    };

    /// <summary>Document-type mapping (exact keys first, then hints).</summary>
    public static CaseFileSection ForDocumentType(string? documentTypeId)
    {
        // Null, empty and whitespace-only ids all map to Other, so callers can pass a missing
        // template type straight through.
        if (string.IsNullOrWhiteSpace(documentTypeId))
        {
            return CaseFileSection.Other;
        }

        // Trimming lets " consent " match the exact key sets, which are otherwise compared
        // ignoring case only.
        string id = documentTypeId.Trim();

        // Special ids first (exact keys).
        if (string.Equals(id, "imported", System.StringComparison.OrdinalIgnoreCase))
        {
            return CaseFileSection.Imports;
        }

        if (string.Equals(id, "free-text", System.StringComparison.OrdinalIgnoreCase))
        {
            return CaseFileSection.Notes;
        }

        // "scan-other" returns Other here on purpose, before the hint checks run.
        if (string.Equals(id, "scan-other", System.StringComparison.OrdinalIgnoreCase))
        {
            return CaseFileSection.Other;
        }

        // Exact families (contracts before reports/records).
        if (ContractTypes.Contains(id)) { return CaseFileSection.ContractsAndConsents; }
        // The exact sets are checked only after the special ids, and contracts win over reports
        // and records when a key could fit more than one family.
        if (ReportTypes.Contains(id)) { return CaseFileSection.ReportsAndDocumentation; }
        if (RecordTypes.Contains(id)) { return CaseFileSection.Records; }

        // Substring hints.
        if (Matches(id, ContractHints)) { return CaseFileSection.ContractsAndConsents; }
        // Records hints are tested before report hints, so an id such as "service-hours-report"
        // lands in Records, not ReportsAndDocumentation.
        if (Matches(id, RecordHints)) { return CaseFileSection.Records; }
        if (Matches(id, ReportHints)) { return CaseFileSection.ReportsAndDocumentation; }

        return CaseFileSection.Other;
    }

    /// <summary>Category-first, document-type fallback.</summary>
    public static CaseFileSection ForTemplate(DocumentTemplate template)
    {
        CaseFileSection category = ForCategory(template.Category);
        // ForCategory returns Other for both unknown and empty categories, so either one falls
        // back to the type id.
        return category != CaseFileSection.Other ? category : ForDocumentType(template.DocumentTypeId);
    }

    /// <summary>
    /// Classify a <see cref="StoredDocument"/>: template category first, then the template
    /// document-type id, then the document's own document-type id.
    /// </summary>
    public static CaseFileSection Resolve(StoredDocument document) =>
        Resolve(document.DocumentTypeId, document.TemplateFill?.Category, document.TemplateFill?.DocumentTypeId);

    /// <summary>
    /// Stage 1: a known template category that maps to a section wins. Stage 2: the template
    /// <c>DocumentTypeId</c>, then the own document-type id.
    /// </summary>
    public static CaseFileSection Resolve(
        string? documentTypeId,
        string? templateCategory,
        string? templateDocumentTypeId)
    {
        // Only a category that DocumentTemplateCategories treats as known may win here; anything
        // else drops to the type ids.
        CaseFileSection byCategory = DocumentTemplateCategories.IsKnown(templateCategory)
            ? ForCategory(templateCategory)
            : CaseFileSection.Other;
        if (byCategory != CaseFileSection.Other)
        {
            return byCategory;
        }

        // The template's type id is tried before the document's own id, so a filled template is
        // filed by its template even when the stored type differs.
        CaseFileSection byTemplateType = ForDocumentType(templateDocumentTypeId);
        if (byTemplateType != CaseFileSection.Other)
        {
            return byTemplateType;
        }

        // When all three inputs are empty or unmatched, the result is Other.
        return ForDocumentType(documentTypeId);
    }

    private static bool Matches(string id, string[] hints)
    {
        foreach (string hint in hints)
        {
            // Hints match anywhere in the trimmed id, ignoring case, so "scan-vereinbarung" and
            // "myagreement2" both count as contracts.
            if (id.Contains(hint, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
