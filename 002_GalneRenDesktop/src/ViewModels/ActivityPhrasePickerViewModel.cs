/*
 * Lets the user pick text phrases from templates grouped into sections, with a search filter, and
 * supplies small value converters for chat bubbles. The constructor builds the master list of
 * groups once and marks items whose trimmed text was preselected. Refresh then rebuilds the
 * visible Groups from that list whenever the query changes, reusing the same item objects so that
 * selections survive filtering. Pick copies the selected texts and templates into Result and
 * PickedTemplates before raising RequestClose, while Cancel raises it without setting them.
 */
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Ein Baustein-Textchip.
/// </summary>
public sealed partial class PhraseItemVm : ObservableObject
{
    public PhraseItemVm(string text, TemplateText? template = null)
    {
        Text = text;
        Template = template;
    }

    public string Text { get; }

    /// <summary>Wenn vorhanden: die Vorlage, aus der der Baustein stammt.</summary>
    public GalneRen.Core.Domain.TemplateText? Template { get; }

    [ObservableProperty] private bool _isSelected;
}

/// <summary>Gruppenüberschrift mit ihren Bausteinen.</summary>
public sealed class PhraseGroupVm
{
    public PhraseGroupVm(string title)
    {
        Title = title;
        Items = new System.Collections.ObjectModel.ObservableCollection<PhraseItemVm>();
    }

    public string Title { get; }
    public System.Collections.ObjectModel.ObservableCollection<PhraseItemVm> Items { get; }
}

public sealed partial class ActivityPhrasePickerViewModel : ViewModelBase, IEditorDialog, IUnsavedChangesSource
{
    public bool HasUnsavedChanges => false;

    /// <summary>
    /// Master list of sections built in the constructor and never changed afterwards; Groups is
    /// only a filtered view of it.
    /// </summary>
    private readonly List<(string Title, List<PhraseItemVm> Items)> _all = new();

    public System.Collections.ObjectModel.ObservableCollection<PhraseGroupVm> Groups { get; } = new();
    public IReadOnlyList<TemplateText> PickedTemplates { get; private set; } = Array.Empty<TemplateText>();

    [ObservableProperty] private string _query = "";

    [ObservableProperty] private string _selectedText = "";

    [ObservableProperty] private bool _isEmpty;
    public ActivityPhrasePickerViewModel(
        IReadOnlyList<TemplateText> templates,
        TemplateTextUserContext context,
        IEnumerable<string> preselected)
    {
        // Ordinal matching against the trimmed template text, so a preselected "Walk" matches a
        // template "  Walk " but not "walk".
        var selected = new HashSet<string>(preselected, StringComparer.Ordinal);

        var sectionsFromServices = ActivityPhraseQuery.Sections(templates, context, Localizer.T("Phrase_Ungrouped"));
        foreach (var section in sectionsFromServices)
        {
            _all.Add((section.Title, section.Templates.Select(t => Item(t, selected)).ToList()));
        }

        Refresh();
    }

    private PhraseItemVm Item(TemplateText template, HashSet<string> selected)
    {
        var text = template.Text.Trim();
        var item = new PhraseItemVm(text, template) { IsSelected = selected.Contains(text) };
        // Any property change on the item triggers a recount, so the summary text follows every
        // toggle.
        item.PropertyChanged += (_, _) => UpdateCount();
        return item;
    }

    public event Action? RequestClose;

    /// <summary>
    /// Stays null unless Pick runs, so after Cancel callers see no result.
    /// </summary>
    public IReadOnlyList<string> Result { get; private set; }

    /// <summary>Alle bekannten Bausteine in der Reihenfolge ihrer Gruppen.</summary>
    public IReadOnlyList<string> KnownTexts
    {
        get
        {
            var list = new List<string>();
            list.AddRange(_all.SelectMany(g => g.Items).Select(i => i.Text));
            return list.AsReadOnly();
        }
    }

