namespace GalneRen.Licensing.Contracts;

/// <summary>Body cho PUT /v1/operator/organizations/{id}/name.</summary>
public sealed record OperatorSetNameRequest(string Name);
