using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>Options for the one-page family case cover sheet (aggregated, print-friendly summary).</summary>
public sealed record CaseCoverSheetOptions
{
    /// <summary>Which formats to produce. Defaults to PDF + DOCX.</summary>
    public IReadOnlyList<ExportFormat> Formats { get; init; } = [ExportFormat.Pdf, ExportFormat.Docx];

    /// <summary>When empty or null, includes every child in the family. When populated, only these are included.</summary>
    public IReadOnlyList<Guid> ChildIds { get; init; } = [];

    /// <summary>If null, the service uses today's date.</summary>
    public DateOnly? Date { get; init; }

    /// <summary>
    /// Defaults to None, so no cleanup runs unless a caller sets it.
    /// </summary>
    public ExportCleanupOptions Cleanup { get; init; } = ExportCleanupOptions.None;

    /// <summary>
    /// Defaults to false, so the generated files are not added to the case file unless a caller
    /// asks.
    /// </summary>
    public bool SaveToCaseFile { get; init; }

    /// <summary>
    /// Null leaves the encryption decision to the service using these options.
    /// </summary>
    public string? EncryptionPassword { get; init; }
}
