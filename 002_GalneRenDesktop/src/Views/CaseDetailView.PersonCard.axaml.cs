/*
 * Builds the person card for the case detail view in code and wires Ctrl+Z to undo on the view.
 * BuildPersonCard lays out a header grid: a details column with the name, two badges and three
 * detail lines, then calendar, edit and delete buttons, followed by phone and email lists. Item
 * fields bind relative to the card's own DataContext, while the buttons' visibility and commands
 * go through ViewModelBinding to the enclosing UserControl's DataContext. The shared helpers give
 * colours live resource bindings and give labels translated text from a key.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Sync;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    public CaseDetailView()
    {
        InitializeComponent();

        Diagnostics.Log("[CaseDetailView.ctor] Ctor start");

        // The DataContext is checked on each key press, so the shortcut follows a swapped view
        // model and does nothing unless it is a CaseDetailViewModel whose undo can run.
        KeyBindings.Add(new KeyBinding
        {
            Gesture = new KeyGesture(Key.Z, KeyModifiers.Control),
            Command = new DelegateCommand(() =>
            {
                if (DataContext is CaseDetailViewModel vm && vm.UndoCommand.CanExecute(null))
                    vm.UndoCommand.Execute(null);
            })
        });

        Diagnostics.Log("[CaseDetailView.ctor] Ctor done");
    }

    /// <summary>
    /// Static and stateless, so each call yields a fresh control tree that can serve as one item's
    /// visual.
    /// </summary>
    private static Control BuildPersonCard()
    {
        var card = new Border
        {
            Margin = new Thickness(0, 0, 0, 8)
        };
        card.Classes.Add("card");

        var content = new StackPanel { Spacing = 8 };
        card.Child = content;

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
        };
        content.Children.Add(header);

        var details = new StackPanel { Spacing = 3 };
        Grid.SetColumn(details, 0);
        header.Children.Add(details);

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        details.Children.Add(titleRow);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        BindResource(nameText, TextBlock.ForegroundProperty, "TextPrimary");
        titleRow.Children.Add(nameText);

        titleRow.Children.Add(BuildBadge("BrandSoft", "IsChild", "Persons_ChildBadge", "Brand"));
        titleRow.Children.Add(BuildBadge("SurfaceAlt", "IsInactive", "Persons_InactiveBadge", "TextMuted"));

        // Each line is hidden by its Has* flag, not by empty text, and only the birth date line
        // stays on one line.
        details.Children.Add(BuildDetailLine("RoleText", "HasRole", wrap: true));
        details.Children.Add(BuildDetailLine("BirthDateText", "HasBirthDate", wrap: false));
        details.Children.Add(BuildDetailLine("Notes", "HasNotes", wrap: true));

        var calendarButton = new Button
        {
            Margin = new Thickness(0, 0, 6, 0),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(calendarButton, 1);
        SetTranslated(calendarButton, ContentControl.ContentProperty, "Calendars_Open");
        calendarButton.Classes.Add("ghost");
        // Visibility and command come from the enclosing UserControl's DataContext rather than
        // from the person item on the card.
        calendarButton.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasCalendars"));
        calendarButton.Bind(Button.CommandProperty, ViewModelBinding("OpenPersonCalendarCommand"));
        // The empty binding passes the card's own DataContext as the parameter, so the shared
        // command knows which person was clicked.
        calendarButton.Bind(Button.CommandParameterProperty, new Binding());
        header.Children.Add(calendarButton);

        var editButton = new Button
        {
            Margin = new Thickness(0, 0, 6, 0),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(editButton, 2);
        SetTranslated(editButton, ContentControl.ContentProperty, "Common_Edit");
        editButton.Bind(Button.CommandProperty, ViewModelBinding("EditPersonCommand"));
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        header.Children.Add(editButton);

        // As the last column, this button has no right margin, while the other two keep a 6-unit
        // gap.
        var deleteButton = new Button
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 5, 10, 5),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(deleteButton, 3);
        SetTranslated(deleteButton, ContentControl.ContentProperty, "Common_Delete");
        deleteButton.Bind(Button.CommandProperty, ViewModelBinding("DeletePersonCommand"));
        deleteButton.Bind(Button.CommandParameterProperty, new Binding());
        header.Children.Add(deleteButton);

        var phoneList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PhoneCard>((_, _) => BuildPhoneCard())
        };
        phoneList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Phones"));
        phoneList.Bind(Visual.IsVisibleProperty, new Binding("HasPhones"));
        content.Children.Add(phoneList);

        var emailList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<EmailCard>((_, _) => BuildEmailCard())
        };
        emailList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Emails"));
        emailList.Bind(Visual.IsVisibleProperty, new Binding("HasEmails"));
        content.Children.Add(emailList);

        return card;
    }

    private static Border BuildBadge(string backgroundKey, string visiblePath, string textKey, string foregroundKey)
    {
        var badge = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 1, 7, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(badge, Border.BackgroundProperty, backgroundKey);
        badge.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

        var text = new TextBlock { FontSize = 11 };
        SetTranslated(text, TextBlock.TextProperty, textKey);
        BindResource(text, TextBlock.ForegroundProperty, foregroundKey);
        badge.Child = text;

        return badge;
    }

    private static TextBlock BuildDetailLine(string textPath, string visiblePath, bool wrap)
    {
        var line = new TextBlock { FontSize = 12 };
        line.Bind(TextBlock.TextProperty, new Binding(textPath));
        BindResource(line, TextBlock.ForegroundProperty, "TextMuted");
        if (wrap)
            line.TextWrapping = TextWrapping.Wrap;
        line.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return line;
    }

    /// <summary>
    /// Resolves to the nearest UserControl ancestor. For example, "EditPersonCommand" becomes
    /// "DataContext.EditPersonCommand" on that control, so a UserControl nested closer to the card
    /// would win.
    /// </summary>
    private static Binding ViewModelBinding(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// The resource observable follows the lookup under the key, so the property updates whenever
    /// that resource resolves to a new value.
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
        => target.Bind(property, target.GetResourceObservable(key));

    private static void SetTranslated(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // ProvideValue runs with no service provider. A binding result keeps the text live, and
        // any other value is set once.
        var value = new TrExtension { Key = key }.ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
