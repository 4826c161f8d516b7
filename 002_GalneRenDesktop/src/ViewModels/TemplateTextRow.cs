/*
 * Wraps a `TemplateText` for list display. Localized labels come from `Strings.Get`, using a key
 * prefix plus the enum's integer value and the current language index. `ScopeLabel` and
 * `CategoryLabel` feed the combined `Meta` line. The optional owner supplies the hide toggle
 * command, and the caller may pass a disambiguated title and a duplicate flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using System.Windows.Input;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Listen-Zeile mit Scope-Label (lokalisierter Meta-Text). <paramref name="displayTitle"/> ist der Titel inklusive
/// Zuständigkeits-/Namensraum-Disambiguierung, <paramref name="duplicate"/> markiert persönliche Duplikate.</summary>
public sealed class TemplateTextRow(TemplateText model, TemplateTextsViewModel? owner = null, string? displayTitle = null, bool duplicate = false)
    : ObservableObject
{
    private readonly TemplateTextsViewModel? _owner = owner;
    private readonly string? _displayTitle = displayTitle;
    private readonly bool _duplicate = duplicate;

    public TemplateText Model { get; } = model;

    /// <summary>
    /// Null when the row has no owner, as for rows built by the picker.
    /// </summary>
    public ICommand? ToggleRowHiddenCommand => _owner?.ToggleHiddenCommand;

    /// <summary>
    /// A blank model title always shows the untitled label, even if a display title was passed;
    /// otherwise the display title is preferred.
    /// </summary>
    public string Title => string.IsNullOrWhiteSpace(Model.Title) ? Localizer.T("TplUntitled") : _displayTitle ?? Model.Title;

    public string CategoryLabel => Strings.Get("TmplCat_" + ((int)Model.Category), Localizer.Instance.LanguageIndex);

    public string ScopeLabel => Strings.Get("TmplScope_" + ((int)Model.Scope), Localizer.Instance.LanguageIndex);

    /// <summary>Scope · Kategorie · Gruppe · Hinweise (verborgen/inaktiv/Duplikat) als Meta-Zeile.</summary>
    public string Meta
    {
        get
        {
            // Example: a hidden personal template in group "Briefe" yields scope · category ·
            // Briefe · hidden tag.
            var parts = new List<string> { ScopeLabel, CategoryLabel };
            if (!string.IsNullOrWhiteSpace(Model.Group))
            {
                parts.Add(Model.Group!);
            }
            if (Model.Hidden)
            {
                parts.Add(Localizer.T("Tmpl_HiddenTag"));
            }
            if (!Model.IsActive)
            {
                parts.Add(Localizer.T("Tmpl_InactiveTag"));
            }
            // The duplicate tag is shown only for personal templates, even if the flag is set on
            // another scope.
            if (_duplicate && Model.Scope == TemplateScope.Personal)
            {
                parts.Add(Localizer.T("Tmpl_DuplicateTag"));
            }
            return string.Join(" · ", parts);
        }
    }

    /// <summary>Stern-Glyph für den Personal-Picker (★/☆ — vorher ✦/✧, vom Font nicht dargestellt).</summary>
    public string FavoriteGlyph => Model.IsFavorite ? "★" : "☆";

    /// <summary>
    /// Uses the same key as `ScopeLabel`, so the picker's title disambiguation matches the scope
    /// text shown in rows.
    /// </summary>
    public static string ScopeName(TemplateScope scope) => Strings.Get("TmplScope_" + ((int)scope), Localizer.Instance.LanguageIndex);

    /// <summary>Globale Textbausteine: nur persönliche sind direkt ein-/ausblendbar — gemeinsame/vorgegebene
    /// nur per Verbergen durch Administratoren (ADR 0040: intern/Admin-Wunsch, kein RBAC).</summary>
    public bool IsPersonal => Model.Scope == TemplateScope.Personal;

    /// <summary>
    /// `CanHideRow` and `CanUnhideRow` are mutually exclusive for non-personal rows and both false
    /// for personal ones.
    /// </summary>
    public bool CanHideRow => Model.Scope != TemplateScope.Personal && !Model.Hidden;

    public bool CanUnhideRow => Model.Scope != TemplateScope.Personal && Model.Hidden;
}
