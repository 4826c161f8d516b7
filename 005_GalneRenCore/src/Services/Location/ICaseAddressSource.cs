using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Location;

/// <summary>The cases and households whose addresses can be pinned.</summary>
public interface ICaseAddressSource
{
    /// <summary>
    /// Cases whose addresses can be pinned; households come separately.
    /// </summary>
    Task<IReadOnlyList<Case>> GetCasesAsync(CancellationToken ct = default);

    Task<IReadOnlyList<Household>> GetHouseholdsAsync(CancellationToken ct = default);
}
