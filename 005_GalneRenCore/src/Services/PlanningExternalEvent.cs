namespace GalneRen.Core.Services;

/// <summary>
/// Termin einer Fachkraft außerhalb der App (etwa Schule, Kita oder Arzt), der in der
/// Wochenplanung neben den Fallterminen steht.
/// </summary>
public sealed record PlanningExternalEvent(string Id, string? Title, DateOnly Date, TimeOnly? Start, string? Location)
{
    /// <summary>Ort des Termins.</summary>
    public string? Location { get; init; } = Location;
}
