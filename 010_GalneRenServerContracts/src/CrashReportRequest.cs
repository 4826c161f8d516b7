namespace GalneRen.Server.Contracts;

/// <summary>
/// A technical crash report a client uploads: summary fields taken from the crash log, the device
/// it ran on and the sanitized log text. It carries no case data.
/// </summary>
public sealed record CrashReportRequest
{
    public DateTimeOffset OccurredAt { get; init; }
    public string ExceptionType { get; init; } = string.Empty;
    public string ContextTag { get; init; } = string.Empty;
    public string AppVersion { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public string OsVersion { get; init; } = string.Empty;
    public string DeviceModel { get; init; } = string.Empty;

    /// <summary>The sanitized diagnostic text.</summary>
    public string Details { get; init; } = string.Empty;
}
