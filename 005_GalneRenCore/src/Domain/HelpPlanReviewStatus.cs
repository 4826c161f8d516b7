/*
 * Help plan review status: Planned (0, default), Held or Cancelled.
 */
namespace GalneRen.Core.Domain;

public enum HelpPlanReviewStatus
{
    Planned = 0,
    Held = 1,
    Cancelled = 2
}
