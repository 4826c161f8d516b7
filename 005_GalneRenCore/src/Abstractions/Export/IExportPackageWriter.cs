using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Which data themes a partner wants inside a case-file export. Every theme is included by default.
/// </summary>
public sealed record PeriodSelection
{
    /// <summary>
    /// A selection built without initializers includes all six themes, so a caller opts out of one
    /// theme with a with-expression such as `selection with { IncludeNetwork = false }`. Because
    /// this is a record, two selections with the same flags compare equal.
    /// </summary>
    public bool IncludeContacts { get; init; } = true;
    public bool IncludeGoals { get; init; } = true;
    public bool IncludeAgreements { get; init; } = true;
    public bool IncludeIncidents { get; init; } = true;
    public bool IncludeNetwork { get; init; } = true;
    public bool IncludeHelpPlan { get; init; } = true;
}

/// <summary>
/// One file inside an export package: its relative path inside the archive plus the exported file itself.
/// </summary>
/// <param name="RelativePath">The path of the file inside the package.</param>
public sealed record PackagedFile(string RelativePath, ExportFile File);

/// <summary>One fillable field of a template, surfaced for the editor UI.</summary>
/// <param name="IsSignatureBound"><c>true</c> when the field belongs to a signature; the editor renders it read-only.</param>
public sealed record CaseFileFormFieldInfo(
    string FieldName,
    PdfFormFieldKind Kind,
    IReadOnlyList<string> Options,
    string Placeholder,
    string Value,
    bool IsSignatureBound,
    bool Multiline = false)
{
    /// <summary><c>true</c> when the partner can set the value; signature fields and signature-bound fields never are.</summary>
    public bool IsEditable =>
        !IsSignatureBound && Kind is not PdfFormFieldKind.Signature;
}

/// <summary>
/// The fillable form of a case-file document — what the editor should render. Empty when the document carries no
/// interactive fields.
/// </summary>
public sealed record CaseFileFormSchema(IReadOnlyList<CaseFileFormFieldInfo> Fields, bool HasSignatureFields)
{
    /// <summary>
    /// One shared instance serves every document without interactive fields. Its field list is
    /// empty, so HasEditableFields is false, because Any over no fields returns false, and
    /// HasSignatureFields is false. Record equality compares Fields by reference, so a separately
    /// built empty schema need not equal this one; checking Fields.Count tests for emptiness
    /// directly.
    /// </summary>
    public static CaseFileFormSchema Empty { get; } = new([], false);

    /// <summary>At least one partner-settable field.</summary>
    public bool HasEditableFields => Fields.Any(static f => f.IsEditable);
}

/// <summary>
/// Everything needed to fill a document template for a case and sign it: the case, the template, the display name,
/// the captured signatures and the field values. Carried by value.
/// </summary>
/// <param name="FieldValues">Values keyed by the template's form field names.</param>
/// <param name="ExpectedFingerprint">The content fingerprint snapshotted at load; null = unchecked.</param>
public sealed record CaseFileFillRequest(
    Guid CaseId,
    DocumentTemplate Template,
    string DisplayName,
    IReadOnlyList<CapturedSignature> Signatures,
    IReadOnlyDictionary<string, string>? FieldValues = null,
    string? ExpectedFingerprint = null)
{
    /// <summary>
    /// The default display name: template name plus the date. Culture defaults to
    /// <see cref="System.Globalization.CultureInfo.CurrentCulture"/>.
    /// </summary>
    public static string DefaultDisplayName(
        DocumentTemplate template,
        DateOnly date,
        System.Globalization.CultureInfo? culture = null) =>
        template.Name + " " + date.ToString("d", culture ?? System.Globalization.CultureInfo.CurrentCulture);
}

/// <summary>
/// Raised when the document content changed after the signatures were captured.
/// </summary>
public sealed class CaseFileContentChangedException() :
    InvalidOperationException("The document content changed after the signatures were captured.");
