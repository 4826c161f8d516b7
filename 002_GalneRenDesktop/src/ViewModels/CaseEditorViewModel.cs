/*
 * Backs a dialog that creates or edits a Case: the constructor copies the entity's fields into
 * observable properties, the view edits those properties, and SaveAsync writes them back onto the
 * same Case object before upserting it through the data store and raising RequestClose. ColorHex
 * is the single source for the colour. PickerColor and ColorPreview are derived from it and are
 * announced again whenever it changes.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CaseEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    /// <summary>
    /// Holds either the caller's Case or a fresh one. SaveAsync mutates this instance, so an
    /// existing Case that is passed in is changed in place.
    /// </summary>
    private readonly Case _entity;

    /// <summary>
    /// Evaluated once at construction, so these lists stay in the language that was active when the
    /// dialog opened. Positions equal the enum numeric values that HelpTypeIndex and StatusIndex
    /// are cast to.
    /// </summary>
    public string[] HelpTypes { get; } = DomainLabels.HelpTypes;
    public string[] Statuses { get; } = DomainLabels.Statuses;
    public string[] Palette { get; } = { "#0E6E77", "#127D83", "#2A9D8F", "#E76F51", "#E9C46A",
        "#F4A261", "#264653", "#6A4C93", "#1D3557", "#457B9D", "#9C6644", "#8D99AE" };

    [ObservableProperty] private string _alias = "";
    [ObservableProperty] private string _fileNumber = "";
    [ObservableProperty] private int _helpTypeIndex;
    [ObservableProperty] private int _statusIndex;
    [ObservableProperty] private DateTimeOffset? _startDate = DateTimeOffset.Now;
    [ObservableProperty] private string _colorHex = "#0E6E77";
    [ObservableProperty] private string _address = "";
    [ObservableProperty] private string _keyInformation = "";
    [ObservableProperty] private string _caseworkerName = "";
    [ObservableProperty] private string _caseworkerContact = "";
    [ObservableProperty] private string _error = "";

    public CaseEditorViewModel(IDataStore store, Case? existing)
    {
        _store = store;
        _entity = existing ?? new Case();
        Alias = _entity.Alias;
        FileNumber = _entity.FileNumber ?? "";
        HelpTypeIndex = (int)_entity.HelpType;
        StatusIndex = (int)_entity.Status;
        StartDate = EditorHelpers.ToDto(_entity.StartDate);
        ColorHex = string.IsNullOrWhiteSpace(_entity.ColorHex) ? "#0E6E77" : _entity.ColorHex;
        Address = _entity.Address ?? "";
        KeyInformation = _entity.KeyInformation ?? "";
        CaseworkerName = _entity.CaseworkerName ?? "";
        CaseworkerContact = _entity.CaseworkerContact ?? "";
        HeaderText = existing == null ? Localizer.T("Editor_NewCase") : Localizer.T("Editor_EditCase");
    }

    public string HeaderText { get; }

    public IBrush ColorPreview => new SolidColorBrush(CurrentColor);

    private Color CurrentColor
    {
        get
        {
            // Blank or unparsable text falls back to #127D83 for display only, and ColorHex itself
            // is left unchanged.
            try { return Color.Parse(string.IsNullOrWhiteSpace(ColorHex) ? "#127D83" : ColorHex); }
            catch { return Color.Parse("#127D83"); }
        }
    }

    /// <summary>Ausgewaehlte Farbe des nativen Farbtonkreises; schreibt als hex in ColorHex.</summary>
    public Color PickerColor
    {
        get => CurrentColor;
        set
        {
            // Alpha is dropped; for example, R=255, G=0, B=16 becomes #FF0010.
            var hex = $"#{value.R:X2}{value.G:X2}{value.B:X2}";
            // The case-insensitive comparison keeps a picker echo of the same colour from
            // rewriting ColorHex and raising the notifications again.
            if (!string.Equals(hex, ColorHex, StringComparison.OrdinalIgnoreCase))
                ColorHex = hex;
        }
    }

    [RelayCommand]
    private void SelectColor(string? hex)
    {
        if (!string.IsNullOrWhiteSpace(hex))
            ColorHex = hex!;
    }

    partial void OnColorHexChanged(string value)
    {
        OnPropertyChanged(nameof(ColorPreview));
        OnPropertyChanged(nameof(PickerColor));
    }

    public event Action? RequestClose;

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        // A blank alias stops the save with a localized error and keeps the dialog open, before
        // any field of the entity is touched.
        if (string.IsNullOrWhiteSpace(Alias)) { Error = Localizer.T("Editor_ErrAlias"); return; }
        _entity.CaseworkerName = EditorHelpers.Clean(CaseworkerName);
        _entity.CaseworkerContact = EditorHelpers.Clean(CaseworkerContact);
        _entity.Alias = Alias.Trim();
        _entity.FileNumber = EditorHelpers.Clean(FileNumber);
        _entity.HelpType = (HelpType)HelpTypeIndex;
        _entity.Status = (CaseStatus)StatusIndex;
        _entity.StartDate = EditorHelpers.ToDate(StartDate);
        // A blank colour is stored as the default #0E6E77 rather than as null.
        _entity.ColorHex = string.IsNullOrWhiteSpace(ColorHex) ? "#0E6E77" : ColorHex.Trim();
        _entity.Address = EditorHelpers.Clean(Address);
        _entity.KeyInformation = EditorHelpers.Clean(KeyInformation);
        // If the upsert throws, RequestClose is not raised and the entity keeps the values
        // assigned above.
        await _store.Cases.UpsertAsync(_entity);
        RequestClose?.Invoke();
    }
}
