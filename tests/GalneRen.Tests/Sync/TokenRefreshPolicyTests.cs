using System.Net;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Sync;

public class TokenRefreshPolicyTests
{
    private readonly List<TimeSpan> _waits = [];

    /// <summary>
    /// Answers are used one per attempt, in order; an extra attempt indexes past the array and
    /// fails the test. Waits are recorded, not slept.
    /// </summary>
    private Task<TokenExchangeStatus> Run(params Func<TokenExchangeStatus>[] answers)
    {
        var calls = 0;
        return TokenRefreshPolicy.RunAsync(
            _ => Task.FromResult(answers[calls++]()),
            CancellationToken.None,
            (wait, _) => { _waits.Add(wait); return Task.CompletedTask; });
    }

    [Fact]
    public void Server_answers_map_to_success_rejection_or_a_transient_failure()
    {
        Assert.Equal(TokenExchangeStatus.Success, TokenRefreshPolicy.Classify(HttpStatusCode.OK));
        Assert.Equal(TokenExchangeStatus.Rejected, TokenRefreshPolicy.Classify(HttpStatusCode.BadRequest));
        Assert.Equal(TokenExchangeStatus.Rejected, TokenRefreshPolicy.Classify(HttpStatusCode.Unauthorized));
        Assert.Equal(TokenExchangeStatus.Transient, TokenRefreshPolicy.Classify(HttpStatusCode.ServiceUnavailable));
    }

    [Fact]
    public async Task A_rejection_ends_the_refresh_at_once()
    {
        Assert.Equal(TokenExchangeStatus.Rejected, await Run(() => TokenExchangeStatus.Rejected));
        Assert.Empty(_waits);
    }

    [Fact]
    public async Task Transient_failures_are_retried_after_one_and_four_seconds_then_given_up()
    {
        // The thrown HttpRequestException sits between two Transient results, so a network
        // exception is retried like one.
        var status = await Run(
            () => TokenExchangeStatus.Transient,
            () => throw new HttpRequestException("down"),
            () => TokenExchangeStatus.Transient);

        Assert.Equal(TokenExchangeStatus.Transient, status);
        // Three attempts leave two waits between them: 1 s, then 4 s.
        Assert.Equal([TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4)], _waits);
    }

    [Fact]
    public async Task A_retry_that_succeeds_rotates_the_tokens()
    {
        Assert.Equal(TokenExchangeStatus.Success,
            await Run(() => throw new TimeoutException(), () => TokenExchangeStatus.Success));
    }

    [Fact]
    public async Task The_callers_cancellation_and_unexpected_errors_are_not_taken_for_transient_failures()
    {
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();

        // The token is already cancelled, so this must surface as cancellation rather than be
        // retried.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => TokenRefreshPolicy.RunAsync(
            ct => Task.FromCanceled<TokenExchangeStatus>(ct), cancelled.Token));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Run(() => throw new InvalidOperationException()));
    }
}
