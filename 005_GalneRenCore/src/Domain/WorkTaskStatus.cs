/*
 * Work task status: Open (0, default), InProgress or Done.
 */
namespace GalneRen.Core.Domain;

public enum WorkTaskStatus
{
    Open = 0,
    InProgress = 1,
    Done = 2
}
