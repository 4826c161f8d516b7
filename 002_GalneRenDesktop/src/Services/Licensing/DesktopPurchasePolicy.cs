using GalneRen.Licensing.Contracts;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>
/// Desktop presentation of the own-PRO purchase rule (LICENSING.md A 14): offline a personal
/// purchase is always allowed; while connected it depends on the organisation's licensing status.
/// </summary>
public static class DesktopPurchasePolicy
{
    /// <summary>
    /// Order matters. Disabled licensing wins over a seat, and a seat wins over OwnProAllowed. For
    /// example, LicensingEnabled=false with HasSeat=true gives OrganizationManaged.
    /// </summary>
    public static ProPurchaseAvailability Evaluate(bool connected, LicensingStatusResponse? server)
    {
        if (!connected) return ProPurchaseAvailability.Allowed;
        // Connected with an unknown status is never treated as Allowed.
        if (server is null) return ProPurchaseAvailability.OrganizationUnreachable;
        if (!server.LicensingEnabled) return ProPurchaseAvailability.OrganizationManaged;
        if (server.HasSeat) return ProPurchaseAvailability.OrganizationSeat;
        if (!server.OwnProAllowed) return ProPurchaseAvailability.OrganizationManaged;
        return ProPurchaseAvailability.Allowed;
    }

    /// <summary>LICENSING.md A 17: the personal section (status, CTA, recovery) renders only when a
    /// personal purchase is allowed.</summary>
    public static bool PersonalSectionVisible(ProPurchaseAvailability availability)
        => availability == ProPurchaseAvailability.Allowed;

    /// <summary>True when a personal purchase is not allowed: the organisation is unreachable, has
    /// licensing disabled, provides a seat or does not allow own PRO (LICENSING.md A 14).</summary>
    public static bool UpsellIsManaged(bool connected, LicensingStatusResponse? server)
        => Evaluate(connected, server) != ProPurchaseAvailability.Allowed;
}
