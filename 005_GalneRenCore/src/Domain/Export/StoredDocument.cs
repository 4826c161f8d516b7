using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// A rendered document of the app: one or more rendered files plus optional signatures.
/// </summary>
public sealed class StoredDocument : EntityBase, ISignatureCarrier
{
    public System.Guid? CaseId { get; set; }

    public System.Guid? AppointmentId { get; set; }

    public string DocumentTypeId { get; set; } = string.Empty;

    [Classified(DataSensitivity.Sensitive)] public string Title { get; set; } = string.Empty;

    [Classified(DataSensitivity.Sensitive)] public string? DisplayName { get; set; }

    /// <summary>
    /// DisplayName overrides Title only when it has visible content, and is trimmed; Title is
    /// returned as stored.
    /// </summary>
    [JsonIgnore] public string EffectiveName => string.IsNullOrWhiteSpace(DisplayName) ? Title : DisplayName!.Trim();

    public string ProfileId { get; set; } = string.Empty;

    public int Version { get; set; } = 1;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public System.DateOnly? ReferenceDate { get; set; }

    [JsonIgnore] public bool IsSigned => Signatures.Count > 0;

    /// <summary>
    /// Any signature or a recorded template fill locks the document, even when unsigned.
    /// </summary>
    [JsonIgnore] public bool IsLocked => IsSigned || TemplateFill is not null;

    /// <summary>
    /// A document filled from a template can be reopened and saved as a new version.
    /// </summary>
    [JsonIgnore] public bool IsRevisable => TemplateFill is not null;

    public System.DateTimeOffset GeneratedAt { get; set; }

    public DocumentStatusLevel Status { get; set; }

    public bool Pseudonymized { get; set; }

    public bool Encrypted { get; set; }

    public List<StoredDocumentFile> Files { get; set; } = [];

    /// <summary>
    /// Prefers a rendered file; falls back to the first file of any format, so a document holding
    /// only a form PDF or rich note still has a name. Null when Files is empty.
    /// </summary>
    [JsonIgnore] public string? PrimaryFileName => RenderedFiles.FirstOrDefault()?.FileName ?? Files.FirstOrDefault()?.FileName;

    /// <summary>
    /// Form PDFs and rich notes are sources, not rendered output.
    /// </summary>
    [JsonIgnore] public IEnumerable<StoredDocumentFile> RenderedFiles => Files.Where(f => f.Format is not (ExportFormat.FormPdf or ExportFormat.RichNote));

    public TemplateFillRecord? TemplateFill { get; set; }

    [Classified(DataSensitivity.Sensitive)] public string? ExtractedText { get; set; }

    [Classified(DataSensitivity.Sensitive)] public string? SourceText { get; set; }

    [Classified(DataSensitivity.Sensitive)] public string? AuthorName { get; set; }

    public System.Guid? AuthorUserId { get; set; }

    public System.Guid? LastEditorUserId { get; set; }

    public List<DocumentSignature> Signatures { get; set; } = [];
}

public sealed class StoredDocumentFile
{
    public ExportFormat Format { get; set; }

    /// <summary>The name this file is stored under.</summary>
    public string BlobName { get; set; } = string.Empty;

    [Classified(DataSensitivity.Sensitive)] public string FileName { get; set; } = string.Empty;

    public string MimeType { get; set; } = string.Empty;

    public long SizeBytes { get; set; }

    /// <summary>The server-side id of this file's stored content; null until it has been uploaded.</summary>
    public System.Guid? ServerBlobId { get; set; }

    /// <summary>SHA-256 of the stored blob.</summary>
    public string? BlobSha256 { get; set; }

    /// <summary>SHA-256 of the exported content; null for older entries.</summary>
    public string? ContentSha256 { get; set; }
}
