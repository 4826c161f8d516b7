namespace GalneRen.Licensing.Contracts;

/// <summary>Response cho <c>POST /v1/operator/organizations/{id}/set-sponsored-seats</c>.</summary>
public sealed record OperatorSetSponsoredSeatsResponse(
    Guid OrganizationId,
    int SponsoredSeats,
    DateTimeOffset? SponsoredSeatsUntilUtc,
    int AssignedSeats,
    int TotalSeats);
