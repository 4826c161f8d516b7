/*
 * Lets background work and a maintenance operation exclude each other through one lock-guarded
 * counter and flag. Work enters with TryEnterWork and disposes the lease when done;
 * BeginMaintenanceAsync blocks new work at once, then waits until the in-flight count reaches zero
 * or the timeout passes.
 */
namespace GalneRen.Core.Services;

public sealed class LocalMaintenanceGate
{
    private readonly object _sync = new();
    private int _inFlight;
    private bool _maintenance;
    private TaskCompletionSource<bool>? _quiet;

    public bool MaintenanceActive { get { lock (_sync) return _maintenance; } }
    public int InFlight { get { lock (_sync) return _inFlight; } }

    public IDisposable? TryEnterWork()
    {
        lock (_sync)
        {
            // Returns null instead of waiting, so the caller skips its work while maintenance is
            // set or pending.
            if (_maintenance) return null;
            _inFlight++;
            return new WorkLease(this);
        }
    }

    public async Task<IDisposable> BeginMaintenanceAsync(
        TimeSpan timeout, CancellationToken ct = default)
    {
        Task<bool> quiet;
        lock (_sync)
        {
            if (_maintenance)
                throw new InvalidOperationException("A maintenance operation is already running.");
            // The flag is raised before waiting, so no new work can start while the running work
            // drains.
            _maintenance = true;
            if (_inFlight == 0) return new MaintenanceLease(this);
            _quiet ??= new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            quiet = _quiet.Task;
        }

        using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Cancelling ct also ends the delay, so cancellation takes the same failure path as a
        // timeout.
        var completed = await Task.WhenAny(quiet, Task.Delay(timeout, timer.Token)).ConfigureAwait(false);
        timer.Cancel();
        if (completed != quiet)
        {
            // Clears the flag so work can enter again; work already running is not interrupted.
            EndMaintenance();
            ct.ThrowIfCancellationRequested();
            throw new TimeoutException("Background work was still running; maintenance was not started.");
        }
        return new MaintenanceLease(this);
    }

    private void EndWork()
    {
        TaskCompletionSource<bool>? quiet = null;
        lock (_sync)
        {
            _inFlight--;
            // Only the decrement that reaches zero completes the waiter, and it does so outside
            // the lock.
            if (_inFlight == 0 && _quiet is not null) { quiet = _quiet; _quiet = null; }
        }
        quiet?.TrySetResult(true);
    }

    private void EndMaintenance() { lock (_sync) _maintenance = false; }

    private sealed class WorkLease : IDisposable
    {
        private LocalMaintenanceGate? _gate;
        private int _done;
        public WorkLease(LocalMaintenanceGate gate) => _gate = gate;
        public void Dispose()
        {
            // The exchange turns a second Dispose into a no-op, so each lease lowers the counter
            // once.
            if (Interlocked.Exchange(ref _done, 1) == 0) _gate!.EndWork();
        }
    }

    private sealed class MaintenanceLease : IDisposable
    {
        private LocalMaintenanceGate? _gate;
        private int _done;
        public MaintenanceLease(LocalMaintenanceGate gate) => _gate = gate;
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) _gate!.EndMaintenance();
        }
    }
}
