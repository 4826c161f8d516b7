namespace GalneRen.Core.Services;

/// <summary>
/// Koaleszierender Ausführungs-Guard für eine eingehende Aktualisierung.
/// Anfragen, die eintreffen, während bereits ein Ziehen läuft, werden nicht
/// parallel ausgeführt, sondern als pending vorgemerkt und zusammengefasst.
/// Threadsicherheit obliegt dem Aufrufer (in der App unter dessen Lock).
/// </summary>
public sealed class CoalescingRefresh
{
    private bool _running;
    private bool _pending;

    /// <summary>Ob gerade ein Ziehen läuft.</summary>
    public bool IsRunning => _running;

    /// <summary>
    /// Versucht, ein Ziehen zu beginnen. Gibt <c>false</c> zurück, wenn schon
    /// eines läuft — die Anfrage wird dann als pending vorgemerkt (koalesziert).
    /// </summary>
    public bool TryBegin()
    {
        // A request during a run is not started but remembered; any number of such requests fold
        // into one follow-up run.
        if (_running)
        {
            _pending = true;
            return false;
        }
        _running = true;
        return true;
    }

    /// <summary>
    /// Schließt das aktuelle Ziehen ab. Gibt <c>true</c> zurück, wenn eine vorgemerkte
    /// Anfrage (pending) vorliegt — der Lauf bleibt dann aktiv und der Aufrufer soll
    /// erneut ziehen.
    /// </summary>
    public bool Complete()
    {
        // With a pending request the run stays active and the flag is cleared, so the caller pulls
        // once more and calls Complete again; only a run with nothing pending releases the guard.
        if (_pending)
        {
            _pending = false;
            return true;
        }
        _running = false;
        return false;
    }
}
