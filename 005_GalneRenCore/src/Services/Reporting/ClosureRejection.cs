namespace GalneRen.Core.Services.Reporting;

/// <summary>Why a period could not be closed.</summary>
public enum ClosureRejection
{
    /// <summary>
    /// None = 0 means the period could be closed.
    /// </summary>
    None,
    CurrentPeriod,
    FuturePeriod,
    UnsupportedKind,
    MissingTarget,
}
