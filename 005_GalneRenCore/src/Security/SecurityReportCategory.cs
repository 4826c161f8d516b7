namespace GalneRen.Core.Security;

/// <summary>What the report is about (§55 Kategorie) — distinct from the severity:
/// e.g. a privacy report can be low severity, a missing backup is an operational
/// finding rather than a vulnerability.</summary>
public enum SecurityReportCategory
{
    /// <summary>
    /// Values are explicit so stored reports keep their category if members are reordered; Other
    /// stays a catch-all.
    /// </summary>
    Vulnerability = 0,

    SuspectedIncident = 1,

    PrivacyConcern = 2,

    Other = 3,
}
