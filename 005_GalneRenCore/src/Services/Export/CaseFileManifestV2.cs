using System.Collections.Immutable;
using System.Text.Json.Serialization;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Eine erzeugte Datei des Reports, ergänzt um Inhalt-SHA und Blob-Referenz.
/// </summary>
public sealed record CaseFileFileInfo(
    string FileName,
    ExportFormat Format,
    string MimeType,
    long SizeBytes,
    string ContentSha256,
    string BlobSha256,
    string BlobName);

/// <summary>Ein Unterschriftsbild mit identifizierenden Metadaten.</summary>
public sealed record CaseFileSignatureInfo(
    string SignerName,
    DocumentSignerRole Role,
    DateTimeOffset SignedAt,
    string ImageSha256,
    Guid? SignerUserId,
    Guid? DeviceId,
    string BlobName,
    string? ConsentText);

/// <summary>
/// Die bei der Erzeugung verwendete Dokumentvorlage mit Ausfüllzeitpunkt, optionalem
/// Vorgängerdokument und optionalem Datenfingerabdruck.
/// </summary>
public sealed record CaseFileTemplateInfo(
    Guid TemplateId,
    string TemplateName,
    string TemplateVersion,
    DocumentTemplateKind Kind,
    string? DocumentTypeId,
    string? Category,
    DateTimeOffset FilledAt,
    Guid? PreviousDocumentId = null,
    string? DataFingerprint = null);
