/*
 * Goal lifecycle values 0 to 4; Planned is the zero default.
 */
namespace GalneRen.Core.Domain;

public enum GoalStatus
{
    Planned = 0,
    Active = 1,
    Paused = 2,
    Achieved = 3,
    Ended = 4
}
