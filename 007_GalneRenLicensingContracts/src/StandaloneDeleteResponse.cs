/*
 * Immutable reply to a delete call; optional fields default to status "deleted", no cancellation,
 * and null reference and expected time.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneDeleteResponse(
    Guid FokusUserId,
    bool Deleted,
    bool StoreSubscriptionContinues,
    string Status = "deleted",
    bool SubscriptionCanceled = false,
    string? DeletionReference = null,
    DateTimeOffset? ExpectedByUtc = null);
