namespace GalneRen.Licensing.Contracts;

/// <summary>Body cho POST /v1/operator/identity-deletion-requests/{requestId}/resolve.</summary>
public sealed record OperatorResolveIdentityDeletionRequest(string? Note);
