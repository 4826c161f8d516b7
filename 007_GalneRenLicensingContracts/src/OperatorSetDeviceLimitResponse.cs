namespace GalneRen.Licensing.Contracts;

/// <summary>Response cho PUT /v1/operator/organizations/{id}/device-limit.</summary>
public sealed record OperatorSetDeviceLimitResponse(Guid OrganizationId, int MaxDevicesPerSeat);
