namespace GalneRen.Core.Services;

/// <summary>
/// How much of a case's approved time (Kontingent) is used in the evaluated window.
/// </summary>
public sealed record ContingentUsage(int UsedMinutes, int ApprovedMinutes)
{
    /// <summary>What is left; never below zero.</summary>
    public int RemainingMinutes => Math.Max(0, ApprovedMinutes - UsedMinutes);

    /// <summary>More used than approved.</summary>
    public bool IsOverBudget => UsedMinutes > ApprovedMinutes;
}
