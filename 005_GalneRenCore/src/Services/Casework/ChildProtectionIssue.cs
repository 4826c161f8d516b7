namespace GalneRen.Core.Services.Casework;

/// <summary>
/// A gap in a record of a suspected-endangerment case (§53.1). Deliberately published as
/// <i>requirements</i> and never as a completeness score — there is no number a benchmark
/// could be built on, which is the constraint §57.1 placed on this from the start.
/// </summary>
/// <remarks>
/// Soft, not a hard block: an open suspicion can still be saved while a requirement is still
/// unmet — refusing to record a step someone has already taken serves no child. A finding
/// here is a prompt, never a gate.
/// </remarks>
public enum ChildProtectionIssue
{
    /// <summary>
    /// Each member is one unmet requirement; several can apply at once, and none stops saving.
    /// </summary>
    NoIndicators,

    ObservationsMissing,

    ExpertNotConsulted,

    InvolvementReasonMissing,

    ProtectionPlanMissing,

    YouthOfficeNotInformed,

    ReviewDateMissing,
}
