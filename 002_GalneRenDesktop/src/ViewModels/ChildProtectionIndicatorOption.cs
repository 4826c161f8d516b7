/*
 * Wraps one child-protection risk indicator as a bindable checkbox item; the indicator and its
 * label are fixed at construction, and only the selection state changes and raises notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One §8a SGB VIII risk-indicator checkbox in the guideline-assessment sheet.</summary>
public sealed partial class ChildProtectionIndicatorOption : ObservableObject
{
    public ChildProtectionIndicatorOption(ChildProtectionIndicator indicator)
    {
        Indicator = indicator;
        // The label is looked up once here; the getter-only property never refreshes it.
        Label = ChildProtectionAssessment.IndicatorLabel(indicator);
    }

    public ChildProtectionIndicator Indicator { get; }
    public string Label { get; }

    [ObservableProperty]
    private bool _isSelected;
}
