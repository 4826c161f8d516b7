namespace GalneRen.Core.Services.Casework;

/// <summary>
/// An (K)SA-§8a-style indicator field (§53.1). Named for the documentation categories, not
/// as a judgment: an indicator being recorded never means something is wrong with the
/// family, only that something <i>was observed</i> — and who may read that indicator at
/// all is decided by capability gating, not by this list (§53.7).
/// </summary>
public enum ChildProtectionIndicator
{
    /// <summary>
    /// Values follow declaration order; Other stays last as the catch-all, and new indicators go
    /// before it only if no stored value depends on the numbers.
    /// </summary>
    PhysicalNeglect,

    EmotionalNeglect,

    HealthNeglect,

    SupervisionFailure,

    PhysicalAbuse,

    EmotionalAbuse,

    SexualViolence,

    DomesticViolence,

    ParentalAddiction,

    ParentalMentalIllness,

    SchoolOrDaycareAbsence,

    ChildStatements,

    Other,
}
