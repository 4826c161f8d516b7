/*
 * Immutable records pair a document's metadata, revision and update time with the list of file
 * entries it holds.
 */
namespace GalneRen.Server.Contracts.Integration;

/// <summary>
/// Hash and content link are nullable, so an entry can describe a file without either.
/// </summary>
public sealed record IntegrationDocumentFile(
    int Index,
    string FileName,
    string MimeType,
    long SizeBytes,
    string? Sha256,
    bool Available,
    string? ContentUrl);

public sealed record IntegrationDocument(
    Guid Id,
    Guid CaseId,
    string? Title,
    string DocumentType,
    string Section,
    string Status,
    int Version,
    DateTimeOffset? GeneratedAt,
    string? Author,
    bool Signed,
    bool Pseudonymized,
    string Source,
    IReadOnlyList<IntegrationDocumentFile> Files,
    long Revision,
    DateTimeOffset UpdatedAt);