    partial void OnQueryChanged(string value) => Refresh();

    private void Refresh()
    {
        Groups.Clear();
        // Query is trimmed first, so a query of only spaces shows everything.
        var q = Query?.Trim() ?? "";

        foreach (var (title, items) in _all)
        {
            // A title match keeps the whole group. For example, the query "walk" keeps every item
            // under a section titled "Walks", and also an item "Evening walk" in any other
            // section. An empty query reuses the stored list unfiltered.
            var shown = q.Length == 0
                ? items
                : items.Where(i => i.Text.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                                   || title.Contains(q, StringComparison.CurrentCultureIgnoreCase)).ToList();
            // Sections with no matching items are left out, and IsEmpty becomes true when none
            // remain.
            if (shown.Count == 0) continue;

            var group = new PhraseGroupVm(title);
            foreach (var i in shown)
                group.Items.Add(i);
            Groups.Add(group);
        }

        IsEmpty = Groups.Count == 0;
        UpdateCount();
    }

    private void UpdateCount()
    {
        // Counts across _all, not Groups, so selected items hidden by the filter are still
        // included.
        var n = _all.Sum(g => g.Items.Count(i => i.IsSelected));
        SelectedText = string.Format(Localizer.T("Phrase_Selected"), n);
    }

    [RelayCommand]
    private void Pick()
    {
        var selectedItems = _all
            .SelectMany(g => g.Items)
            .Where(i => i.IsSelected)
            .ToList();

        Result = selectedItems.Select(i => i.Text).ToList();
        // Items without a template are skipped, so PickedTemplates can be shorter than Result.
        PickedTemplates = selectedItems
            .Where(i => i.Template != null)
            .Select(i => i.Template!)
            .ToList();
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}

/// <summary>
/// Converters expose a shared static Instance for use from markup. This one places true values,
/// such as user messages, on the right.
/// </summary>
public sealed class BoolAlign : IValueConverter
{
    public static readonly BoolAlign Instance = new();
    public object Convert(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        value is true ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    public object ConvertBack(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        throw new NotSupportedException();
}

public sealed class BoolBrush : IValueConverter
{
    public static readonly BoolBrush Instance = new();
    /// <summary>
    /// Uses the theme's "Brand" brush for true and "SurfaceAlt" for false. If the resource is
    /// missing, it falls back to a fixed light gray brush.
    /// </summary>
    public object Convert(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        Resolve(value is true ? "Brand" : "SurfaceAlt") ?? new SolidColorBrush(Color.Parse("#EDEDED"));

    public object ConvertBack(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        throw new NotSupportedException();

    internal static IBrush? Resolve(string key)
    {
        // Looks the key up in the application resources for the current theme variant. It returns
        // null when there is no application or when the value is not a brush.
        if (Avalonia.Application.Current is { } app &&
            app.Resources.TryGetResource(key, app.ActualThemeVariant, out var value) &&
            value is IBrush brush)
            return brush;
        return null;
    }
}

public sealed class BoolFg : IValueConverter
{
    public static readonly BoolFg Instance = new();
    /// <summary>
    /// True gets white text. Otherwise the theme's "TextPrimary" brush is used, or black if that
    /// brush is not found.
    /// </summary>
    public object Convert(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        value is true ? new SolidColorBrush(Colors.White) : BoolBrush.Resolve("TextPrimary") ?? new SolidColorBrush(Colors.Black);

    public object ConvertBack(object? value, Type t, object? p, System.Globalization.CultureInfo c) =>
        throw new NotSupportedException();
}

/// <summary>Eine Chat-Blase; IsUser steuert Seite/Farbe im Chatverlauf.</summary>
public sealed partial class AiChatMessageVm : ObservableObject
{
    /// <summary>
    /// Set once at creation, so a bubble's side and colour never change afterwards.
    /// </summary>
    public bool IsUser { get; init; }

    [ObservableProperty] private string _text = string.Empty;
}
