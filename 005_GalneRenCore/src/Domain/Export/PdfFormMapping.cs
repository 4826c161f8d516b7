using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Assignment of a PDF's AcroForm fields to document placeholders.
///
/// A form usually labels a field "Name des Kindes" while the document model names the same value
/// "child.name"; the admin sees the form's own labels and picks the placeholder per field. A field left
/// unmapped keeps whatever value the PDF carries, so a partially mapped form is filled in partially rather
/// than badly.
///
/// The model is pure: parsing and serializing only, no store or filesystem access. It is keyed by field
/// name, so re-importing the same PDF keeps the existing assignments.
/// </summary>
public sealed class PdfFormMapping
{
    /// <summary>
    /// Case-insensitive reading accepts both PascalCase and camelCase keys; nulls are left out on
    /// write, so an unmapped field is stored without a placeholder key.
    /// </summary>
    static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public List<PdfFormFieldMapping> Fields { get; set; } = [];

    /// <summary>
    /// Flatten the PDF once the fields are filled, so the result cannot be edited. Off unless asked.
    /// </summary>
    public bool FlattenAfterFill { get; set; }

    public static PdfFormMapping Empty => new();

    public static PdfFormMapping Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new PdfFormMapping();

        try
        {
            var mapping = JsonSerializer.Deserialize<PdfFormMapping>(json, Json) ?? new PdfFormMapping();
            // Entries without a field name cannot be matched to a form field and are dropped;
            // placeholders are normalized so stored "{{x}}" and "x" compare equal.
            mapping.Fields = mapping.Fields
                .Where(f => !string.IsNullOrWhiteSpace(f.FieldName))
                .Select(f => f with { Placeholder = NormalizePlaceholder(f.Placeholder) })
                .ToList();
            return mapping;
        }
        catch (JsonException)
        {
            // A corrupt mapping falls back to an empty one rather than failing.
            return new PdfFormMapping();
        }
    }

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>
    /// The mapping for a re-imported form: one entry per field the PDF now has, keeping an assignment from
    /// <paramref name="previous"/> when the field name is unchanged. Fields that left the form drop out;
    /// new fields start unmapped.
    /// </summary>
    public static PdfFormMapping FromFields(IEnumerable<PdfFormField> fields, PdfFormMapping? previous = null, bool? flatten = null)
    {
        // An explicit flatten argument wins, then the previous mapping's setting, then off.
        var mapping = new PdfFormMapping { FlattenAfterFill = flatten ?? previous?.FlattenAfterFill ?? false };

        // Ordinal keys: field names differing only in case are distinct fields. ToDictionary
        // throws if the previous mapping holds the same field name twice.
        var existing = previous?.Fields.ToDictionary(f => f.FieldName, StringComparer.Ordinal)
                       ?? new Dictionary<string, PdfFormFieldMapping>(StringComparer.Ordinal);

        foreach (var field in fields)
        {
            // A miss leaves kept null, so a new field starts unmapped.
            existing.TryGetValue(field.Name, out var kept);
            // The kind always comes from the current PDF, not the previous mapping.
            mapping.Fields.Add(new PdfFormFieldMapping(field.Name, kept?.Placeholder, field.Kind));
        }

        return mapping;
    }

    public PdfFormFieldMapping? Find(string fieldName) =>
        Fields.FirstOrDefault(f => string.Equals(f.FieldName, fieldName, StringComparison.Ordinal));

    public int MappedCount => Fields.Count(f => f.IsMapped);

    public bool HasSignatureFields => Fields.Any(f => f.DrawsSignature);

    /// <summary>
    /// Strips the {{ }} a form maker may have typed into the mapping box. The braces are document template
    /// syntax, not part of the placeholder key.
    /// </summary>
    public static string? NormalizePlaceholder(string? placeholder)
    {
        if (string.IsNullOrWhiteSpace(placeholder))
            return null;

        var trimmed = placeholder.Trim();
        // Braces are stripped only when both ends carry them; "{{x" stays as typed. Example: " {{
        // child.name }} " becomes "child.name".
        if (trimmed.StartsWith("{{", StringComparison.Ordinal) && trimmed.EndsWith("}}", StringComparison.Ordinal))
            trimmed = trimmed[2..^2].Trim();

        // "{{ }}" trims to nothing and counts as unmapped.
        return trimmed.Length == 0 ? null : trimmed;
    }
}

/// <summary>One form field and the placeholder assigned to it; an empty placeholder leaves the field unmapped.</summary>
public sealed record PdfFormFieldMapping(string FieldName, string? Placeholder, PdfFormFieldKind Kind = PdfFormFieldKind.Text)
{
    [JsonIgnore] public bool IsMapped => !string.IsNullOrWhiteSpace(Placeholder);

    /// <summary>
    /// A field is drawn as a signature image when its placeholder is one of the image placeholders.
    /// </summary>
    [JsonIgnore] public bool DrawsSignature => PdfSignaturePlaceholders.IsImage(Placeholder);
}
