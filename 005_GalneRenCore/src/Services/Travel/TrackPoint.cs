namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Ein aufgezeichneter GPS-Punkt.
/// </summary>
public readonly record struct TrackPoint(
    double Latitude,
    double Longitude,
    DateTimeOffset Timestamp,
    double? AccuracyMeters = null)
{
    /// <summary>
    /// Prueft, ob Breitengrad und Laengengrad endlich und im gueltigen Bereich liegen.
    /// Ein Punkt bei 0/0 gilt als fehlende Koordinate, damit kaputte GPS-Ausgaben
    /// nicht als Streckenpunkt gewertet werden.
    /// </summary>
    public bool HasValidCoordinates =>
        double.IsFinite(Latitude) && double.IsFinite(Longitude) &&
        Latitude >= -90.0 && Latitude <= 90.0 &&
        Longitude >= -180.0 && Longitude <= 180.0 &&
        !(Latitude == 0.0 && Longitude == 0.0);
}
