using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Core.Security;

namespace GalneRen.Desktop.Services;

/// <summary>
/// The desktop app lock: the PIN (stored only as a salted PBKDF2 hash in the data folder, so a
/// reset or a fresh data folder starts without one), whether the window is locked, and the
/// failed-attempt counter that <see cref="PinLockoutPolicy"/> turns into waiting time. Counter
/// and time of the last failure are stored with the hash, so a restart does not clear a lockout.
/// </summary>
public sealed class DesktopAppLock
{
    internal const string FileName = "applock.json";
    private const int PinIterations = 100_000;

    private readonly string _path;
    private readonly TimeProvider _time;
    private readonly object _sync = new();
    private State _state;
    private bool _locked;

    public DesktopAppLock(DesktopBlobPaths paths, TimeProvider? time = null)
    {
        _path = Path.Combine(paths.Root, FileName);
        _time = time ?? TimeProvider.System;
        _state = Load();
    }

    /// <summary>Raised on every change between locked and unlocked, on the calling thread.</summary>
    public event EventHandler? LockStateChanged;

    /// <summary>Whether a PIN hash is stored on this device.</summary>
    public bool HasPin => _state.Hash is not null;

    public bool IsLocked => _locked;

    /// <summary>True once the lock was lifted in this run of the app.</summary>
    public bool HasUnlockedSinceLaunch { get; private set; }

    /// <summary>Stores a new PIN; the failed-attempt counter starts again.</summary>
    public async Task SetPinAsync(string pin)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var state = new State(Convert.ToBase64String(salt), Convert.ToBase64String(Derive(pin, salt, PinIterations)), PinIterations, 0, null);
        await SaveAsync(state).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks <paramref name="pin"/>. A correct PIN clears the counter and lifts the lock; a wrong
    /// one counts as a failure. While a lockout runs, every PIN is refused without being checked.
    /// </summary>
    public async Task<bool> VerifyPinAsync(string pin)
    {
        var state = _state;
        if (state.Hash is null || state.Salt is null || LockoutRemaining(state) > TimeSpan.Zero)
            return false;

        var expected = Convert.FromBase64String(state.Hash);
        var actual = Derive(pin ?? string.Empty, Convert.FromBase64String(state.Salt), state.Iterations);
        if (CryptographicOperations.FixedTimeEquals(expected, actual))
        {
            if (state.FailedAttempts != 0)
                await SaveAsync(state with { FailedAttempts = 0, LastFailureUtc = null }).ConfigureAwait(false);
            Unlock();
            return true;
        }

        await SaveAsync(state with { FailedAttempts = state.FailedAttempts + 1, LastFailureUtc = _time.GetUtcNow() }).ConfigureAwait(false);
        return false;
    }

    /// <summary>The consecutive failures and the time left before the next attempt is checked.</summary>
    public (int FailedAttempts, TimeSpan Remaining) GetLockoutState()
    {
        var state = _state;
        return (state.FailedAttempts, LockoutRemaining(state));
    }

    /// <summary>Clears the counter after the user proved themselves another way (server sign-in).</summary>
    public void ResetLockout() => Save(_state with { FailedAttempts = 0, LastFailureUtc = null });

    /// <summary>
    /// Applies a lockout reset an administrator made on the server: failures up to
    /// <paramref name="resetAtUtc"/> no longer count; later ones stay.
    /// </summary>
    public void ApplyServerLockoutReset(DateTimeOffset resetAtUtc)
    {
        var state = _state;
        if (state.FailedAttempts > 0 && state.LastFailureUtc is { } last && last <= resetAtUtc)
            Save(state with { FailedAttempts = 0, LastFailureUtc = null });
    }

    /// <summary>Removes the PIN; without one the lock cannot hold, so it is lifted as well.</summary>
    public void ClearPin()
    {
        lock (_sync)
        {
            File.Delete(_path);
            _state = State.Empty;
        }
        Unlock();
    }

    /// <summary>Locks the window; without a PIN there is nothing to unlock with, so nothing happens.</summary>
    public void Lock()
    {
        if (!HasPin) return;
        SetLocked(true);
    }

    public void Unlock()
    {
        HasUnlockedSinceLaunch = true;
        SetLocked(false);
    }

    private void SetLocked(bool locked)
    {
        lock (_sync)
        {
            if (_locked == locked) return;
            _locked = locked;
        }
        LockStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private TimeSpan LockoutRemaining(State state)
    {
        if (state.LastFailureUtc is not { } last) return TimeSpan.Zero;
        var remaining = last + PinLockoutPolicy.DelayForFailureCount(state.FailedAttempts) - _time.GetUtcNow();
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    private static byte[] Derive(string pin, byte[] salt, int iterations) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pin), salt, iterations, HashAlgorithmName.SHA256, 32);

    private State Load()
    {
        if (!File.Exists(_path)) return State.Empty;
        var json = File.ReadAllText(_path);
        try
        {
            return JsonSerializer.Deserialize<State>(json) ?? State.Empty;
        }
        catch (JsonException)
        {
            // An unreadable record keeps the lock engaged rather than dropping the PIN: the hash
            // cannot be matched, so only a server sign-in (ResetLockout, new PIN) gets past it.
            return State.Empty with { Hash = string.Empty, Salt = string.Empty };
        }
    }

    private void Save(State state) => SaveAsync(state).GetAwaiter().GetResult();

    private async Task SaveAsync(State state)
    {
        // Written beside the target and moved over it, so a failed write keeps the earlier record.
        var temp = _path + ".tmp";
        await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(state)).ConfigureAwait(false);
        File.Move(temp, _path, overwrite: true);
        lock (_sync) _state = state;
    }

    private sealed record State(string? Salt, string? Hash, int Iterations, int FailedAttempts, DateTimeOffset? LastFailureUtc)
    {
        public static State Empty { get; } = new(null, null, PinIterations, 0, null);
    }
}
