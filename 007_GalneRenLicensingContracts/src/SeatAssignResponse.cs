using System;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Result of a seat assignment with the license revision and the current seat counts.
/// </summary>
public sealed record SeatAssignResponse(
    Guid UserId,
    long LicenseRevision,
    int AssignedSeats,
    int PurchasedSeats,
    int SponsoredSeats = 0);
