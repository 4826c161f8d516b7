namespace GalneRen.Desktop.Services.Licensing;

/// <summary>Whether a personal Pro purchase may be offered (<see cref="DesktopPurchasePolicy.Evaluate"/>).</summary>
public enum ProPurchaseAvailability
{
    /// <summary>A personal purchase is allowed.</summary>
    Allowed,

    /// <summary>Connected, but the organisation's licensing status could not be read.</summary>
    OrganizationUnreachable,

    /// <summary>The organisation manages licensing or does not allow own Pro.</summary>
    OrganizationManaged,

    /// <summary>The organisation already provides a seat.</summary>
    OrganizationSeat,
}
