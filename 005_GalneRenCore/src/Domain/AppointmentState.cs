/*
 * States of an appointment, numbered explicitly; Planned is the zero default.
 */
namespace GalneRen.Core.Domain;

public enum AppointmentState
{
    Planned = 0,
    Running = 1,
    Ended = 2,
    Completed = 3,
    Cancelled = 4
}
