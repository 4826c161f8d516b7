using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>Pure rounding and unit/amount math for billing evidence (MEDIUM billing). No I/O, no clock, no entities touched.</summary>
public static class BillingCalculator
{
    /// <summary>
    /// Rounds <paramref name="minutes"/> according to <paramref name="rule"/> and <paramref name="incrementMinutes"/>.
    /// <see cref="RoundingRuleKind.Exact"/> or a non-positive increment returns the input unchanged.
    /// </summary>
    public static int RoundMinutes(int minutes, RoundingRuleKind rule, int incrementMinutes)
    {
        // Negative increments pass through unchanged here too, which avoids dividing by zero.
        if (rule == RoundingRuleKind.Exact || incrementMinutes <= 0)
        {
            return minutes;
        }

        // The division is done in decimal so the ratio is exact before rounding. Example: 50
        // minutes with a 15-minute increment gives 3.33..., so up is 60, down is 45 and nearest is
        // 45.
        decimal ratio = (decimal)minutes / incrementMinutes;
        decimal rounded = rule switch
        {
            RoundingRuleKind.RoundUpToIncrement => Math.Ceiling(ratio),
            RoundingRuleKind.RoundDownToIncrement => Math.Floor(ratio),
            RoundingRuleKind.RoundNearestIncrement => Math.Round(ratio, MidpointRounding.AwayFromZero),
            _ => ratio,
        };
        // The cast truncates, but the rounded ratio is already whole for the three named rules.
        return (int)(rounded * incrementMinutes);
    }

    /// <summary>
    /// Computes billable units: <paramref name="unit"/> drives the base amount (<see cref="BillingUnit.Minute"/>/<see cref="BillingUnit.Hour"/>
    /// → rounded <paramref name="durationMinutes"/> (minutes or hours); <see cref="BillingUnit.Kilometer"/> → <paramref name="kilometers"/>;
    /// every other unit → 1) and is then clamped to any <paramref name="minUnits"/>/<paramref name="maxUnits"/> that are set.
    /// </summary>
    public static decimal ComputeUnits(
        BillingUnit unit,
        int durationMinutes,
        decimal kilometers,
        RoundingRuleKind rule,
        int incrementMinutes,
        decimal? minUnits,
        decimal? maxUnits)
    {
        int roundedMinutes = RoundMinutes(durationMinutes, rule, incrementMinutes);

        decimal units = unit switch
        {
            BillingUnit.Minute => roundedMinutes,
            BillingUnit.Hour => roundedMinutes / 60m,
            BillingUnit.Kilometer => kilometers,
            BillingUnit.Unit or BillingUnit.Session or BillingUnit.Fixed => 1m,
            _ => 1m,
        };

        // The minimum is applied first and the maximum last, so if min is greater than max the
        // result is max.
        if (minUnits is { } min && units < min)
        {
            units = min;
        }
        if (maxUnits is { } max && units > max)
        {
            units = max;
        }

        return units;
    }

    /// <summary>
    /// Amount = <paramref name="units"/> × <paramref name="unitPrice"/>; null when <paramref name="unitPrice"/> is null.
    /// Evidence claim-value only — not an invoice figure, no tax.
    /// </summary>
    public static decimal? ComputeAmount(decimal units, decimal? unitPrice) =>
        unitPrice is { } price ? units * price : null;
}
