/*
 * TryEnter atomically claims a shared flag only when it is clear; Exit clears it so the next
 * caller can enter.
 */
namespace GalneRen.Core.Services;

public sealed class SingleFlightGate
{
    private int _active;

    public bool IsActive => Volatile.Read(ref _active) == 1;

    public bool TryEnter()
    {
        return Interlocked.CompareExchange(ref _active, 1, 0) == 0;
    }

    public void Exit()
    {
        Volatile.Write(ref _active, 0);
    }
}
