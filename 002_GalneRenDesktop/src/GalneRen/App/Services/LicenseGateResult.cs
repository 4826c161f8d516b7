namespace GalneRen.App.Services;

/// <summary>The verdict of <see cref="LicenseEnforcer.EnforceAsync"/> for the next sync pass.</summary>
public enum LicenseGateResult
{
    /// <summary>Sync may go on.</summary>
    Ok,

    /// <summary>No licence covers the workspace; sync pauses.</summary>
    Blocked,

    /// <summary>The server revoked this device; the workspace was locked out.</summary>
    DeviceRevoked,

    /// <summary>The licence's device limit is reached; the workspace went back to standalone.</summary>
    DeviceLimitReached,
}
