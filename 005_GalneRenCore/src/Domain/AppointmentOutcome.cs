/*
 * Appointment outcome; Open is 0, so an unset outcome reads as Open.
 */
namespace GalneRen.Core.Domain;

public enum AppointmentOutcome
{
    Open = 0,
    TookPlace = 1,
    PartiallyTookPlace = 2,
    CancelledByFamily = 3,
    CancelledByService = 4,
    NoShow = 5
}
