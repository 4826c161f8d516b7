/*
 * Builds one row of the planning list in code: a bordered three-column grid with a text stack
 * (title, subtitle, overdue badge), then a due date and an edit button. Content binds to the row's
 * DataContext (Title, Subtitle, IsOverdue, DueDateText), and colours come from dynamic theme
 * resources. Fixed labels go through ApplyTranslation, which resolves a TrExtension with the given
 * service provider. The edit button takes its command from the enclosing UserControl's DataContext
 * and passes the row's item as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    // Row of the planning list: title, detail line, overdue badge, due date and an edit button.
    private static Border BuildPlanningRow(IServiceProvider serviceProvider)
    {
        var row = new Border { Margin = new Thickness(0, 0, 0, 6) };
        row.Classes.Add("row");

        // The star column takes the remaining width, so the text stack stretches while the due
        // date and button size to their content.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        row.Child = grid;

        var textStack = new StackPanel { Spacing = 2 };
        grid.Children.Add(textStack);
        Grid.SetColumn(textStack, 0);

        var title = new TextBlock();
        textStack.Children.Add(title);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.FontWeight = FontWeight.SemiBold;
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));

        var detail = new TextBlock();
        textStack.Children.Add(detail);
        detail.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        detail.FontSize = 12;
        detail.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));

        var overdueBadge = new TextBlock();
        textStack.Children.Add(overdueBadge);
        ApplyTranslation(overdueBadge, TextBlock.TextProperty, "Planning_OverdueBadge", serviceProvider);
        overdueBadge.FontSize = 12;
        overdueBadge.FontWeight = FontWeight.SemiBold;
        // This brush is fixed, unlike the other colours, which come from dynamic resources, so it
        // does not follow a theme change.
        overdueBadge.Foreground = new ImmutableSolidColorBrush(0xFFD9534F);
        // When IsOverdue is false, the badge is hidden and takes no space in the stack.
        overdueBadge.Bind(Visual.IsVisibleProperty, new Binding("IsOverdue"));

        var dueDate = new TextBlock();
        grid.Children.Add(dueDate);
        Grid.SetColumn(dueDate, 1);
        dueDate.Bind(TextBlock.TextProperty, new Binding("DueDateText"));
        dueDate.FontSize = 12;
        dueDate.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
        dueDate.VerticalAlignment = VerticalAlignment.Center;
        dueDate.Margin = new Thickness(0, 0, 10, 0);

        var editButton = new Button();
        grid.Children.Add(editButton);
        Grid.SetColumn(editButton, 2);
        ApplyTranslation(editButton, ContentControl.ContentProperty, "Common_Edit", serviceProvider);
        editButton.CornerRadius = new CornerRadius(8);
        editButton.Padding = new Thickness(10, 5, 10, 5);
        // The row's DataContext is the item itself, so the command is looked up on the nearest
        // ancestor UserControl's DataContext instead.
        editButton.Bind(Button.CommandProperty, new Binding("DataContext.EditPlanningItemCommand")
        {
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(UserControl)
            }
        });
        // A Binding with no path yields the whole DataContext, so the command receives this row's
        // planning item.
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        editButton.VerticalAlignment = VerticalAlignment.Center;

        return row;
    }

    private static void ApplyTranslation(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        // ProvideValue can return either a binding or a plain value; the branch below handles
        // both.
        var value = new TrExtension { Key = key }.ProvideValue(serviceProvider);
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            // A plain value is set once and will not update later.
            target.SetValue(property, value);
        }
    }
}
