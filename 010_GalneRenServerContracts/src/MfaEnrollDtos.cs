namespace GalneRen.Server.Contracts;

/// <summary>Response of the MFA enroll endpoint: the key and the otpauth URI (render as a QR code).</summary>
public sealed record MfaEnrollResponse
{
    /// <summary>
    /// Same secret encoded in OtpauthUri; show it for manual entry when scanning fails.
    /// </summary>
    public required string SharedKey { get; init; }
    public required string OtpauthUri { get; init; }
}

/// <summary>Request to enable MFA after enrolling, proving possession with a valid TOTP code.</summary>
public sealed record MfaEnableRequest
{
    /// <summary>
    /// Kept as a string so leading zeros in the code survive.
    /// </summary>
    public required string Code { get; init; }
}
