namespace GalneRen.Core.Services.Casework;

/// <summary>
/// How urgent a suspected-endangerment case currently is (§53.1). A rating, not a verdict:
/// it ranks what to look at first and never asserts that the child is in danger — that
/// determination is the caseworker's (§53.8).
/// </summary>
public enum ChildProtectionRating
{
    /// <summary>
    /// Ordered from lowest to highest urgency, so sorting by value puts AcuteRisk last.
    /// </summary>
    NoRisk,

    SupportNeeded,

    LatentRisk,

    AcuteRisk,
}
