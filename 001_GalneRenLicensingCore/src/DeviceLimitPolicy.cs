namespace GalneRen.Licensing.Core;

/// <summary>
/// Per-seat device cap rules.
/// </summary>
public static class DeviceLimitPolicy
{
    /// <summary>
    /// Rejects out-of-range input outright, where Effective would clamp it instead.
    /// </summary>
    public static bool IsValidPerSeatLimit(int value) => value is >= 1 and <= 10;

    /// <summary>
    /// Configured per-seat device cap, or the default of 3 when unset, clamped to 1..10.
    /// </summary>
    public static int Effective(int? configuredMaxDevicesPerSeat)
        => Math.Clamp(configuredMaxDevicesPerSeat ?? 3, 1, 10);

    /// <summary>
    /// Strict less-than: with a cap of 3, a seat holding 3 active devices cannot add a fourth.
    /// </summary>
    public static bool CanRegister(int activeDeviceCount, int maxDevicesPerSeat)
        => activeDeviceCount < maxDevicesPerSeat;

    /// <summary>
    /// Unused cap slots. The minimum is zero, even when more devices are active than the cap allows.
    /// </summary>
    public static int RemainingSlots(int activeDeviceCount, int maxDevicesPerSeat)
        => Math.Max(0, maxDevicesPerSeat - activeDeviceCount);
}
