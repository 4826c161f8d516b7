namespace GalneRen.Core.Abstractions;

/// <summary>
/// Reference to the current date and time. Being an interface instead of <see cref="DateTime.Now"/>
/// lets the scheduling service and the Analyse calculate deterministically in tests.
/// </summary>
public interface IClock
{
    /// <summary>
    /// Includes the offset, for instants; use Today where only the local calendar date matters.
    /// </summary>
    DateTimeOffset Now { get; }

    /// <summary>
    /// The calendar date at the moment of the call, kept separate so date logic needs no time
    /// arithmetic.
    /// </summary>
    DateOnly Today { get; }
}
