/*
 * Loads the window's markup, makes the close button close the window, and opens the selected
 * entry-list row through the view model when the list is double-tapped.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class DataRoomWindow : Window
{
    public DataRoomWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        this.FindControl<Button>("CloseButton")!.Click += (_, _) => Close();
        var entries = this.FindControl<ListBox>("EntryList")!;
        entries.DoubleTapped += (_, _) =>
        {
            // Double-taps are ignored when no row is selected or when DataContext is not a
            // DataRoomViewModel.
            if (DataContext is DataRoomViewModel vm && entries.SelectedItem is DataRoomEntryRow row)
            {
                vm.OpenEntryCommand.Execute(row);
            }
        };
    }
}
