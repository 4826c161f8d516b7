/*
 * Code-behind for the cases screen that keeps the layout and the case-switcher flyout in step with
 * whichever CasesViewModel is the DataContext. The list column's collapsed state and the flyout's
 * open state are mirrored both ways through SwitcherOpen and ListCollapsed notifications. A case
 * is picked from the switcher by selection or Enter, and a privacy cover event closes the flyout
 * and passes the cover on to the view model.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.ComponentModel;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CasesView : UserControl
{
    private readonly ResizableColumn _listColumn;
    private CasesViewModel? _vm;

    public CasesView()
    {
        InitializeComponent();
        _listColumn = ResizableColumn.Attach(SplitLayout, ListSplitter, "cases.list");
        DataContextChanged += (_, _) => Bind(DataContext as CasesViewModel);
        // Subscribing on attach and unsubscribing on detach means the shared event only reaches
        // this view while it is in the visual tree.
        AttachedToVisualTree += (_, _) => Services.DesktopEvents.PrivacyCoverEngaged += CoverForPrivacy;
        DetachedFromVisualTree += (_, _) => Services.DesktopEvents.PrivacyCoverEngaged -= CoverForPrivacy;

        if (CaseSwitcherButton.Flyout is { } flyout)
        {
            flyout.Opened += (_, _) =>
            {
                if (_vm is not null) _vm.SwitcherOpen = true;
                // Focus is posted to the UI thread so it runs after the Opened handler returns.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => CaseSwitcherSearch.Focus());
            };
            flyout.Closed += (_, _) =>
            {
                if (_vm is not null) _vm.SwitcherOpen = false;
            };
        }
        CaseSwitcherList.SelectionChanged += (_, _) =>
        {
            if (CaseSwitcherList.SelectedItem is CaseRow row) Pick(row);
        };
        // Tunnel routing sees Enter before the text box handles it; Enter picks the first filtered
        // case and does nothing when none match.
        CaseSwitcherSearch.AddHandler(KeyDownEvent, (_, e) =>
        {
            if (e.Key == Key.Enter && _vm?.SwitcherCases.FirstOrDefault() is { } first)
            {
                Pick(first);
                e.Handled = true;
            }
        }, RoutingStrategies.Tunnel);
    }

    private void Bind(CasesViewModel? vm)
    {
        // Unhooks the previous view model so it no longer drives this view.
        if (_vm is not null) _vm.PropertyChanged -= OnViewModelChanged;
        _vm = vm;
        if (_vm is null) return;
        _vm.PropertyChanged += OnViewModelChanged;
        _listColumn.SetCollapsed(_vm.ListCollapsed);
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CasesViewModel.ListCollapsed) && _vm is not null)
            _listColumn.SetCollapsed(_vm.ListCollapsed);
        else if (e.PropertyName == nameof(CasesViewModel.SwitcherOpen) && _vm is { SwitcherOpen: false })
            CaseSwitcherButton.Flyout?.Hide();
    }

    public void CoverForPrivacy()
    {
        CaseSwitcherButton.Flyout?.Hide();
        _vm?.CoverForPrivacy();
    }

    private void Pick(CaseRow row)
    {
        CaseSwitcherButton.Flyout?.Hide();
        _vm?.PickCaseCommand.Execute(row);
    }
}
