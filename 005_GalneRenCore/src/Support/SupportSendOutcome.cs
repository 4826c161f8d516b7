namespace GalneRen.Core.Support;

/// <summary>
/// The result of handing a <see cref="SupportRequest"/> to
/// <see cref="ISupportRequestSender"/> — structured rather than a bare bool
/// because the Profil screen needs to tell "try again later" apart from
/// "this device is merely offline", and those are handled differently by the
/// caller (§46.10).
/// </summary>
public enum SupportSendOutcome
{
    /// <summary>The server accepted the request and created an issue.</summary>
    Sent,

    /// <summary>No response was received at all — no network, DNS failure,
    /// connection refused, or the request timed out before the server answered.
    /// 502/503/504 are folded in here too, not left as <see cref="ServerError"/>:
    /// a gateway error means the server could not <i>reach the issue tracker</i>,
    /// which is retryable exactly the way no-response is, and it must not be told
    /// to the user as "our side is broken".</summary>
    Offline,

    /// <summary>The server refused with 429, either its own per-device cap or the
    /// tracker's secondary rate limit — distinct so the user is pointed at waiting
    /// rather than at re-sending.</summary>
    RateLimited,

    /// <summary>The server refused the request outright (e.g. a 400 for an over-long
    /// field) — re-sending the same text will not help, so the caller must not offer
    /// a one-tap retry for this case.</summary>
    Rejected,

    /// <summary>Anything else, such as an unparseable body. The user is still
    /// offered a send again.</summary>
    ServerError,
}
