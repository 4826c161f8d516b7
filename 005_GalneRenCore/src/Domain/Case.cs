namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Fall (Hilfe für eine Familie). Personen, Termine, Maßnahmen und Dokumentation hängen über
/// ihre CaseId daran.
/// </summary>
public sealed class Case : EntityBase
{
    /// <summary>Kurzname des Falls, wie er in Listen erscheint.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string Alias { get; set; } = string.Empty;
    [Classified(DataSensitivity.Sensitive)]
    public string? FileNumber { get; set; }

    public HelpType HelpType { get; set; }
    /// <summary>Freitext, wenn <see cref="HelpType"/> = Other.</summary>
    public string? CustomHelpType { get; set; }
    public CaseStatus Status { get; set; }

    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    /// <summary>Bewilligungszeitraum laut Bescheid.</summary>
    public DateOnly? ApprovalPeriodStart { get; set; }
    public DateOnly? ApprovalPeriodEnd { get; set; }

    /// <summary>Bewilligte Minuten je <see cref="QuotaPeriod"/>; null = kein Kontingent.</summary>
    public int? ApprovedMinutes { get; set; }
    public QuotaPeriod QuotaPeriod { get; set; }

    /// <summary>Zuständiges Jugendamt bzw. Kostenträger.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? ResponsibleAuthority { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? CaseworkerName { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? CaseworkerContact { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string? Address { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? KeyInformation { get; set; }

    /// <summary>Akzentfarbe des Falls als #RRGGBB.</summary>
    public string ColorHex { get; set; } = string.Empty;
}
