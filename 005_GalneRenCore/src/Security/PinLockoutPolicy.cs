namespace GalneRen.Core.Security;

/// <summary>
/// Penalty schedule for failed PIN attempts. Pure policy with no state: the caller persists the
/// counter and clock. Keeping it free of I/O lets the schedule be tested exhaustively.
/// </summary>
public static class PinLockoutPolicy
{
    public const int FreeAttempts = 3;

    public static readonly TimeSpan BaseDelay = TimeSpan.FromSeconds(5);

    private const int MaxExponent = 10;

    /// <summary>
    /// Delay after the given number of consecutive failures. The first attempts are free so a
    /// genuine typo costs nothing; after that the delay grows 5s, 10s, 20s and stays capped.
    /// </summary>
    public static TimeSpan DelayForFailureCount(int failedAttempts)
    {
        // Failures 0, 1 and 2 cost nothing; the third failure is the first with a delay.
        if (failedAttempts < FreeAttempts) return TimeSpan.Zero;
        // The exponent is capped at 10, so the longest delay is 5s × 1024 = 5120s (about 85
        // minutes), reached from the 13th failure on; for example, 3 failures give 5s and 5 give
        // 20s.
        var exponent = Math.Min(failedAttempts - FreeAttempts, MaxExponent);
        return BaseDelay * Math.Pow(2, exponent);
    }

    /// <summary>
    /// After the free attempts, the user is offered an alternative credential.
    /// </summary>
    public static bool OffersCredentialFallback(int failedAttempts) => failedAttempts >= FreeAttempts;
}
