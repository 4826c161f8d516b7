/*
 * Pairs one weekday with a fixed display label and a bindable flag recording whether it is
 * selected.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One selectable weekday with its display label.</summary>
public sealed partial class EditorWeekdayOption : ObservableObject
{
    public EditorWeekdayOption(DayOfWeek day, string label) { Day = day; Label = label; }
    public DayOfWeek Day { get; }
    public string Label { get; }
    [ObservableProperty] private bool _isSelected;
}
