using GalneRen.Core.Abstractions;

namespace GalneRen.Infrastructure.Time;

/// <summary>
/// Zeitquelle auf Basis von <see cref="DateTime.Now"/> (System-Lokalzeit).
/// Alle fachlichen Zeitpunkte sollen über <see cref="IClock"/> laufen, damit sie
/// testbar bleiben.
/// </summary>
public sealed class SystemClock : IClock
{
    public DateTimeOffset Now => DateTimeOffset.Now;

    /// <summary>
    /// The local calendar date, read from the same local clock as Now.
    /// </summary>
    public DateOnly Today => DateOnly.FromDateTime(DateTime.Now);
}
