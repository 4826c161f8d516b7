namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Trip update outcome; Updated is 0, so an unset status reads as success.
/// </summary>
public enum TripUpdateStatus
{
    Updated,
    NotFound,
    PeriodClosed,
    Foreign,
    InvalidKilometers,
    InvalidDuration,
}
