/*
 * Whether a calendar source is a File (0) or a Url (1).
 */
namespace GalneRen.Core.Domain;

public enum CalendarSourceKind
{
    File = 0,
    Url = 1
}
