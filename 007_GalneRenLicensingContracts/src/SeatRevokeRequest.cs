using System;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Request to release a user's seat.
/// </summary>
public sealed record SeatRevokeRequest(Guid UserId);
