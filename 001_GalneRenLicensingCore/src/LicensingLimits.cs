/*
 * Holds the per-seat device bounds (default 3, within 1 to 10) and grace thresholds in hours.
 */
namespace GalneRen.Licensing.Core;

public static class LicensingLimits
{
    public const int DefaultMaxDevicesPerSeat = 3;

    public const int MinDevicesPerSeat = 1;

    public const int MaxDevicesPerSeat = 10;

    public const int GraceWarningHours = 72;
    public const int GraceUrgentHours = 120;
    public const int GraceExpiryHours = 240;

    /// <summary>
    /// TimeSpan copies are static readonly because a TimeSpan cannot be const; LeaseFactory adds
    /// these directly to timestamps.
    /// </summary>
    public static readonly TimeSpan GraceWarning = TimeSpan.FromHours(GraceWarningHours);
    public static readonly TimeSpan GraceUrgent = TimeSpan.FromHours(GraceUrgentHours);
    public static readonly TimeSpan GraceExpiry = TimeSpan.FromHours(GraceExpiryHours);
}
