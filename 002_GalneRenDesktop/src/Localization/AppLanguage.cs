namespace GalneRen.Desktop.Localization;

/// <summary>
/// Language indices of the string table, in the order of <see cref="Localizer.Codes"/>.
/// </summary>
internal static class AppLanguage
{
    public const int Turkish = 4;
}
