using System.Text.RegularExpressions;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Recognises the kind of help in case-file text: by its legal basis (§ 31 SGB VIII …) or by the
/// words that name it (sozialpädagogische Familienhilfe, begleiteter Umgang …).
/// </summary>
public static partial class CaseImportHelpTypes
{
    private static readonly (string Key, HelpType Type)[] Keywords =
    [
        ("sozialpaedagogischefamilienhilfe", HelpType.FamilySupport),
        ("spfh", HelpType.FamilySupport),
        ("familienhilfe", HelpType.FamilySupport),
        ("begleiteterumgang", HelpType.SupervisedContact),
        ("umgangsbegleitung", HelpType.SupervisedContact),
        ("umgang", HelpType.SupervisedContact),
        ("erziehungsbeistand", HelpType.EducationalAssistance),
        ("erziehungsbeistandschaft", HelpType.EducationalAssistance),
        ("betreuungshelfer", HelpType.EducationalAssistance),
        ("aufsuchendefamilienarbeit", HelpType.OutreachFamilyWork),
        ("aufsuchendefamilientherapie", HelpType.OutreachFamilyWork),
        ("erziehungsberatung", HelpType.Counselling),
        ("beratung", HelpType.Counselling),
        ("schulbegleitung", HelpType.SchoolAccompaniment),
        ("schulassistenz", HelpType.SchoolAccompaniment),
        ("integrationshilfe", HelpType.SchoolAccompaniment),
        ("flexiblehilfe", HelpType.FlexibleHelp),
        ("netzwerk", HelpType.NetworkHelpPlanning),
        ("hilfeplanung", HelpType.NetworkHelpPlanning),
    ];

    private static readonly (string Paragraph, HelpType Type)[] Paragraphs =
    [
        ("31", HelpType.FamilySupport),
        ("18", HelpType.SupervisedContact),
        ("30", HelpType.EducationalAssistance),
        ("28", HelpType.Counselling),
        ("35a", HelpType.SchoolAccompaniment),
        ("27", HelpType.FlexibleHelp),
    ];

    /// <summary>The help type the text names, by legal basis first and then by words; null if none.</summary>
    public static HelpType? Detect(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        foreach (Match m in ParagraphNumber().Matches(text))
        {
            var number = m.Groups[1].Value.ToLowerInvariant();
            foreach (var (paragraph, type) in Paragraphs)
                if (number == paragraph) return type;
        }
        var key = CaseImportText.Key(text);
        foreach (var (word, type) in Keywords)
            if (key.Contains(word, StringComparison.Ordinal)) return type;
        return null;
    }

    /// <summary>
    /// The help type for a name: the enum name, its display label, or what <see cref="Detect"/>
    /// finds in it; null when nothing fits.
    /// </summary>
    public static HelpType? FromName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        var key = CaseImportText.Key(name);
        foreach (var type in Enum.GetValues<HelpType>())
        {
            if (key == CaseImportText.Key(type.ToString()) || key == CaseImportText.Key(CoreStrings.Get("Help_" + type)))
                return type;
        }
        return Detect(name);
    }

    /// <summary>The legal basis quoted in the text, e.g. "§ 31 SGB VIII"; null if there is none.</summary>
    public static string? ExtractLegalBasis(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var m = LegalBasis().Match(text);
        if (!m.Success) return null;
        var basis = CaseImportText.SingleLine(m.Value).Replace("§§", "§§ ").Replace("§", "§ ").Replace("§  ", "§ ").Replace("§ § ", "§§ ");
        basis = CaseImportText.SingleLine(basis);
        return basis.Contains("SGB", StringComparison.OrdinalIgnoreCase) ? basis : basis + " SGB VIII";
    }

    [GeneratedRegex(@"§+\s*(\d+\s*[a-z]?)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ParagraphNumber();

    [GeneratedRegex(@"§{1,2}\s*\d+\s*[a-z]?(?:\s*(?:,|und|i\.\s*V\.\s*m\.)\s*\d+\s*[a-z]?)*(?:\s*(?:Abs\.|Absatz)\s*\d+)?(?:\s*(?:S\.|Satz)\s*\d+)?(?:\s*SGB\s*[IVX]+)?", RegexOptions.IgnoreCase)]
    private static partial Regex LegalBasis();
}
