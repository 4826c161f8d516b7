/*
 * Case lifecycle values, fixed 0 to 3; Active is the zero default.
 */
namespace GalneRen.Core.Domain;

public enum CaseStatus
{
    Active = 0,
    Paused = 1,
    Completed = 2,
    Archived = 3
}
