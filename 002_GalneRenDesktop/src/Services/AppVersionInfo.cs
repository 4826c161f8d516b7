using System.Reflection;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Ehrliche Kennzeichnung des laufenden Builds: menschenlesbares Versionskennzeichen
/// und maschinenverwertbarer Versionscode.
/// </summary>
public static class AppVersionInfo
{
    /// <summary>Menschenlesbares Versionskennzeichen, z. B. <c>1.1.0</c>.</summary>
    public static string VersionName { get; } = ReadVersionName();

    /// <summary>Maschinenverwertbarer Versionscode, z. B. die Build-Nummer.</summary>
    public static string VersionCode { get; } = ReadVersionCode();

    /// <summary>Anzeigeform für Einstellungen und Rückmeldungen, z. B. <c>1.1.0 (2)</c>.</summary>
    public static string Display => $"{VersionName} ({VersionCode})";

    private static string ReadVersionName()
    {
        // This is empty when the assembly has no informational version attribute.
        var informational = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
        var plus = informational.Split('+', 2);
        // The name is the text before the first '+'. "1.2.3+45.abc" gives "1.2.3", and an empty
        // value gives "1.1.0".
        return plus.Length > 0 && plus[0].Length > 0 ? plus[0] : "1.1.0";
    }

    private static string ReadVersionCode()
    {
        var informational = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
        var plus = informational.Split('+', 2);
        // The code is the part after '+' up to its first '.'. "1.2.3+45.abc" gives "45", and no
        // '+' gives "0".
        var build = plus.Length > 1 ? plus[1].Split('.', 2)[0] : string.Empty;
        return build.Length > 0 ? build : "0";
    }
}
