/*
 * Trip save outcome; Saved is 0, so an unset status reads as success.
 */
namespace GalneRen.Core.Services.Travel;

public enum TripSaveStatus
{
    Saved,
    PeriodClosed,
    InvalidKilometers,
    InvalidDuration,
    AlreadySaved,
}
