using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Leitet aus einem bisher maßnahmenlosen Fall seine erste Maßnahme ab.
/// </summary>
/// <remarks>
/// Eine Rechtsgrundlage wird nur dort eingetragen, wo sie eindeutig ist: SPFH ist §&#160;31.
/// </remarks>
public static class MeasureMigration
{
    /// <summary>Bezeichnung der Maßnahme, unter der ein Fall bis zur Maßnahmen-M2 geführt wurde.</summary>
    public static string NameForHelpType(HelpType helpType, string? customHelpType)
        => helpType switch
        {
            HelpType.SupervisedContact => "Begleiteter Umgang",
            HelpType.FamilySupport => "Sozialpädagogische Familienhilfe (SPFH)",
            HelpType.EducationalAssistance => "Erziehungsbeistandschaft",
            HelpType.FlexibleHelp => "Flexible Hilfe",
            HelpType.OutreachFamilyWork => "Aufsuchende Familienarbeit",
            HelpType.Counselling => "Beratung",
            HelpType.NetworkHelpPlanning => "Netzwerk-/Hilfeplanung",
            HelpType.Other => string.IsNullOrWhiteSpace(customHelpType) ? "Maßnahme" : customHelpType!,
            _ => "Maßnahme",
        };

    /// <summary>
    /// Der Status der Maßnahme folgt aus dem Fallstatus.
    /// </summary>
    public static MeasureStatus StatusForCase(CaseStatus status)
        => status switch
        {
            CaseStatus.Active => MeasureStatus.Active,
            CaseStatus.Completed => MeasureStatus.Ended,
            CaseStatus.Paused => MeasureStatus.Paused,
            _ => MeasureStatus.Planned,
        };

    /// <summary>
    /// Die einzige Maßnahme eines bis dahin maßnahmenlosen Falls.
    /// </summary>
    public static CaseMeasure BuildInitialMeasure(Case theCase)
    {
        // The case is taken as given; name, dates and status are copied from it without checks, so
        // an end date before the start date passes through unchanged.
        ArgumentNullException.ThrowIfNull(theCase);
        // SortOrder 0 puts this first measure at the head of the list; a legal basis is set only
        // for family support, every other help type gets null.
        return new CaseMeasure
        {
            CaseId = theCase.Id,
            Name = NameForHelpType(theCase.HelpType, theCase.CustomHelpType),
            Area = "Ambulante Jugendhilfe",
            LegalBasis = theCase.HelpType == HelpType.FamilySupport ? "§ 31 SGB VIII" : null,
            StartDate = theCase.StartDate,
            EndDate = theCase.EndDate,
            Status = StatusForCase(theCase.Status),
            SortOrder = 0,
        };
    }
}
