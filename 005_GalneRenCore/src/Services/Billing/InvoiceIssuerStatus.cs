namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Whether the currently effective invoice issuer source can be read on this platform.
/// </summary>
public enum InvoiceIssuerStatus
{
    /// <summary>A source currently effective for this platform is available to read.</summary>
    Available,

    /// <summary>A platform-specific permission (macOS or iOS) is required and has not been granted.</summary>
    PermissionRequired,

    /// <summary>Neither a user-defined provider profile nor a selected organization identity exists.</summary>
    NotConfigured,
}
