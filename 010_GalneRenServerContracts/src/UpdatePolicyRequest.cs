/*
 * Every policy setting is nullable, so a request can carry any subset of settings, with null
 * marking a setting the request leaves out rather than a false or zero value.
 */
namespace GalneRen.Server.Contracts;

public sealed record UpdatePolicyRequest
{
    public bool? AllowPrivateRecords { get; init; }
    public bool? AllowLocalOnly { get; init; }
    public int? MaxOfflineDays { get; init; }
    public bool? MfaRequired { get; init; }
    public bool? PasskeyDefault { get; init; }
    public bool? AppLockRequired { get; init; }
    /// <summary>
    /// A long, so limits beyond the int range can be expressed.
    /// </summary>
    public long? MaxAttachmentBytes { get; init; }
    /// <summary>
    /// One string rather than a list; its format is not defined by this type.
    /// </summary>
    public string? AllowedAttachmentTypes { get; init; }
    public int? SessionMinutes { get; init; }
    /// <summary>
    /// Kept as text; nothing here parses or compares versions.
    /// </summary>
    public string? MinimumClientVersion { get; init; }
    public int? TombstoneRetentionDays { get; init; }
    public int? ChangeFeedRetentionDays { get; init; }
    public bool? BreakGlassEnabled { get; init; }
    public bool? RequireDeviceApproval { get; init; }
    public int? SyncIntervalSeconds { get; init; }
    public bool? AllowOwnProLicense { get; init; }
    public bool? AllowSupportRequests { get; init; }
}
