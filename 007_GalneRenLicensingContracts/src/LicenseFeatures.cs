namespace GalneRen.Licensing.Contracts;

// Repeats LicenseFeature, built from Enums.cs.
#if false
/// <summary>
/// Lizenzrelevante Funktionen.
/// </summary>
public enum LicenseFeature
{
    Professional,
    ServerSync,
    LocalAi,
    AdvancedExport,
    /// <summary>
    /// Add a matching constant and switch case for any new member. Otherwise ToWireName falls back
    /// to lowercasing, so a member named LocalSync would go out as "localsync", not "local_sync".
    /// </summary>
    OrganizationMember
}
#endif

/// <summary>
/// Stabile Drahtnamen der lizenzrelevanten Funktionen.
/// </summary>
public static class LicenseFeatureNames
{
    /// <summary>
    /// These strings are the names sent over the wire, so changing one changes what the other side
    /// receives, even if the enum member keeps its name.
    /// </summary>
    public const string Professional = "professional";
    public const string ServerSync = "server_sync";
    public const string LocalAi = "local_ai";
    public const string AdvancedExport = "advanced_export";
    public const string OrganizationMember = "organization_member";
    public const string AiAssistant = "ai_assistant";
    public const string AiChat = "ai_chat";
    public const string Pro = "pro";
    public const string Scheduling = "scheduling";
    public const string Templates = "templates";
    public const string TextSnippetsPro = "text_snippets_pro";
    public const string OwnChecker = "own_checker";
    public const string Registration = "registration";
    public const string DocumentationRateAgreements = "documentation_rate_agreements";
    public const string ManagedConfidentiality = "managed_confidentiality";
    public const string PremiumSelfKnowledge = "premium_self_knowledge";
    public const string AdvancedInsights = "advanced_insights";
    public const string ActiveBehaviorTraining = "active_behavior_training";
    public const string MultipleProfiles = "multiple_profiles";

    /// <summary>
    /// Liefert den Drahtnamen einer Funktion.
    /// Nicht aufgefuehrte Werte werden kleingeschrieben ausgegeben.
    /// </summary>
    public static string ToWireName(LicenseFeature feature) => feature switch
    {
        LicenseFeature.Professional => Professional,
        LicenseFeature.ServerSync => ServerSync,
        LicenseFeature.LocalAi => LocalAi,
        LicenseFeature.AdvancedExport => AdvancedExport,
        LicenseFeature.OrganizationMember => OrganizationMember,
        LicenseFeature.AiAssistant => AiAssistant,
        LicenseFeature.AiChat => AiChat,
        LicenseFeature.Pro => Pro,
        LicenseFeature.Scheduling => Scheduling,
        LicenseFeature.Templates => Templates,
        LicenseFeature.TextSnippetsPro => TextSnippetsPro,
        LicenseFeature.OwnChecker => OwnChecker,
        LicenseFeature.Registration => Registration,
        LicenseFeature.DocumentationRateAgreements => DocumentationRateAgreements,
        LicenseFeature.ManagedConfidentiality => ManagedConfidentiality,
        LicenseFeature.PremiumSelfKnowledge => PremiumSelfKnowledge,
        LicenseFeature.AdvancedInsights => AdvancedInsights,
        LicenseFeature.ActiveBehaviorTraining => ActiveBehaviorTraining,
        LicenseFeature.MultipleProfiles => MultipleProfiles,
        _ => feature.ToString().ToLowerInvariant()
    };
}
