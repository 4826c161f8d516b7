namespace GalneRen.Core.Domain.Export;

/// <summary>
/// A reopenable fill of a <see cref="DocumentTemplate"/>: which template filled the document, when, and with
/// which field values.
/// </summary>
/// <param name="TemplateName">The template's display name at fill time.</param>
/// <param name="TemplateVersion">The template's version string at fill time.</param>
/// <param name="TemplateKind">The template's source format at fill time.</param>
/// <param name="FilledAt">When the values were entered.</param>
/// <param name="DataFingerprint">An optional fingerprint over the filled values; absent on older records.</param>
/// <param name="TemplateContentSha256">SHA-256 of the template's source at fill time; null when unknown.</param>
/// <param name="DocumentDate">The document's date; <see cref="FilledAt"/> applies when absent.</param>
/// <param name="PreviousDocumentId">The earlier document this one continues; older records carry none.</param>
public sealed record TemplateFillRecord(
    Guid TemplateId,
    string TemplateName,
    string TemplateVersion,
    DocumentTemplateKind TemplateKind,
    string DocumentTypeId,
    DateTimeOffset FilledAt,
    string? Category = null,
    [property: Classified(DataSensitivity.HighlySensitive)] IReadOnlyList<TemplateFillFieldValue>? FieldValues = null,
    string? DataFingerprint = null,
    string? TemplateContentSha256 = null,
    System.DateOnly? DocumentDate = null,
    Guid? PreviousDocumentId = null)
{
    public static TemplateFillRecord From(DocumentTemplate template, DateTimeOffset filledAt) =>
        new(template.Id, template.Name, template.TemplateVersion, template.Kind, template.DocumentTypeId,
            filledAt, DocumentTemplateCategories.Normalize(template.Category));

    public IReadOnlyDictionary<string, string> FieldValueMap()
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        if (FieldValues is null)
            return result;
        foreach (var field in FieldValues)
        {
            // Unnamed values cannot be looked up and are skipped.
            if (string.IsNullOrEmpty(field.Name))
                continue;
            // On duplicate names the later value wins; a null value maps to an empty string so
            // lookups need no null check.
            result[field.Name] = field.Value ?? string.Empty;
        }

        return result;
    }

    /// <summary>
    /// Uses FilledAt converted to the local time zone, so a fill near midnight can land on a
    /// different date than its UTC date.
    /// </summary>
    public System.DateOnly EffectiveDocumentDate() => DocumentDate ?? System.DateOnly.FromDateTime(FilledAt.LocalDateTime);
}
