/*
 * Kinds of work time 0 to 4; DirectContact is the default.
 */
namespace GalneRen.Core.Domain;

public enum WorkTimeKind
{
    DirectContact = 0,
    Travel = 1,
    Documentation = 2,
    Phone = 3,
    Other = 4
}
