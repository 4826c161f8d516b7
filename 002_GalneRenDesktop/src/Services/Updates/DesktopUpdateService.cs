/*
 * Runs the periodic update check and exposes its outcome. All persistent state lives in
 * UpdateStateStore and is reloaded on each read rather than cached. Start launches one background
 * loop that waits StartupDelay and then repeatedly asks UpdateSchedule how long until the next
 * check is due. CheckNowAsync serves both that loop and direct callers. A one-permit semaphore
 * serializes it, it records attempt and success times, and it raises OfferChanged. Dispose cancels
 * the loop.
 */
namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// Core desktop-update service — the single shared instance both the tray loop
/// and the UI banner consume: checks after <see cref="DesktopUpdateOptions.StartupDelay"/>, then
/// whenever the schedule says a check is due, with checks serialized within the process.
/// </summary>
public sealed class DesktopUpdateService : IDisposable
{
    private readonly DesktopUpdateOptions _options;
    private readonly UpdateStateStore _store;
    private readonly UpdateChecker _checker;
    private readonly UpdateDownloader _downloader;
    private readonly Func<string?> _serverBaseUrl;
    private readonly Func<string?> _target;
    private readonly TimeProvider _time;
    /// <summary>
    /// 0 until Start runs, then 1; it is only changed through Interlocked so that concurrent Start
    /// calls agree.
    /// </summary>
    private int _started;
    private readonly SemaphoreSlim _checkGate = new(1, 1);
    private readonly CancellationTokenSource _stop = new();

    public DesktopUpdateService(
        DesktopUpdateOptions options,
        UpdateStateStore store,
        UpdateChecker checker,
        UpdateDownloader downloader,
        IUpdateInstallerLauncher launcher,
        Func<string?> serverBaseUrl,
        Func<string?> target,
        TimeProvider? time = null)
    {
        _options = options;
        _store = store;
        _checker = checker;
        _downloader = downloader;
        Launcher = launcher;
        _serverBaseUrl = serverBaseUrl;
        _target = target;
        _time = time ?? TimeProvider.System;
    }

    public event Action? OfferChanged;
    public IUpdateInstallerLauncher Launcher { get; }

    /// <summary>
    /// The target delegate is invoked on every read, so no result is cached here.
    /// </summary>
    public bool IsSupported => _target() is not null;
    public UpdateOffer? CurrentOffer
    {
        get
        {
            var state = _store.Load();
            // State is reloaded on each get, so dismissals and saves show up immediately; the
            // result is null whenever the schedule says not to offer.
            return UpdateSchedule.ShouldOffer(state, _options) ? state.Offer : null;
        }
    }

    public void Start()
    {
        // Only the first call starts the loop; later calls return without effect.
        if (Interlocked.Exchange(ref _started, 1) == 1)
            return;

        // Fire-and-forget: RunAsync catches its own exceptions, so nothing awaits this task.
        _ = Task.Run(() => RunAsync(_stop.Token));
    }

    private async Task RunAsync(CancellationToken ct)
    {
        try
        {
            await Task.Delay(_options.StartupDelay, _time, ct);

            while (!ct.IsCancellationRequested)
            {
                var delay = UpdateSchedule.DelayUntilNextCheck(_store.Load(), _time.GetUtcNow(), _options);
                if (delay > TimeSpan.Zero)
                {
                    // Waits are capped at one hour and the state is then re-read, so a check saved
                    // in between moves the schedule; for example, a 12-hour delay becomes up to
                    // twelve 1-hour sleeps.
                    await Task.Delay(delay < TimeSpan.FromHours(1) ? delay : TimeSpan.FromHours(1), _time, ct);
                    continue;
                }

                // After the check saves new times, the next pass recomputes the delay from them.
                await CheckNowAsync(ct);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, "Updates.Loop"); }
    }

    public async Task<UpdateCheckResult> CheckNowAsync(CancellationToken ct = default)
    {
        await _checkGate.WaitAsync(ct);
        try
        {
            // Captured before the check so a change in the visible offer can be detected
            // afterwards.
            var previousOffer = CurrentOffer;
            var target = _target();
            // Without a target the checker is not contacted and NoUpdate is used, but the attempt
            // time is still saved.
            var result = target is null
                ? UpdateCheckResult.NoUpdate
                : await _checker.CheckAsync(target, _serverBaseUrl(), ct);
            var now = _time.GetUtcNow();
            var state = _store.Load() with { LastAttemptAt = now };
            // On failure the stored offer and success time are kept. On success the offer is
            // replaced, even if the new one is null.
            if (result.Succeeded)
                state = state with { LastSuccessAt = now, Offer = result.Offer };
            _store.Save(state);

            // Listeners are notified when the visible offer changed or whenever a check succeeded.
            if (previousOffer != CurrentOffer || result.Succeeded)
                OfferChanged?.Invoke();
            return result;
        }
        finally
        {
            // Released in finally so that a failed or cancelled check does not block later ones.
            _checkGate.Release();
        }
    }

    public void Dismiss()
    {
        var state = _store.Load();
        // With no stored offer there is nothing to dismiss, so no event is raised.
        if (state.Offer is not { } offer)
            return;

        // Stores the dismissed build and time; whether the offer stays hidden is decided by
        // UpdateSchedule.ShouldOffer.
        _store.Save(state with
        {
            DismissedBuild = offer.Build,
            DismissedAt = _time.GetUtcNow()
        });
        OfferChanged?.Invoke();
    }

    public bool CanInstall => _downloader.CanVerify;

    public Task<UpdateDownloadResult> DownloadAsync(
        UpdateOffer offer, IProgress<double>? progress, CancellationToken ct) =>
        _downloader.DownloadAsync(offer, progress, ct);

    /// <summary>
    /// The app may prepare files and settings first; it must NOT quit merely because a package is
    /// verified. The caller launches only after its own synchronous pre-launch work succeeds.
    /// </summary>
    public Task<string> VerifiedDigestBeforeLaunchAsync(UpdateDownloadResult download, CancellationToken ct) =>
        _downloader.VerifiedDigestBeforeLaunchAsync(download, ct);

    public void Dispose()
    {
        // Cancelling first ends any pending delay in the loop before the token source and
        // semaphore are disposed.
        _stop.Cancel();
        _stop.Dispose();
        _checkGate.Dispose();
    }
}
