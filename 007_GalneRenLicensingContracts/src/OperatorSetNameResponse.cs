namespace GalneRen.Licensing.Contracts;

/// <summary>Response cho PUT /v1/operator/organizations/{id}/name.</summary>
public sealed record OperatorSetNameResponse(Guid OrganizationId, string Name);
