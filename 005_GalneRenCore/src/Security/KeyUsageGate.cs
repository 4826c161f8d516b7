namespace GalneRen.Core.Security;

/// <summary>
/// Gate between code that uses cryptographic key material for writes and a key change, so a key
/// cannot be changed while a ciphertext is still being written.
/// </summary>
/// <remarks>
/// <para>
/// Every write takes a write lease via <see cref="BeginWriteAsync" />; leases run concurrently and are
/// counted as in-flight writes. A key change takes the exclusive side via
/// <see cref="BeginExclusiveAsync" />: it waits until every in-flight write has finished and, while it
/// is held, new write leases wait behind it.
/// </para>
/// <para>
/// A write lease taken inside another write lease of the same activation context (tracked via
/// <see cref="AsyncLocal{T}" />) joins the outer one instead of acquiring again. The writes count ends
/// once the outer lease and all joined leases are disposed.
/// </para>
/// </remarks>
public sealed class KeyUsageGate
{
    private readonly SemaphoreSlim _exclusive = new(1, 1);
    private readonly object _sync = new();
    private readonly AsyncLocal<Holder?> _depth = new();

    private int _inFlight;
    private TaskCompletionSource<bool>? _quiet;

    /// <summary>Write leases currently active, for tests and diagnostics.</summary>
    public int InFlightWrites
    {
        get { lock (_sync) return _inFlight; }
    }

    /// <summary>
    /// Takes the shared (write) side of the gate as part of the current activation context. Dispose
    /// the result to release it. Joins an enclosing write lease of the same flow instead of acquiring
    /// again.
    /// </summary>
    public Task<IDisposable> BeginWriteAsync(CancellationToken ct = default)
    {
        var holder = _depth.Value;
        // Joins only while the outer lease of this flow is counted and still open; otherwise a
        // fresh outer lease is acquired.
        if (holder is not null && holder.TryEnterNested())
            return Task.FromResult<IDisposable>(new Lease(this, holder, outer: false));

        var outerHolder = new Holder();
        // Set synchronously before any await so the value flows to work started inside this write,
        // letting nested calls find it.
        _depth.Value = outerHolder;
        return AcquireWriteAsync(outerHolder, ct);
    }

    private async Task<IDisposable> AcquireWriteAsync(Holder holder, CancellationToken ct)
    {
        try
        {
            // Waiting here puts new writes behind an exclusive lease that is held or waiting.
            await _exclusive.WaitAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            // Marking the holder abandoned stops nested calls from joining a lease that was never
            // counted.
            holder.Abandon();
            throw;
        }

        // The exclusive permit is only passed through, so new writes queue behind a held or waiting
        // exclusive lease but do not block each other.
        try
        {
            lock (_sync)
                _inFlight++;
        }
        finally
        {
            // Released at once after counting, so writes never hold the exclusive permit and run
            // side by side.
            _exclusive.Release();
        }

        holder.Permit();
        return new Lease(this, holder, outer: true);
    }

    /// <summary>
    /// Takes the exclusive side (for key rotation): waits until every write lease has finished, then
    /// returns a lease that keeps every new write blocked until it is disposed.
    /// </summary>
    /// <exception cref="TimeoutException">In-flight writes did not finish within <paramref name="timeout" />.</exception>
    /// <exception cref="OperationCanceledException"><paramref name="ct" /> was cancelled while waiting.</exception>
    public async Task<IDisposable> BeginExclusiveAsync(TimeSpan timeout, CancellationToken ct = default)
    {
        // The permit is taken first, so no new write can be counted while this waits for the count
        // to reach zero.
        await _exclusive.WaitAsync(ct).ConfigureAwait(false);
        var owned = true;
        try
        {
            Task quiet;
            lock (_sync)
            {
                if (_inFlight == 0)
                {
                    owned = false;
                    return new ExclusiveLease(this);
                }

                // Reused by several waiters; it is completed and cleared when the count next
                // reaches zero.
                _quiet ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                quiet = _quiet.Task;
            }

            using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var delay = Task.Delay(timeout, timer.Token);
            var finished = await Task.WhenAny(quiet, delay).ConfigureAwait(false);
            timer.Cancel();
            // Caller cancellation wins over both completion and timeout; in both failure cases the
            // finally block gives the permit back.
            ct.ThrowIfCancellationRequested();
            if (!ReferenceEquals(finished, quiet))
                throw new TimeoutException("Encryption writes were still running; the key was not changed.");

            owned = false;
            return new ExclusiveLease(this);
        }
        finally
        {
            // Only released on failure; on success the ExclusiveLease owns the permit until
            // disposed.
            if (owned)
                _exclusive.Release();
        }
    }

    private void EndWrite()
    {
        TaskCompletionSource<bool>? completed = null;
        lock (_sync)
        {
            _inFlight--;
            // Only the call that brings the count to zero completes the waiter; completion runs
            // outside the lock.
            if (_inFlight == 0 && _quiet is not null)
            {
                completed = _quiet;
                _quiet = null;
            }
        }

        completed?.TrySetResult(true);
    }

    private sealed class Holder
    {
        private readonly object _sync = new();
        private bool _permission; // the outer lease has been counted as an in-flight write
        private bool _outerOpen = true;
        private bool _abandoned;
        private bool _ended;
        private int _nested;

        internal bool TryEnterNested()
        {
            lock (_sync)
            {
                if (!_permission || !_outerOpen || _abandoned || _ended) return false;
                _nested++;
                return true;
            }
        }

        internal void Permit()
        {
            lock (_sync)
                _permission = true;
        }

        internal void Abandon()
        {
            lock (_sync)
            {
                _abandoned = true;
                _outerOpen = false;
            }
        }

        internal bool Release(bool outer)
        {
            lock (_sync)
            {
                if (outer) _outerOpen = false;
                else _nested--;

                // The write is ended only once the outer lease and every joined lease are
                // released, and only once per holder.
                if (_ended || _abandoned || _outerOpen || _nested > 0)
                    return false;

                _ended = true;
                return true;
            }
        }
    }

    private sealed class Lease : IDisposable
    {
        private readonly KeyUsageGate _gate;
        private readonly Holder _holder;
        private readonly bool _outer;
        private int _done;

        public Lease(KeyUsageGate gate, Holder holder, bool outer)
        {
            _gate = gate;
            _holder = holder;
            _outer = outer;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) != 0) return;
            if (_holder.Release(_outer))
                _gate.EndWrite();
        }
    }

    private sealed class ExclusiveLease : IDisposable
    {
        private readonly KeyUsageGate _gate;
        private int _done;

        public ExclusiveLease(KeyUsageGate gate) => _gate = gate;

        public void Dispose()
        {
            // Repeated Dispose releases the exclusive permit only once.
            if (Interlocked.Exchange(ref _done, 1) == 0)
                _gate._exclusive.Release();
        }
    }
}
