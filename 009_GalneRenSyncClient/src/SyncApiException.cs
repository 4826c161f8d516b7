namespace GalneRen.Sync.Client;

/// <summary>Typed sync failure.</summary>
public sealed class SyncApiException : Exception
{
    public SyncApiException(SyncErrorKind kind, string? message, string? code = null, int? statusCode = null)
        : base(message)
    {
        Kind = kind;
        Code = code;
        StatusCode = statusCode;
    }

    public SyncErrorKind Kind { get; }
    public string? Code { get; }
    public int? StatusCode { get; }

    /// <summary>
    /// The server's <c>Retry-After</c> cooldown on an HTTP 429; null when absent or unparseable.
    /// </summary>
    public TimeSpan? RetryAfter { get; internal set; }

    /// <summary>
    /// Network errors and server errors that are 5xx or carry no status are retryable; 4xx server
    /// errors and other kinds are not.
    /// </summary>
    public bool IsTransient => Kind == SyncErrorKind.Network
        || (Kind == SyncErrorKind.Server && (StatusCode is null || StatusCode >= 500));
}
