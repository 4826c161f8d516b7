/*
 * Builds in code the visual tree for one household block: a header holding a bound title, an
 * optional subtitle and an edit button, then a list of member cards. Most bindings resolve against
 * the block's own data context. The edit command is the exception: it is found on the enclosing
 * UserControl's data context and receives the block's data object as its parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        InitializeComponent();
    }

    private static Control CreateHouseholdContent()
    {
        var panel = new StackPanel
        {
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 10)
        };

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        panel.Children.Add(header);

        var titles = new StackPanel { Spacing = 2 };
        Grid.SetColumn(titles, 0);
        header.Children.Add(titles);

        var title = new TextBlock { FontSize = 15 };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Classes.Add("h2");
        titles.Children.Add(title);

        var subtitle = new TextBlock { FontSize = 12 };
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        // The colour follows the TextMuted resource, looked up from the subtitle's place in the
        // tree.
        subtitle.Bind(TextBlock.ForegroundProperty, subtitle.GetResourceObservable("TextMuted"));
        subtitle.Bind(Visual.IsVisibleProperty, new Binding("HasSubtitle"));
        titles.Children.Add(subtitle);

        var editButton = new Button
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(editButton, 1);

        // The translated label may come back as a binding or as a plain value, so both cases are
        // handled below.
        var editLabel = new TrExtension { Key = "Household_Edit" }.ProvideValue(null!);
        if (editLabel is IBinding editLabelBinding)
            editButton.Bind(ContentControl.ContentProperty, editLabelBinding);
        else
            editButton.Content = editLabel;

        editButton.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
        // The command is looked up on the nearest ancestor UserControl's data context, not on the
        // block's own context.
        editButton.Bind(Button.CommandProperty, new Binding("DataContext.EditHouseholdCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty Binding passes the block's current data context itself as the command
        // parameter.
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        header.Children.Add(editButton);

        var members = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PersonCard>((_, _) => CreatePersonCardContent())
        };
        members.Bind(ItemsControl.ItemsSourceProperty, new Binding("Members"));
        panel.Children.Add(members);

        return panel;
    }
}
