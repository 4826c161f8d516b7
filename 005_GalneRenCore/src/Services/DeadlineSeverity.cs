namespace GalneRen.Core.Services;

/// <summary>
/// How loudly an item presses. Ordered by members so UI and sorting use the same meaning (§11.1).
/// </summary>
public enum DeadlineSeverity
{
    /// <summary>
    /// Info is lowest; sorting and comparisons rely on Info &lt; Warning &lt; Critical, so keep
    /// this order.
    /// </summary>
    Info,

    /// <summary><c>≥ YellowPercent</c> of a monthly quota, or the ai.calendar.deadlines.warning.md message.</summary>
    Warning,

    /// <summary><c>≥ OrangePercent</c> of a monthly quota.</summary>
    Critical,
}
