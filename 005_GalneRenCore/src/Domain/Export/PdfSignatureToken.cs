namespace GalneRen.Core.Domain.Export;

/// <summary>
/// The three signing parties.
/// </summary>
public enum PdfSignatureSlot
{
    /// <summary>
    /// Declaration order is the label order used by Slots, ImageTokens and AllTokens; reordering
    /// here does not reorder those lists.
    /// </summary>
    Practitioner,
    Guardian1,
    Guardian2,
}

/// <summary>
/// The placeholder token kind a <see cref="PdfSignatureToken"/> denotes:
/// the signature image, the signer's name or the date.
/// </summary>
public enum PdfSignaturePart
{
    /// <summary>
    /// Token maps any pair it does not list to Guardian2Date, so a part or slot added here would
    /// fall through to that token silently.
    /// </summary>
    Image,
    Name,
    Date,
}

/// <summary>
/// A drawable signature placeholder's <c>{Slot, Part}</c> identity; its string
/// form is one of the <see cref="PdfSignaturePlaceholders"/> tokens.
/// </summary>
public readonly record struct PdfSignatureToken(PdfSignatureSlot Slot, PdfSignaturePart Part);
