/*
 * Exercises DesktopAppLock's PIN check and lockout with a ManualClock, so waits happen by
 * advancing time instead of sleeping. Each test builds its locks over the same temp folder, which
 * lets a second instance read the failure counter the first one wrote, as after a restart.
 */
using GalneRen.Desktop.Services;

namespace GalneRen.Tests.Desktop.Services;

public sealed class DesktopAppLockTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("applock-").FullName;
    /// <summary>
    /// Fixed start instant; only Advance moves it.
    /// </summary>
    private readonly ManualClock _clock = new(new DateTimeOffset(2026, 3, 1, 9, 0, 0, TimeSpan.Zero));

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Every lock shares _root and _clock, so state persisted by one instance is seen by the next.
    /// </summary>
    private DesktopAppLock NewLock() => new(new DesktopBlobPaths(_root), _clock);

    [Fact]
    public async Task A_wrong_pin_is_refused_and_the_window_stays_locked_until_the_right_one()
    {
        var appLock = NewLock();
        await appLock.SetPinAsync("482916");
        appLock.Lock();

        Assert.False(await appLock.VerifyPinAsync("000000"));
        Assert.True(appLock.IsLocked);

        Assert.True(await appLock.VerifyPinAsync("482916"));
        Assert.False(appLock.IsLocked);
        // A correct PIN resets the failure count to zero.
        Assert.Equal(0, appLock.GetLockoutState().FailedAttempts);
    }

    [Fact]
    public async Task After_the_free_attempts_even_the_right_pin_waits_out_the_lockout_across_a_restart()
    {
        var appLock = NewLock();
        await appLock.SetPinAsync("482916");
        appLock.Lock();
        // Three wrong PINs use up the free attempts, after which the lockout applies.
        for (var i = 0; i < 3; i++)
            Assert.False(await appLock.VerifyPinAsync("111111"));

        // A restart reads the counter back from the data folder.
        var restarted = NewLock();
        restarted.Lock();
        Assert.Equal(3, restarted.GetLockoutState().FailedAttempts);
        // Even the right PIN is refused while the lockout runs.
        Assert.False(await restarted.VerifyPinAsync("482916"));

        // Six seconds later the test expects the lockout from three failures to have lapsed.
        _clock.Advance(TimeSpan.FromSeconds(6));
        Assert.True(await restarted.VerifyPinAsync("482916"));
        Assert.False(restarted.IsLocked);
    }

    [Fact]
    public async Task A_server_lockout_reset_clears_only_failures_made_before_it()
    {
        var appLock = NewLock();
        await appLock.SetPinAsync("482916");
        for (var i = 0; i < 3; i++)
            await appLock.VerifyPinAsync("111111");
        var before = _clock.GetUtcNow();

        // The clock never moved, so all three failures happened at 'before'; a reset stamped one
        // minute earlier clears none of them.
        appLock.ApplyServerLockoutReset(before.AddMinutes(-1));
        Assert.Equal(3, appLock.GetLockoutState().FailedAttempts);

        // A reset at exactly the failures' instant clears them, so equal timestamps count as made
        // before the reset, leaving zero failures and no wait.
        appLock.ApplyServerLockoutReset(before);
        Assert.Equal((0, TimeSpan.Zero), appLock.GetLockoutState());
    }

    /// <summary>
    /// TimeProvider whose GetUtcNow returns a stored instant moved only by Advance.
    /// </summary>
    private sealed class ManualClock(DateTimeOffset now) : TimeProvider
    {
        private DateTimeOffset _now = now;
        public override DateTimeOffset GetUtcNow() => _now;
        public void Advance(TimeSpan by) => _now += by;
    }
}
