/*
 * Describes one document upload from an integration, where the creation time and the note may be
 * null.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationDocumentUpload(
    string Title,
    string DocumentType,
    string ExternalId,
    DateTimeOffset? CreatedAt,
    string? Note);
