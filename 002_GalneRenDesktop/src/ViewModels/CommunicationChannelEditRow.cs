/*
 * Observable edit rows for phone numbers and email addresses: each has a fresh Guid as its
 * identity, a label picked by index into its fixed LabelOptions array, the value text and a
 * primary flag, and the toolkit generates a change-notifying property for each annotated field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class PhoneEditRow : ObservableObject
{
    public Guid Id { get; init; } = Guid.NewGuid();
    /// <summary>
    /// Index into LabelOptions; the default 0 selects the first label.
    /// </summary>
    [ObservableProperty] private int _labelIndex;
    [ObservableProperty] private string _number = "";
    [ObservableProperty] private bool _isPrimary;
    public string[] LabelOptions { get; } = DomainLabels.PhoneLabels;
}

public sealed partial class EmailEditRow : ObservableObject
{
    public Guid Id { get; init; } = Guid.NewGuid();
    [ObservableProperty] private int _labelIndex;
    [ObservableProperty] private string _address = "";
    [ObservableProperty] private bool _isPrimary;
    public string[] LabelOptions { get; } = DomainLabels.EmailLabels;
}
