namespace GalneRen.Core.Domain.Export;

public static partial class PdfSignaturePlaceholders
{
    /// <summary>
    /// The <see cref="PdfSignatureToken"/> a placeholder names, or null when it is none of the
    /// nine tokens. Whole tokens are compared (ordinal), never prefixes.
    /// </summary>
    public static PdfSignatureToken? Parse(string? placeholder)
    {
        if (string.IsNullOrEmpty(placeholder)) return null;
        foreach (var slot in Slots)
        {
            foreach (var part in new[] { PdfSignaturePart.Image, PdfSignaturePart.Name, PdfSignaturePart.Date })
            {
                if (string.Equals(Token(slot, part), placeholder, StringComparison.Ordinal))
                    return new PdfSignatureToken(slot, part);
            }
        }

        return null;
    }

    /// <summary>True when <paramref name="placeholder"/> is one of the nine tokens.</summary>
    public static bool IsSignatureToken(string? placeholder) => Parse(placeholder) is not null;
}
