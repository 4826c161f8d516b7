/*
 * Read, save and delete operations for export profiles, keyed by a string id.
 */
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>Persists export profiles.</summary>
public interface IExportProfileService
{
    Task<IReadOnlyList<ExportProfile>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// The nullable result allows for an id with no stored profile.
    /// </summary>
    Task<ExportProfile?> GetAsync(string id, CancellationToken ct = default);
    Task SaveAsync(ExportProfile profile, CancellationToken ct = default);
    Task DeleteAsync(string id, CancellationToken ct = default);
}
