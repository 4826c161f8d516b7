/*
 * Builds one settings row in code, with every text, tooltip and button command supplied by data
 * bindings. BuildActionRow stacks a category badge and title, a wrapping description and two
 * buttons made by CreateActionButton. Texts bind to the row's own DataContext. Each button's
 * command binds to the DataContext of the nearest ItemsControl ancestor, so the buttons only work
 * once the row sits inside one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private static Control BuildActionRow()
    {
        var badgeText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Category"),
            FontSize = 11
        };
        // Binding to the resource observable, rather than reading the brush once, lets the color
        // follow later resource changes such as a theme switch.
        badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("TextMuted"));

        var badge = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(8, 2, 8, 2),
            Child = badgeText
        };
        badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("Surface"));

        var title = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Title"),
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimary"));

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        header.Children.Add(badge);
        header.Children.Add(title);

        var description = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Description"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        };
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextPrimary"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        // Both buttons come from one factory and differ only in which label, tooltip and command
        // property names they bind.
        actions.Children.Add(CreateActionButton("PrimaryActionLabel", "PrimaryActionToolTip", "PrimaryActionCommand"));
        actions.Children.Add(CreateActionButton("SecondaryActionLabel", "SecondaryActionToolTip", "SecondaryActionCommand"));

        var content = new StackPanel
        {
            Spacing = 6
        };
        content.Children.Add(header);
        content.Children.Add(description);
        content.Children.Add(actions);

        var row = new Border
        {
            Margin = new Thickness(0, 0, 0, 6),
            Child = content
        };
        // Apart from its bottom margin, the row's Border look is left to styles selecting the row
        // class.
        row.Classes.Add("row");
        return row;
    }

    private static Button CreateActionButton(string contentPath, string toolTipPath, string commandName)
    {
        // The command is looked up on the list's DataContext, not on the item. The path-less
        // CommandParameter binding yields the button's own DataContext, so the clicked item is
        // passed to that shared command.
        return new Button
        {
            [!ContentControl.ContentProperty] = new Binding(contentPath),
            [!ToolTip.TipProperty] = new Binding(toolTipPath),
            [!Button.CommandProperty] = new Binding($"DataContext.{commandName}")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            },
            [!Button.CommandParameterProperty] = new Binding(),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 6, 12, 6),
            FontSize = 12
        };
    }
}
