namespace GalneRen.Licensing.Contracts;

/// <summary>Body cho PUT /v1/operator/organizations/{id}/device-limit.</summary>
public sealed record OperatorSetDeviceLimitRequest(int MaxDevicesPerSeat);
