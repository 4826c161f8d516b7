/*
 * Whether an external commitment is Manual (0) or came from CalendarImport (1).
 */
namespace GalneRen.Core.Domain;

public enum ExternalCommitmentSource
{
    Manual = 0,
    CalendarImport = 1
}
