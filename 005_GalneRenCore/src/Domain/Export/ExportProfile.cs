namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Complete configuration for one export run.
/// </summary>
public sealed record ExportProfile
{
    /// <summary>Stable id of the profile.</summary>
    public required string Id { get; init; }

    /// <summary>User-facing name shown in the UI.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Defaults to Internal, so a profile built without setting a recipient is treated as internal.
    /// </summary>
    public RecipientCategory Recipient { get; init; } = RecipientCategory.Internal;

    /// <summary>Formats to produce.</summary>
    public IReadOnlyList<ExportFormat> Formats { get; init; } = [ExportFormat.Pdf];

    /// <summary>Which preset <see cref="FileNameTemplate"/> expands from.</summary>
    public FileNameScheme FileNameScheme { get; init; } = FileNameScheme.PrivacyFriendly;

    /// <summary>The resolved <c>{Token}</c> template for generated file names.</summary>
    public string FileNameTemplate { get; init; } = "";

    /// <summary>Reductions the profile applies by default; the export dialog may override per run.</summary>
    public ExportCleanupOptions DefaultCleanup { get; init; } = ExportCleanupOptions.None;

    /// <summary>
    /// Off by default; unlike the logo and manifest, a cover page is added only when a profile sets
    /// it.
    /// </summary>
    public bool CoverPage { get; init; }

    /// <summary>
    /// On by default, so a profile must set this to false explicitly to leave the logo out.
    /// </summary>
    public bool IncludeLogo { get; init; } = true;

    /// <summary>Drawable PDF signature form fields.</summary>
    public bool SignatureFields { get; init; }

    /// <summary>
    /// On by default; a profile that sets nothing still produces a manifest alongside the export.
    /// </summary>
    public bool IncludeManifest { get; init; } = true;

    /// <summary>
    /// <c>true</c> ⇒ profile cannot export without encryption.
    /// </summary>
    public bool RequireEncryption { get; init; }

    /// <summary>Version number in the generated file name.</summary>
    public bool IncludeVersionInFileName { get; init; } = true;

    /// <summary>
    /// Optional document-type filter.
    /// Empty ⇒ all relevant documents.
    /// </summary>
    public IReadOnlyList<string> DocumentTypeIds { get; init; } = [];

    /// <summary>
    /// Optional linked export template.
    /// </summary>
    public Guid? TemplateId { get; init; }

    /// <summary>
    /// <c>true</c> for the seeded built-in profiles.
    /// </summary>
    public bool IsBuiltIn { get; init; }
}
