namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Grenzwerte des GPS-Filters: ungenaue, sprunghafte und stehende Punkte werden verworfen.
/// </summary>
public sealed record TrackFilterOptions
{
    public static TrackFilterOptions Default { get; } = new();

    /// <summary>Ungenauere Positionen als diese werden verworfen.</summary>
    public double MaxAccuracyMeters { get; init; } = 50.0;

    /// <summary>Schneller (etwa 200 km/h) gilt als Sprung.</summary>
    public double MaxSpeedMetersPerSecond { get; init; } = 55.0;

    /// <summary>So viele Sprünge in Folge, dann wird der Punkt neuer Anker.</summary>
    public int JumpsBeforeReanchor { get; init; } = 3;

    /// <summary>Kleinere Schritte gelten als Stillstand.</summary>
    public double MinStepMeters { get; init; } = 10.0;
}
