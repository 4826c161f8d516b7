/*
 * Whether an activity belongs to one case, spans cases, or may be either.
 */
namespace GalneRen.Core.Domain;

public enum ActivityScope
{
    CaseRelated = 0,
    CrossCase = 1,
    Either = 2
}
