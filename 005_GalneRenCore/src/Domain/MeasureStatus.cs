/*
 * Measure lifecycle values 0 to 4; Planned is the zero default.
 */
namespace GalneRen.Core.Domain;

public enum MeasureStatus
{
    Planned = 0,
    Active = 1,
    Paused = 2,
    Ended = 3,
    Cancelled = 4
}
