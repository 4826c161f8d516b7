/*
 * Builds in code the card that shows one entry of a case: a title with a badge, up to four muted
 * detail lines that each hide behind their own flag, and Rates, Edit and Delete buttons. Entry
 * fields bind to the card's own data context. Each button's command is resolved on the view model
 * of the nearest enclosing UserControl, and the button passes the entry itself as its parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each call returns a fresh control tree. Column 0 takes the remaining width ("*"), and the
    /// three Auto columns size to the buttons placed in columns 1 to 3.
    /// </summary>
    private static Control BuildEntryCard(IServiceProvider serviceProvider)
    {
        var card = new Border { Margin = new Thickness(0, 0, 0, 8) };
        card.Classes.Add("card");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };
        card.Child = grid;

        var info = new StackPanel { Spacing = 3 };
        Grid.SetColumn(info, 0);
        grid.Children.Add(info);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        info.Children.Add(header);

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        // DynamicResourceExtension looks the brush up by resource key, so the colour follows
        // changes to the theme resources instead of being fixed at build time.
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));
        header.Children.Add(title);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 1, 7, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceAlt"));
        header.Children.Add(badge);

        var badgeText = new TextBlock { FontSize = 11 };
        badgeText.Bind(TextBlock.TextProperty, new Binding("Badge"));
        badgeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
        badge.Child = badgeText;

        // Only the description wraps, since it may run long; the other detail lines stay on one
        // line.
        var description = CreateDetailLine("Description", "HasDescription");
        description.TextWrapping = TextWrapping.Wrap;
        info.Children.Add(description);
        info.Children.Add(CreateDetailLine("PeriodText", "HasPeriod"));
        info.Children.Add(CreateDetailLine("AmountText", "HasAmount"));
        info.Children.Add(CreateDetailLine("NoteText", "HasNote"));

        // The visibility of this button comes from the view model's CanShowRates, not from the
        // entry, so it shows or hides on every card at once.
        var ratesButton = CreateActionButton(serviceProvider, "Rates_Button", 1, "ShowRatesCommand", new Thickness(0, 0, 6, 0));
        ratesButton.Bind(Visual.IsVisibleProperty, ViewModelBinding("CanShowRates"));
        grid.Children.Add(ratesButton);

        grid.Children.Add(CreateActionButton(serviceProvider, "Common_Edit", 2, "EditEntryCommand", new Thickness(0, 0, 6, 0)));
        // The last button gets a zero margin because nothing sits to its right.
        grid.Children.Add(CreateActionButton(serviceProvider, "Common_Delete", 3, "DeleteEntryCommand", default));

        return card;
    }

    private static TextBlock CreateDetailLine(string textPath, string visibilityPath)
    {
        var line = new TextBlock { FontSize = 12 };
        line.Bind(TextBlock.TextProperty, new Binding(textPath));
        line.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
        line.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return line;
    }

    private static Button CreateActionButton(IServiceProvider serviceProvider, string key, int column, string commandPath, Thickness margin)
    {
        var button = new Button
        {
            Margin = margin,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(button, column);
        SetLocalizedContent(button, key, serviceProvider);
        button.Bind(Button.CommandProperty, ViewModelBinding(commandPath));
        // A Binding with no path binds to the data context itself, so the command receives the
        // whole entry object.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    private static void SetLocalizedContent(Button button, string key, IServiceProvider serviceProvider)
    {
        // ProvideValue may return either a binding or a plain value, and each branch below handles
        // one of those cases.
        var value = new TrExtension { Key = key }.ProvideValue(serviceProvider);
        if (value is IBinding binding)
            button.Bind(ContentControl.ContentProperty, binding);
        else
            button.Content = value;
    }

    /// <summary>
    /// The path is prefixed with "DataContext." and resolved against the nearest ancestor
    /// UserControl. For example, "EditEntryCommand" becomes DataContext.EditEntryCommand on the
    /// hosting view, not on the entry.
    /// </summary>
    private static Binding ViewModelBinding(string path) =>
        new($"DataContext.{path}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };
}
