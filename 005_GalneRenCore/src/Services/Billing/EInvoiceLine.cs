namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Eine Rechnungsposition. <paramref name="SourceAmount"/> hält den gebuchten Betrag,
/// nur zum Abgleich.
/// </summary>
public sealed record EInvoiceLine(
    string Name,
    decimal Quantity,
    string UnitCode,
    decimal UnitPrice,
    string? Description = null,
    decimal? SourceAmount = null)
{
    /// <summary>True wenn die Positionssumme mit dem gebuchten Betrag übereinstimmt.</summary>
    /// <remarks>Ohne Gegenprobe (keine Herkunft angegeben) gibt es nichts zu prüfen.</remarks>
    public bool MatchesSource => SourceAmount is not { } gross
        || Math.Abs(gross - NetAmount) <= 0.005m;

    /// <summary>
    /// Rounds half away from zero to cents. For example, 3 × 0.335 = 1.005, which becomes 1.01.
    /// MatchesSource compares against this value with a tolerance of half a cent.
    /// </summary>
    public decimal NetAmount => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);
}
