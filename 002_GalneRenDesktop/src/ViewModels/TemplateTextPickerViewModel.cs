/*
 * Shows a searchable list of text templates and hands one back to the caller. The full list and
 * user context are kept, and `Results` is rebuilt on construction and on every `Query` change.
 * `Pick` sets `Picked` and raises `RequestClose`, while `Cancel` only closes, so the caller reads
 * `Picked` after closing and finds null on cancel.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Modales (nicht-blockierendes) Auswahl-Dialog für Inhalt-Textbausteine: einfügt in den Editor der Aufrufergrenze.</summary>
public sealed partial class TemplateTextPickerViewModel : ViewModelBase, IEditorDialog, IUnsavedChangesSource
{
    /// <summary>
    /// Unfiltered source list; `Refresh` both searches it and derives display titles from it.
    /// </summary>
    private readonly IReadOnlyList<TemplateText> _all;
    private readonly TemplateTextUserContext _context;

    public TemplateTextPickerViewModel(IReadOnlyList<TemplateText> all, TemplateTextUserContext context)
    {
        _all = all;
        _context = context;
        Refresh();
    }

    public bool HasUnsavedChanges => false;

    /// <summary>Bootstrap / Shell blendet Dialog aus.</summary>
    public event Action? RequestClose;

    public ObservableCollection<TemplateTextRow> Results { get; } = [];

    [ObservableProperty]
    private string _query = "";

    [ObservableProperty]
    private TemplateTextRow? _selected;

    /// <summary>Gewählter Textbaustein nach <see cref="Pick"/> (null bei Abbruch oder Doppelklick ohne Selected).</summary>
    public TemplateText? Picked { get; private set; }

    partial void OnQueryChanged(string value) => Refresh();

    private void Refresh()
    {
        // Cleared first so each refresh fully replaces the rows instead of appending to them.
        Results.Clear();
        // The delegate supplies the localized category name per category, the same text a row
        // shows as `CategoryLabel`.
        var visible = TemplateTextService.Search(_all, _context, Query,
            c => Strings.Get("TmplCat_" + ((int)c), Localizer.Instance.LanguageIndex));
        // Titles are built from all visible templates, not just the matches, so a row's
        // disambiguated title does not shift as the query narrows.
        var titles = TemplateTitles.DisplayTitles(TemplateTextService.Visible(_all, _context), TemplateTextRow.ScopeName);
        foreach (var row in visible)
        {
            // Rows get no owner, so their hide toggle command is null here.
            Results.Add(new TemplateTextRow(row, null, titles.GetValueOrDefault(row.Id)));
        }
    }

    [RelayCommand]
    private void Pick(TemplateTextRow? row)
    {
        // An explicit row argument wins over `Selected`; with neither, the dialog stays open and
        // `Picked` is unchanged.
        var chosen = (row ?? Selected)?.Model;
        if (chosen is null)
        {
            return;
        }

        Picked = chosen;
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestClose?.Invoke();
    }
}
