namespace GalneRen.Core.Services;

/// <summary>
/// Eingabe für einen lokal erzeugten KI-Entwurf: das Transkript, optional der Alias der Akte und
/// das Datum.
/// </summary>
public sealed record LocalAiDraftInput
{
    public required string Transcript { get; init; }
    public string? CaseAlias { get; init; }
    /// <summary>
    /// With no value set this is default(DateOnly), 0001-01-01.
    /// </summary>
    public DateOnly Date { get; init; }
}
