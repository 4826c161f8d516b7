using System.Net;

namespace GalneRen.Sync.Client;

/// <summary>
/// Decides how a refresh response is treated. Success rotates the token pair. A server
/// rejection clears the session. Anything else, including a network failure, keeps the
/// refresh token: the next run retries rather than logging out.
/// </summary>
public static class TokenRefreshPolicy
{
    /// <summary>
    /// There are two retries after the first attempt, so three exchanges in all, with waits of 1 s
    /// and then 4 s.
    /// </summary>
    public static readonly IReadOnlyList<TimeSpan> RetryDelays = [TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4)];

    public static TokenExchangeStatus Classify(HttpStatusCode status)
        => (int)status is >= 200 and < 300 ? TokenExchangeStatus.Success
            : status is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized ? TokenExchangeStatus.Rejected
            : TokenExchangeStatus.Transient;

    public static bool IsTransient(Exception exception, CancellationToken ct) => exception switch
    {
        OperationCanceledException when ct.IsCancellationRequested => false,
        OperationCanceledException => true,
        HttpRequestException or IOException or TimeoutException or System.Text.Json.JsonException => true,
        _ => false
    };

    public static async Task<TokenExchangeStatus> RunAsync(
        Func<CancellationToken, Task<TokenExchangeStatus>> exchange,
        CancellationToken ct,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        delay ??= Task.Delay;

        for (var attempt = 0; ; attempt++)
        {
            TokenExchangeStatus outcome;
            try
            {
                outcome = await exchange(ct).ConfigureAwait(false);
            }
            catch (Exception exception) when (IsTransient(exception, ct))
            {
                outcome = TokenExchangeStatus.Transient;
            }

            // Success and Rejected return immediately. Transient returns only once the delays are
            // used up, so the refresh token is kept.
            if (outcome != TokenExchangeStatus.Transient || attempt >= RetryDelays.Count)
                return outcome;
            await delay(RetryDelays[attempt], ct).ConfigureAwait(false);
        }
    }
}
