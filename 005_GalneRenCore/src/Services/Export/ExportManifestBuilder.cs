/*
 * Packs an export run's already prepared values into the manifest object that accompanies the
 * generated files, without reading, formatting or validating anything itself.
 */
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Builds the ZIP manifest from generated artifacts (pure, testable).
/// </summary>
public static class ExportManifestBuilder
{
    /// <summary>
    /// Copies each argument straight onto the manifest; the timestamp arrives as an already
    /// formatted string, and the document list is taken as given.
    /// </summary>
    public static ExportManifest Build(
        string appVersion,
        string createdAtUtcIso,
        string caseReference,
        IReadOnlyList<ExportManifestDocument> documents)
        => new()
        {
            ApplicationVersion = appVersion,
            CreatedAtUtc = createdAtUtcIso,
            CaseReference = caseReference,
            Documents = documents,
        };
}
