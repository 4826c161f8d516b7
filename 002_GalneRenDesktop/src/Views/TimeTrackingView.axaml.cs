/*
 * Keeps a segment button row and two combo boxes in step with a TimeTrackingViewModel, and
 * forwards taps on list rows to its commands. Each DataContext change moves the PropertyChanged
 * subscription to the new view model and restyles the segments. Option-list rebuilds re-apply the
 * combo indices on a later dispatcher pass.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TimeTrackingView : UserControl
{
    private TimeTrackingViewModel? _vm;

    public TimeTrackingView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            // Detach from the previous view model so its events stop driving this view.
            if (_vm is not null)
                _vm.PropertyChanged -= OnVmChanged;
            _vm = DataContext as TimeTrackingViewModel;
            if (_vm is not null)
                _vm.PropertyChanged += OnVmChanged;
            // Runs even when the new context is not a TimeTrackingViewModel, so the segments fall
            // back to index 0.
            UpdateSegments();
        };
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TimeTrackingViewModel.SegmentIndex))
            UpdateSegments();

        // When the year/case option lists are rebuilt, the ComboBox's SelectedIndex must be
        // re-applied AFTER the new Items are bound, otherwise the visible selection does not
        // follow the view model's index.
        if (e.PropertyName is nameof(TimeTrackingViewModel.YearOptions)
                           or nameof(TimeTrackingViewModel.CaseOptions))
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(ReapplySelections);
        }
    }

    private void ReapplySelections()
    {
        if (_vm is null) return;
        // Writes only when the index differs, avoiding a needless SelectedIndex change.
        if (this.FindControl<ComboBox>("YearCombo") is { } yearCombo && yearCombo.SelectedIndex != _vm.YearIndex)
            yearCombo.SelectedIndex = _vm.YearIndex;
        if (this.FindControl<ComboBox>("CaseCombo") is { } caseCombo && caseCombo.SelectedIndex != _vm.CaseIndex)
            caseCombo.SelectedIndex = _vm.CaseIndex;
    }

    private void UpdateSegments()
    {
        // Index 0 marks SegOverview active; an index outside 0–2 leaves all three buttons
        // inactive.
        var i = _vm?.SegmentIndex ?? 0;
        Toggle("SegOverview", i == 0);
        Toggle("SegEntries", i == 1);
        Toggle("SegReports", i == 2);
    }

    private void Toggle(string name, bool active)
    {
        // A button missing by that name is skipped.
        if (this.FindControl<Button>(name) is not { } b) return;
        if (active) b.Classes.Add("active");
        else b.Classes.Remove("active");
    }

    private void OnPendingSignatureTapped(object? sender, TappedEventArgs e)
    {
        // The row is the tapped control's DataContext; taps before a view model is attached are
        // ignored.
        if (sender is Control c && c.DataContext is PendingSignatureRow row && _vm is not null)
            _vm.OpenPendingSignatureCommand.Execute(row);
    }

    private void OnEntryTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Control c && c.DataContext is TimeEntryRow row && _vm is not null)
            _vm.EditEntryCommand.Execute(row);
    }
}
