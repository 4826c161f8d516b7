using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>A parsed address: the raw text, the structured form when the text could be split,
/// and whether it was marked as unknown.</summary>
public sealed record CaseImportParsedAddress(string Raw, Address? Structured, bool IsUnknown)
{
    /// <summary>
    /// An address marked unknown counts as empty even when raw text is present.
    /// </summary>
    public bool HasValue => !IsUnknown && Raw.Length > 0;
}
