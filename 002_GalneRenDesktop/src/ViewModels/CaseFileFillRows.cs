/*
 * Row models for the case-file fill form. A template row wraps a DocumentTemplate with localized
 * kind, category and section labels for the picker. A field row wraps one field's info and seeds
 * Text, IsChecked and SelectedOption from the field's initial value. Value reads back whichever of
 * these matches the field kind. IsText, IsCheckBox and IsChoice select the editor, and all are
 * false for non-editable fields.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One selectable document template with its localized labels.</summary>
public sealed record CaseFileTemplateRow(DocumentTemplate Template, string Name, string KindLabel,
    string CategoryLabel, string SectionLabel)
{
    /// <summary>
    /// Joins three labels with middle dots, for example "Lease · Form · Housing".
    /// </summary>
    public string Label => $"{Name} · {KindLabel} · {CategoryLabel}";

    public static CaseFileTemplateRow From(DocumentTemplate template) =>
        new(template, template.Name, CaseFileLabels.Kind(template.Kind),
            CaseFileLabels.Category(template.Category), CaseFileLabels.Section(CaseFileSections.ForTemplate(template)));
}

/// <summary>One editable form-field row on the fill form.</summary>
public sealed partial class CaseFileFormFieldRow : ObservableObject
{
    public CaseFileFormFieldRow(CaseFileFormFieldInfo info)
    {
        Info = info;
        Options = new ObservableCollection<string>(info.Options);
        _text = info.Value;
        // The checkbox starts checked when TemplatePlaceholders.IsTruthy accepts the initial
        // value.
        _isChecked = TemplatePlaceholders.IsTruthy(info.Value);
        // The option is chosen by exact string equality, otherwise the first option is used. With
        // options ["A","B"] and value "b", the selection is "A". A field with no options gets
        // null.
        _selectedOption = info.Options.Count > 0
            ? info.Options.FirstOrDefault(o => o == info.Value) ?? info.Options[0]
            : null;
    }

    public CaseFileFormFieldInfo Info { get; }
    public ObservableCollection<string> Options { get; }

    public string FieldName => Info.FieldName;
    public bool IsEditable => Info.IsEditable;
    public bool IsText => IsEditable && Info.Kind is PdfFormFieldKind.Text;
    public bool Multiline => Info.Multiline;
    /// <summary>
    /// Multiline editors reserve 90 units of height, and the value 0 leaves single-line editors
    /// unconstrained.
    /// </summary>
    public double EditorMinHeight => Info.Multiline ? 90 : 0;
    public bool IsCheckBox => IsEditable && Info.Kind == PdfFormFieldKind.CheckBox;
    /// <summary>
    /// A Choice field without options is not shown as a choice, and Value then falls back to Text.
    /// </summary>
    public bool IsChoice => IsEditable && Info.Kind is PdfFormFieldKind.Choice && Options.Count > 0;

    [ObservableProperty]
    private string _text;

    [ObservableProperty]
    private bool _isChecked;

    [ObservableProperty]
    private string? _selectedOption;

    /// <summary>The field's current value (empty selections stay empty).</summary>
    public string Value => Info.Kind switch
    {
        PdfFormFieldKind.CheckBox => IsChecked ? "true" : "false",
        PdfFormFieldKind.Choice when Options.Count > 0 => SelectedOption ?? "",
        _ => Text ?? ""
    };
}
