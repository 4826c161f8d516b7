/*
 * Builds, in code, the visual card for a single case entry inside CaseDetailView, without any data
 * of its own. Every displayed value and every visibility flag is bound by name to the card's data
 * context, so the card shows whichever entry object is assigned to it. The edit and delete buttons
 * are the exception: their commands come from the enclosing view's data context, and the entry
 * itself is passed as the parameter. Localized button labels come from the translation markup
 * extension, which is resolved through the caller's service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Resolves CategoryBrush, Label, Title, CanEdit, MetaText, Note and HasNote against the card's
    /// data context, so that object must expose these names for the card to fill.
    /// </summary>
    private static Control BuildEntryCard(IServiceProvider serviceProvider)
    {
        var card = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(12)
        };
        card.Classes.Add("card");

        var content = new StackPanel { Spacing = 6 };
        card.Child = content;

        // The two Auto columns size to the marker and the label, and the star column gives the
        // title the remaining width so it wraps instead of pushing the row wider.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            ColumnSpacing = 8
        };
        content.Children.Add(header);

        // A small rounded square rotated 45 degrees, so it shows as a diamond tinted with the
        // entry's category brush.
        var marker = new Border
        {
            Width = 10,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center,
            RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Absolute),
            RenderTransform = new RotateTransform { Angle = 45 }
        };
        Grid.SetColumn(marker, 0);
        marker.Bind(Border.BackgroundProperty, new Binding("CategoryBrush"));
        header.Children.Add(marker);

        var heading = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(heading, 1);
        heading.Bind(TextBlock.TextProperty, new Binding("Label"));
        heading.Bind(TextBlock.ForegroundProperty, heading.GetResourceObservable("TextPrimary"));
        header.Children.Add(heading);

        var title = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 2);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimary"));
        header.Children.Add(title);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        // Both buttons sit in this panel, so a false CanEdit hides edit and delete together.
        actions.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
        actions.Children.Add(CreateEntryButton(serviceProvider, "Common_Edit", "EditEntryCommand"));
        actions.Children.Add(CreateEntryButton(serviceProvider, "Common_Delete", "DeleteEntryCommand"));
        content.Children.Add(actions);

        var meta = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        meta.Bind(TextBlock.TextProperty, new Binding("MetaText"));
        meta.Bind(TextBlock.ForegroundProperty, meta.GetResourceObservable("TextMuted"));
        content.Children.Add(meta);

        var note = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        note.Bind(TextBlock.TextProperty, new Binding("Note"));
        note.Bind(TextBlock.ForegroundProperty, note.GetResourceObservable("TextPrimary"));
        // The note line takes no space when HasNote is false, rather than leaving an empty row.
        note.Bind(Visual.IsVisibleProperty, new Binding("HasNote"));
        content.Children.Add(note);

        return card;
    }

    private static Button CreateEntryButton(IServiceProvider serviceProvider, string textKey, string commandName)
    {
        var button = new Button
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 5, 12, 5),
            FontSize = 12
        };

        // The extension may return either a live binding, which can update when the language
        // changes, or a plain value, so both shapes are handled.
        object label = new TrExtension { Key = textKey }.ProvideValue(serviceProvider);
        if (label is IBinding labelBinding)
        {
            button.Bind(ContentControl.ContentProperty, labelBinding);
        }
        else
        {
            button.Content = label;
        }

        // The entry's own data context does not hold the commands. This walks up to the nearest
        // UserControl and binds to the named command on that control's data context.
        button.Bind(Button.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // A path-less binding passes the card's data context, the entry, as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        return button;
    }
}
