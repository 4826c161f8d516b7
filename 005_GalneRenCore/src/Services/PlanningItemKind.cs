/*
 * Planning item kinds: Appointment (0, default), Task or ExternalEvent.
 */
namespace GalneRen.Core.Services;

public enum PlanningItemKind
{
    Appointment,
    Task,
    ExternalEvent,
}
