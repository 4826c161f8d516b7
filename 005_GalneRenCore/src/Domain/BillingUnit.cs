namespace GalneRen.Core.Domain;

/// <summary>How a rate's units are read off a day total.</summary>
public enum BillingUnit
{
    /// <summary>One unit per minute of the day's total.</summary>
    Minute,

    /// <summary>One unit per hour, fractions preserved:
    /// <c>TimeSpan.TotalHours × UnitsPerInvoiceUnit</c>.</summary>
    Hour,

    /// <summary>One unit per reported unit — the report's abstract measure.</summary>
    Unit,

    /// <summary>One unit per day regardless of duration.</summary>
    Session,

    /// <summary>One unit per kilometre of the day's travel log.</summary>
    Kilometer,

    /// <summary>One unit however long the day; the rate carries its own amount
    /// (a return trip over midnight — the day is not split, ADR-0109).</summary>
    Fixed,
}
