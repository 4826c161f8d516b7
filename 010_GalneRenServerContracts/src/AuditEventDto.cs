namespace GalneRen.Server.Contracts;

/// <summary>One entry of the server's audit trail.</summary>
public sealed record AuditEventDto
{
    /// <summary>
    /// Sequence orders entries; timestamps alone may tie.
    /// </summary>
    public long Sequence { get; init; }
    public DateTimeOffset TimestampUtc { get; init; }

    /// <summary>The acting server user, or null for unauthenticated/system events.</summary>
    public Guid? ActorUserId { get; init; }

    /// <summary>Event code, e.g. "MemberCreated", "LicenseGranted".</summary>
    public required string Action { get; init; }
    /// <summary>
    /// TargetType and TargetId are both optional and travel as strings, so any entity kind fits.
    /// </summary>
    public string? TargetType { get; init; }
    public string? TargetId { get; init; }

    /// <summary>The outcome ("Success"/"AccessDenied"/...).</summary>
    public required string Result { get; init; }
    /// <summary>
    /// Optional; links entries produced while handling the same request.
    /// </summary>
    public string? CorrelationId { get; init; }
}
