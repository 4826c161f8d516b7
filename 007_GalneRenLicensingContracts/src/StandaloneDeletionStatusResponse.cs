/*
 * Immutable deletion-status reply; ExpectedBy is required, and CompletedAt stays null unless it is
 * supplied.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneDeletionStatusResponse(
    string State,
    DateTimeOffset ExpectedBy,
    DateTimeOffset? CompletedAt = null);
