/*
 * Lists the eighteen Pro features, AiAssistant through DeadlineNotifications; with no explicit
 * values, each member takes its position, 0 to 17.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public enum ProFeature
{
    AiAssistant,
    ReportAssistant,
    DictationStructuring,
    EasyLanguage,
    FamilyMap,
    CaseVignette,
    TextSnippets,
    AdvancedExport,
    PdfForms,
    PeriodReports,
    RateAgreements,
    TimeExports,
    EInvoice,
    PracticeDashboard,
    ContactCards,
    ClientScheduling,
    UnlimitedBackups,
    DeadlineNotifications
}
