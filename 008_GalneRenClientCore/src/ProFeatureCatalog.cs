using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// The tiered-features catalogue: every paywallable capability, the highlights shown
/// first on the paywall, and the single place that maps a capability to an entitlement.
/// </summary>
public static class ProFeatureCatalog
{
    /// <summary>All Pro capabilities, in paywall order.</summary>
    public static readonly IReadOnlyList<ProFeature> PaywallOrder =
    [
        ProFeature.ReportAssistant, ProFeature.AiAssistant, ProFeature.DictationStructuring,
        ProFeature.EInvoice, ProFeature.PracticeDashboard, ProFeature.FamilyMap,
        ProFeature.EasyLanguage, ProFeature.CaseVignette, ProFeature.TextSnippets,
        ProFeature.PdfForms, ProFeature.PeriodReports, ProFeature.AdvancedExport,
        ProFeature.RateAgreements, ProFeature.TimeExports, ProFeature.DeadlineNotifications,
        ProFeature.UnlimitedBackups, ProFeature.ContactCards, ProFeature.ClientScheduling,
    ];

    /// <summary>Capabilities highlighted on the paywall.</summary>
    public static readonly IReadOnlyList<ProFeature> Highlights =
    [
        ProFeature.ReportAssistant, ProFeature.AiAssistant, ProFeature.EInvoice,
        ProFeature.PracticeDashboard, ProFeature.FamilyMap, ProFeature.UnlimitedBackups,
    ];

    /// <summary>The paywall capabilities that are not highlighted, in paywall order.</summary>
    public static IReadOnlyList<ProFeature> Remaining =>
        PaywallOrder.Where(f => !Highlights.Contains(f)).ToList();

    /// <summary>
    /// Maps a capability to the entitlement that unlocks it. The AI capabilities ride
    /// the <see cref="LicenseFeature.AiAssistant"/> gate; the rest are Pro.
    /// </summary>
    public static LicenseFeature RequiredFeature(ProFeature feature) => feature switch
    {
        ProFeature.ReportAssistant or ProFeature.DictationStructuring => LicenseFeature.AiAssistant,
        _ => LicenseFeature.Pro,
    };

    /// <summary>
    /// Callers ask by capability, never by entitlement, so the mapping in RequiredFeature stays the
    /// only place to change.
    /// </summary>
    public static bool IsEnabled(IFeatureGate gate, ProFeature feature)
    {
        ArgumentNullException.ThrowIfNull(gate);
        return gate.IsEnabled(RequiredFeature(feature));
    }

    /// <summary>
    /// Resource keys embed the enum name, so renaming a ProFeature member breaks its localized
    /// strings.
    /// </summary>
    public static string TitleKey(ProFeature feature) => $"Pro_{feature}_Title";
    public static string BodyKey(ProFeature feature) => $"Pro_{feature}_Body";
    public static string BenefitsKey(ProFeature feature) => $"Pro_{feature}_Benefits";
}
