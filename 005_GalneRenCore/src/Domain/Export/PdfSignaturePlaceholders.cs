namespace GalneRen.Core.Domain.Export;

/// <summary>
/// The nine placeholder tokens for drawable signatures: an image, a name and
/// a date for each of the three signing parties. See
/// <see cref="PdfSignatureToken"/>.
/// </summary>
public static partial class PdfSignaturePlaceholders
{
    /// <summary>
    /// Every token below starts with this prefix, so a prefix test does not separate image, name
    /// and date tokens.
    /// </summary>
    public const string Prefix = "Signature.";
    /// <summary>
    /// Image tokens carry no part suffix, so "Signature.Practitioner" is also the leading text of
    /// the name and date tokens; match whole tokens, not prefixes.
    /// </summary>
    public const string Practitioner = "Signature.Practitioner";
    public const string PractitionerName = "Signature.PractitionerName";
    public const string PractitionerDate = "Signature.PractitionerDate";
    public const string Guardian1 = "Signature.Guardian1";
    public const string Guardian1Name = "Signature.Guardian1Name";
    public const string Guardian1Date = "Signature.Guardian1Date";
    /// <summary>
    /// The three groups must stay in step with Token, ImageTokens and AllTokens; renaming one
    /// constant changes every list that holds it.
    /// </summary>
    public const string Guardian2 = "Signature.Guardian2";
    public const string Guardian2Name = "Signature.Guardian2Name";
    public const string Guardian2Date = "Signature.Guardian2Date";

    /// <summary>The placeholder for <paramref name="slot"/> + <paramref name="part"/>.</summary>
    public static string Token(PdfSignatureSlot slot, PdfSignaturePart part) => (slot, part) switch
    {
        (PdfSignatureSlot.Practitioner, PdfSignaturePart.Image) => Practitioner,
        (PdfSignatureSlot.Practitioner, PdfSignaturePart.Name) => PractitionerName,
        (PdfSignatureSlot.Practitioner, PdfSignaturePart.Date) => PractitionerDate,
        (PdfSignatureSlot.Guardian1, PdfSignaturePart.Image) => Guardian1,
        (PdfSignatureSlot.Guardian1, PdfSignaturePart.Name) => Guardian1Name,
        (PdfSignatureSlot.Guardian1, PdfSignaturePart.Date) => Guardian1Date,
        (PdfSignatureSlot.Guardian2, PdfSignaturePart.Image) => Guardian2,
        (PdfSignatureSlot.Guardian2, PdfSignaturePart.Name) => Guardian2Name,
        _ => Guardian2Date,
    };

    /// <summary>The three image placeholders, in label order.</summary>
    public static IReadOnlyList<string> ImageTokens { get; } =
        [Practitioner, Guardian1, Guardian2];

    /// <summary>True when <paramref name="placeholder"/> is a known image placeholder.</summary>
    public static bool IsImage(string placeholder) =>
        Parse(placeholder) is { Part: PdfSignaturePart.Image };

    /// <summary>The three slots, in label order.</summary>
    public static IReadOnlyList<PdfSignatureSlot> Slots { get; } =
        [PdfSignatureSlot.Practitioner, PdfSignatureSlot.Guardian1, PdfSignatureSlot.Guardian2];

    /// <summary>All nine tokens, in toolbar order.</summary>
    public static IReadOnlyList<string> AllTokens { get; } =
    [
        Practitioner, PractitionerName, PractitionerDate,
        Guardian1, Guardian1Name, Guardian1Date,
        Guardian2, Guardian2Name, Guardian2Date,
    ];
}
