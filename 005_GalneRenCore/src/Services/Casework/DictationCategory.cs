namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Where a dictated fragment is aimed (§53.3). Deliberately coarse: the destination the
/// caseworker picks per fragment is about <i>what kind of statement this is</i>, not about
/// which section in the app it lands in.
/// </summary>
public enum DictationCategory
{
    /// <summary>Something the caseworker saw or was told.</summary>
    Observation,

    /// <summary>Something the caseworker did.</summary>
    Intervention,

    /// <summary>The worker's review of that, clearly secondary to the observation itself.</summary>
    Assessment,

    /// <summary>Something agreed with the family.</summary>
    Agreement,

    /// <summary>What comes next — additional appointment, referral, or a plan update.</summary>
    NextStep,
}
