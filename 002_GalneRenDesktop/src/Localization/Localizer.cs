using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace GalneRen.Desktop.Localization;

/// <summary>
/// Access to the in-code string table (DE/EN/ES/FR/TR/RU/PL) in the current language,
/// with detection of the system's preferred language.
/// </summary>
public sealed class Localizer : INotifyPropertyChanged
{
    public static Localizer Instance { get; } = new();

    /// <summary>
    /// Array order defines the language index used for lookups. DisplayNames must keep the same
    /// order.
    /// </summary>
    public static readonly string[] Codes = ["de", "en", "es", "fr", "tr", "ru", "pl"];
    public static readonly string[] DisplayNames = ["Deutsch", "English", "Español", "Français", "Türkçe", "Русский", "Polski"];

    /// <summary>
    /// Starts at 0, German, until SetLanguage is called.
    /// </summary>
    private int _index;
    public int LanguageIndex => _index;
    public string LanguageCode => Codes[_index];

    /// <summary>A stored supported code is kept; anything else resolves to the system's preferred language, falling back to German.</summary>
    public string Resolve(string? stored)
        => stored != null && Array.IndexOf(Codes, stored) >= 0 ? stored : SystemDefaultCode();

    public string this[string key] => Strings.Get(key, _index);

    /// <summary>Static convenience accessor used from view models (culture-aware bindings refresh on Tick).</summary>
    public static string T(string key) => Instance[key];

    /// <summary>
    /// An unknown code maps to index 0, so it shows German instead of throwing.
    /// </summary>
    public static int IndexOf(string code) => Math.Max(0, Array.IndexOf(Codes, code));

    public static string SystemDefaultCode()
    {
        // The first supported code in preference order wins. If none is supported the result is
        // German, not the system's first choice.
        foreach (var code in SystemPreferredCodes())
        {
            if (Array.IndexOf(Codes, code) >= 0) return code;
        }

        return "de";
    }

    private static IEnumerable<string> SystemPreferredCodes()
    {
        // On macOS .NET can still report its default en-US culture, while Finder/Safari
        // expose the user's first preferred language here. Prefer it when available.
        if (OperatingSystem.IsMacOS())
        {
            foreach (var code in MacPreferredLanguages()) yield return code;
        }

        // Fallback order: macOS preferences first, then the current UI culture, then the installed
        // UI culture.
        yield return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        yield return CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
    }

    private static List<string> MacPreferredLanguages()
    {
        var codes = new List<string>();

        try
        {
            var psi = new ProcessStartInfo("defaults", "read -g AppleLanguages")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };

            using var process = Process.Start(psi);
            if (process == null) return codes;

            var output = process.StandardOutput.ReadToEnd();
            // ReadToEnd has already consumed the output. The result of the timed wait is ignored.
            process.WaitForExit(2000);

            // Output such as ( "en-US", "de-DE" ) yields "en" then "de", keeping only the
            // two-letter language part.
            const string pattern = "\"?([a-zA-Z]{2})(?:[-_][A-Za-z]+)?\"?";
            foreach (Match match in Regex.Matches(output, pattern))
            {
                var code = match.Groups[1].Value.ToLowerInvariant();
                if (code.Length == 2) codes.Add(code);
            }
        }
        catch
        {
            // Keep the culture-info fallback if the platform command is unavailable.
        }

        return codes;
    }

    public int Tick { get; private set; }
    public event PropertyChangedEventHandler? PropertyChanged;

    public void SetLanguage(string code)
    {
        _index = IndexOf(code);

        // Make framework-formatted values (dates, weekday/month names, digits) follow
        // the chosen language while it is running.
        var culture = new CultureInfo(LanguageCode);
        // The defaults cover threads that have not set their own culture; the current properties
        // cover the calling thread.
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        // Bindings depend on Tick, so raising it refreshes every localized string.
        Tick++;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tick)));
    }
}
