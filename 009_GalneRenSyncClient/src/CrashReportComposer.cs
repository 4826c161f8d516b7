using GalneRen.Core.Diagnostics;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// The device information a crash report is composed for.
/// </summary>
public sealed record CrashDeviceInfo(string AppVersion, string Platform, string OsVersion, string DeviceModel);

/// <summary>
/// Composes the payload of a crash report for upload. The structured summary fields are
/// extracted from the crash log and the payload is passed through
/// <see cref="SafeCrashLog.SanitizeForUpload"/> exactly once before the caller transmits
/// anything.
/// </summary>
public static class CrashReportComposer
{
    /// <summary>Upper bound for the sanitized diagnostic text that gets uploaded.</summary>
    public const int MaxDetailsLength = 32 * 1024;

    /// <summary>
    /// Builds the upload payload from one queued log; short fields are clipped to fixed lengths, so
    /// a 500-character exception type is sent as its first 300 characters.
    /// </summary>
    public static CrashReportRequest Compose(string logText, CrashDeviceInfo device)
    {
        // A log without a readable timestamp is dated to the moment of composing, not the moment
        // of the crash.
        var occurredAt = SafeCrashLog.ExtractTimestamp(logText) ?? DateTimeOffset.UtcNow;

        return new CrashReportRequest
        {
            OccurredAt = occurredAt,
            ExceptionType = Clip(SafeCrashLog.ExtractExceptionType(logText), 300),
            ContextTag = Clip(SafeCrashLog.ExtractContextTag(logText), 80),
            AppVersion = Clip(device.AppVersion, 60),
            Platform = Clip(device.Platform, 60),
            OsVersion = Clip(device.OsVersion, 80),
            DeviceModel = Clip(device.DeviceModel, 120),
            Details = SafeCrashLog.SanitizeForUpload(logText, MaxDetailsLength)
        };
    }

    /// <summary>
    /// Null and empty both become an empty string, so the request never carries a null field from
    /// here.
    /// </summary>
    private static string Clip(string value, int max) =>
        string.IsNullOrEmpty(value) ? string.Empty : value.Length <= max ? value : value[..max];
}
