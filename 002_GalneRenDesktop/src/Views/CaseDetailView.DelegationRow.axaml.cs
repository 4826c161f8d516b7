/*
 * Builds, in code, one row of a share delegation list: a bordered grid with a name and two small
 * status texts on the left and a revoke button on the right. The texts bind to DisplayName,
 * RangeText and StateText of the row's data context. The button shows only while CanRevoke is true
 * and runs RevokeDelegationCommand from the data context of the enclosing UserControl, passing the
 * row item itself.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    /// <summary>
    /// The service provider is used only to resolve the localized button caption.
    /// </summary>
    private static Control BuildShareDelegationRow(IServiceProvider serviceProvider)
    {
        var row = new Border
        {
            Margin = new Thickness(0, 0, 0, 6)
        };
        row.Classes.Add("row");

        // "*,Auto" lets the text column take all leftover width while the button column sizes to
        // its content.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        row.Child = grid;

        var info = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(info, 0);
        grid.Children.Add(info);

        var title = new TextBlock();
        title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        // A dynamic resource brush follows later changes to the "TextPrimary" resource, such as a
        // theme switch.
        title[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimary");
        info.Children.Add(title);

        var details = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        info.Children.Add(details);

        var detail = new TextBlock
        {
            FontSize = 12
        };
        detail.Bind(TextBlock.TextProperty, new Binding("RangeText"));
        detail[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMuted");
        details.Children.Add(detail);

        var status = new TextBlock
        {
            FontSize = 12
        };
        status.Bind(TextBlock.TextProperty, new Binding("StateText"));
        status[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Brand");
        details.Children.Add(status);

        var revokeButton = new Button
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5)
        };
        Grid.SetColumn(revokeButton, 1);
        grid.Children.Add(revokeButton);

        // The translation result is applied as a binding when it is one, otherwise as fixed
        // content.
        var revokeContent = new TrExtension { Key = "Share_DelegationRevoke" }.ProvideValue(serviceProvider);
        if (revokeContent is IBinding contentBinding)
            revokeButton.Bind(ContentControl.ContentProperty, contentBinding);
        else
            revokeButton.Content = revokeContent;

        revokeButton.Bind(Visual.IsVisibleProperty, new Binding("CanRevoke"));
        // The row's data context is the delegation item, so the command is looked up on the
        // nearest UserControl ancestor's data context.
        revokeButton.Bind(Button.CommandProperty, new Binding("DataContext.RevokeDelegationCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // A path-less binding passes the row's own data context as the command parameter.
        revokeButton.Bind(Button.CommandParameterProperty, new Binding());
        revokeButton.VerticalAlignment = VerticalAlignment.Center;

        return row;
    }
}
