/*
 * Record carrying an organization's subscription state, seat counts and license revision as a
 * single response value.
 */
namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Omitted optional arguments default to null, three devices per seat and zero sponsored seats.
/// </summary>
public sealed record OrganizationLicenseResponse(
    Guid OrganizationId,
    string SubscriptionState,
    int PurchasedSeats,
    int AssignedSeats,
    long LicenseRevision,
    int? ScheduledSeats = null,
    DateTimeOffset? CurrentPeriodEndUtc = null,
    int MaxDevicesPerSeat = 3,
    int SponsoredSeats = 0,
    DateTimeOffset? SponsoredSeatsUntilUtc = null);
