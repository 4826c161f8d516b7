/*
 * Observation categories, explicitly numbered 0 to 10 so that reordering members keeps their
 * values; Other is 10.
 */
namespace GalneRen.Core.Domain;

public enum ObservationCategory
{
    ContactInitiation = 0,
    JointActivity = 1,
    Communication = 2,
    Care = 3,
    ChildReaction = 4,
    CarerReaction = 5,
    Boundaries = 6,
    Transitions = 7,
    ConflictSituation = 8,
    ProfessionalSupport = 9,
    Other = 10
}
