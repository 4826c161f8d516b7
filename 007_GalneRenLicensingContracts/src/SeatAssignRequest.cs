using System;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Request to allocate a seat to a user.
/// </summary>
public sealed record SeatAssignRequest(Guid UserId);
