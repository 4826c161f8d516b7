namespace GalneRen.Licensing.Contracts;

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
        _ => feature.ToString().ToLowerInvariant()
    };
}
