using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CaseDetailViewModel : ViewModelBase
{
    /// <summary>Anzeigetitel einer Dokumentation: eigener Titel, sonst der lokalisierte Dokumenttyp.</summary>
    internal static string DocumentationTitle(Documentation d)
    {
        // Whitespace-only titles count as missing and fall back to the type.
        if (!string.IsNullOrWhiteSpace(d.Title)) return d.Title;
        // Key is "DocType_" followed by Type's string form.
        return Localizer.T($"DocType_{d.Type}");
    }
}
