/*
 * Immutable value record of a trip's identity, start, optional end and phase.
 */
namespace GalneRen.Core.Services.Companion;

public sealed record CompanionTripStatus(
    Guid Id,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    CompanionTripPhase Phase);
