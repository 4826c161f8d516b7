/*
 * Task priority from Low (0) to High (2), so comparing values orders by priority.
 */
namespace GalneRen.Core.Domain;

public enum TaskPriority
{
    Low = 0,
    Normal = 1,
    High = 2
}
