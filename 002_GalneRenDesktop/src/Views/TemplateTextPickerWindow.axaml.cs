/*
 * Runs a keyboard-driven picker window: focus stays in the search box while Up and Down move the
 * results selection, and Enter, or a double-tap or Enter on the list, hands the selected row to
 * the view model's pick command. The window closes on Escape or when an IEditorDialog data context
 * raises RequestClose.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

public partial class TemplateTextPickerWindow : Window
{
    public TemplateTextPickerWindow()
    {
        // Must run before FindControl, which only finds controls once the XAML is loaded.
        AvaloniaXamlLoader.Load(this);
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog it)
                it.RequestClose += Close;
        };

        var query = this.FindControl<TextBox>("QueryBox");
        var list = this.FindControl<ListBox>("ResultsList");

        // Hand the keyboard straight to the search box so the user can filter
        // and navigate the list without reaching for the mouse.
        Opened += (_, _) => Dispatcher.UIThread.Post(
            () => query?.Focus());

        if (query != null)
            query.KeyDown += (_, e) => OnQueryKey(e, list);
        if (list != null)
        {
            list.DoubleTapped += (_, _) => PickSelected(list);
            list.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter) PickSelected(list);
            };
        }

        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }

    /// <summary>Arrow keys move the results selection while typing; Enter
    /// picks the highlighted (or only remaining) template text.</summary>
    private void OnQueryKey(KeyEventArgs e, ListBox? list)
    {
        if (list is null) return;

        if (e.Key == Key.Down)
        {
            // Clamps at the last item; from no selection (-1) Down selects 0, and an empty list
            // keeps -1.
            list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.ItemCount - 1);
            e.Handled = true;
        }
        else if (e.Key == Key.Up)
        {
            // Never goes below 0, so Up from no selection (-1) also selects the first item.
            list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter)
        {
            // Enter with no highlight picks the first row, e.g. when filtering leaves one result.
            if (list.SelectedIndex < 0 && list.ItemCount > 0)
                list.SelectedIndex = 0;
            PickSelected(list);
            e.Handled = true;
        }
    }

    private void PickSelected(ListBox list)
    {
        // Does nothing unless the data context is the picker view model and a TemplateTextRow is
        // selected.
        if (DataContext is TemplateTextPickerViewModel vm &&
            list.SelectedItem is TemplateTextRow row)
            vm.PickCommand.Execute(row);
    }
}
