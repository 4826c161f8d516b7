namespace GalneRen.Core.Services;

/// <summary>Serialisiert die Anzeige eines exklusiven Termin-Hinweises über alle Auslöser hinweg.</summary>
public sealed class ExclusivePresentation<T> where T : class
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private T? _current;
    /// <summary>
    /// Holds at most one suspended item; it is cleared when that item is hidden, resumed or found
    /// no longer presented.
    /// </summary>
    private T? _suspended;

    public bool IsShowing => Volatile.Read(ref _current) is not null;
    public T? Current => Volatile.Read(ref _current);

    /// <summary>Prüft, ob genau diese Instanz als zurückgestellt markiert ist.</summary>
    public bool IsSuspended(T item) => item is not null
        && ReferenceEquals(Volatile.Read(ref _suspended), item);

    /// <summary>
    /// Markiert die aktuell angezeigte Instanz als zurückgestellt, sofern noch keine markiert ist,
    /// und gibt sie zurück; sonst <c>null</c>.
    /// </summary>
    public T? Suspend()
    {
        var current = Volatile.Read(ref _current);
        // The compare-exchange only sets the slot while it is empty, so a second Suspend returns
        // null until Resume clears the mark.
        return current is not null
            && Interlocked.CompareExchange(ref _suspended, current, null) is null
            ? current : null;
    }

    public bool Resume(T item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Clears the mark only when it points at exactly this instance; returns true only if that
        // instance is also still the current one.
        if (ReferenceEquals(Interlocked.CompareExchange(ref _suspended, null, item), item))
            return ReferenceEquals(Volatile.Read(ref _current), item);

        return false;
    }

    /// <summary>Kein zweiter Hinweis während einer laufenden Anzeige.</summary>
    public Task<bool> ShowAsync(Func<Task<T?>> present) => ShowAsync(present, null);

    /// <summary>
    /// Prüft vor der Anzeige, ob der bisherige Wert noch angezeigt wird: Ein nicht mehr angezeigter
    /// Wert wird freigegeben und blockiert den Slot nicht dauerhaft.
    /// </summary>
    public async Task<bool> ShowAsync(Func<Task<T?>> present, Func<T, bool>? stillPresented)
    {
        ArgumentNullException.ThrowIfNull(present);
        // Waiting on the gate puts concurrent ShowAsync and HideAsync calls in a queue instead of
        // rejecting them; ConfigureAwait(true) keeps present() on the caller's context, which the
        // UI may need.
        await _gate.WaitAsync().ConfigureAwait(true);
        try
        {
            var current = _current;
            // Without this check, an item closed from outside would occupy the slot forever and
            // block every later notice.
            if (current is not null && stillPresented is not null && !stillPresented(current))
            {
                Interlocked.CompareExchange(ref _suspended, null, current);
                Volatile.Write(ref _current, null);
            }

            if (_current is not null) return false;
            var shown = await present().ConfigureAwait(true);
            // If present returns null, the slot stays free and false is returned.
            Volatile.Write(ref _current, shown);
            return shown is not null;
        }
        finally { _gate.Release(); }
    }

    /// <summary>Schließt die aktuelle Anzeige und gibt den Slot erst danach frei.</summary>
    public async Task<bool> HideAsync(Func<T, Task> hide)
    {
        ArgumentNullException.ThrowIfNull(hide);
        await _gate.WaitAsync().ConfigureAwait(true);
        try
        {
            var current = _current;
            if (current is null) return false;
            // The slot is freed only after hide finishes; if hide throws, the item stays current.
            await hide(current).ConfigureAwait(true);
            Interlocked.CompareExchange(ref _suspended, null, current);
            Volatile.Write(ref _current, null);
            return true;
        }
        finally { _gate.Release(); }
    }
}
