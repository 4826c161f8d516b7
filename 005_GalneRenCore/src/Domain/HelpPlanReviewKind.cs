/*
 * Help plan review kinds, fixed 0 to 2, with HelpPlanMeeting first.
 */
namespace GalneRen.Core.Domain;

public enum HelpPlanReviewKind
{
    HelpPlanMeeting = 0,
    InterimReview = 1,
    FinalReview = 2
}
