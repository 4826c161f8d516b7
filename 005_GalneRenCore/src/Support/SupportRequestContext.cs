namespace GalneRen.Core.Support;

/// <summary>
/// The technical context a support request carries (version, platform, server, licence). Blank
/// values are left out of the technical fields.
/// </summary>
public sealed record SupportRequestContext
{
    public SupportSurface Surface { get; set; }
    public string ProductVersion { get; set; } = string.Empty;
    public string Build { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string DeviceModel { get; set; } = string.Empty;
    public string Culture { get; set; } = string.Empty;
    public string ServerVersion { get; set; } = string.Empty;
    public string ServerInstanceId { get; set; } = string.Empty;
    public string LicenceType { get; set; } = string.Empty;
    public string FocusFamilyId { get; set; } = string.Empty;
}
