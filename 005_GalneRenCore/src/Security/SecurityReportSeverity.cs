namespace GalneRen.Core.Security;

/// <summary>How serious the reporter judges the finding (§55 "Empfundene Schwere").
/// This is the reporter's own assessment — the team assesses again once the report
/// is in front of them, and the two are deliberately not reconciled.</summary>
public enum SecurityReportSeverity
{
    /// <summary>
    /// Members rise in seriousness, so comparisons like severity &gt;= High follow the declared
    /// order.
    /// </summary>
    Low = 0,

    Medium = 1,

    High = 2,

    Critical = 3,
}
