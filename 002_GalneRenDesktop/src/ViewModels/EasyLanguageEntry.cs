/*
 * Holds one editable plain-language paragraph, whose heading is set once at creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using CoreStrings = GalneRen.Core.Localization.CoreStrings;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One plain-language paragraph with its heading.</summary>
public sealed partial class EasyLanguageEntry : ObservableObject
{
    public string Heading { get; init; } = "";
    /// <summary>
    /// The toolkit generates a public Text property from this field, so edits raise change
    /// notifications for bound views.
    /// </summary>
    [ObservableProperty] private string _text = "";
}
