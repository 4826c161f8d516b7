using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>Section heading plus the entries that fall under it.</summary>
public sealed record CaseFileGroup(
    CaseFileSection Section,
    IReadOnlyList<CaseFileEntry> Entries)
{
    /// <summary>
    /// Reads Entries live, so a null Entries list throws here on access.
    /// </summary>
    public int Count => Entries.Count;
}
