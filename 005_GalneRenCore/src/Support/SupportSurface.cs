namespace GalneRen.Core.Support;

/// <summary>
/// Which surface of GalneRen the request came from (§47.2) — the three apps
/// share one server endpoint (ADR-0115) but produce issues that must be
/// distinguishable on the receiving side.
/// </summary>
public enum SupportSurface
{
    /// <summary>
    /// Values follow declaration order, so append new surfaces at the end to keep existing values.
    /// </summary>
    MobileApp,

    DesktopApp,

    AdminPanel,
}
