namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Verifiable identity of an exported document
/// (<c>Number · Version · Canonicalization · Exported · SHA-256</c>).
/// </summary>
public sealed record DocumentIdentification(
    string Number,
    int Version,
    string PreviousNumber,
    System.DateTimeOffset ExportedAt,
    string ContentSha256,
    string? VerificationUrl)
{
    /// <summary>Stable canonicalization label (printed in the identification block).</summary>
    public const string Canonicalization = "FFTN-CANON-1";

    /// <summary>Display format with UTC offset suffix.</summary>
    public string ExportedAtText =>
        ExportedAt.ToString("dd.MM.yyyy HH:mm 'UTC'zzz", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// QR payload: the verification URL when set, else a structured compact identifier.
    /// </summary>
    public string QrPayload =>
        VerificationUrl ?? $"FFTN1;N={Number};V={Version.ToString(System.Globalization.CultureInfo.InvariantCulture)};H={ContentSha256}";
}
