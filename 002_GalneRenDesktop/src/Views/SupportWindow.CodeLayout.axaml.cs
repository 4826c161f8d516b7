/*
 * Builds a support-request window entirely in code as a four-panel wizard (choose a kind, fill in
 * a form, review, result), all stacked in one scrolling panel. Each panel's visibility is bound to
 * a flag on the data context, so the data context decides which panel shows. Texts, commands and
 * states come from three helpers: BindTo binds to a data-context path, Tr supplies localized
 * strings and Res supplies theme resources. Small static factories keep buttons, cards, captions
 * and hints styled the same way. OnCopy is the only event handler: it asks the view model for a
 * report bundle, puts it on the clipboard and then tells the view model.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class SupportWindow : Window
{
    /// <summary>
    /// Builds the whole visual tree at once; the path bindings only resolve after a DataContext is
    /// assigned.
    /// </summary>
    public SupportWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets up the window's icon, localized title, a fixed 760 by 800 size centred on the owner and
    /// a themed background. It then adds the heading, the four step panels, a status card and a
    /// Close button to a StackPanel inside a ScrollViewer, so long forms can scroll.
    /// </summary>
    private void InitializeComponent()
    {
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Focus Family/Assets/appicon.png")));
        Tr(this, TitleProperty, "Support_Title");
        Width = 760;
        Height = 800;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Res(this, BackgroundProperty, "AppBg");

        var root = new StackPanel { Margin = new Thickness(24), Spacing = 12 };
        Content = new ScrollViewer { Content = root };

        var heading = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 20 };
        Tr(heading, TextBlock.TextProperty, "Support_Title");
        Res(heading, TextBlock.ForegroundProperty, "TextPrimary");
        root.Children.Add(heading);

        root.Children.Add(BuildKindStep());
        root.Children.Add(BuildFormStep());
        root.Children.Add(BuildReviewStep());
        root.Children.Add(BuildResultStep());

        var statusText = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        BindTo(statusText, TextBlock.TextProperty, "StatusMessage");
        Res(statusText, TextBlock.ForegroundProperty, "TextPrimary");
        var statusCard = Card(statusText);
        BindTo(statusCard, IsVisibleProperty, "HasStatus");
        root.Children.Add(statusCard);

        var close = SecondaryButton("Common_Close", "CloseCommand");
        BindTo(close, IsVisibleProperty, "IsKindStep");
        close.HorizontalAlignment = HorizontalAlignment.Left;
        root.Children.Add(close);
    }

    /// <summary>
    /// First step: a highlighted privacy notice, then four buttons that each pick a report kind
    /// through a view-model command.
    /// </summary>
    private Control BuildKindStep()
    {
        var step = new StackPanel { Spacing = 12 };
        // Shown only while IsKindStep is true; every other panel binds its own step flag the same
        // way.
        BindTo(step, IsVisibleProperty, "IsKindStep");

        var noDataTitle = new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        Tr(noDataTitle, TextBlock.TextProperty, "Support_NoDataTitle");
        Res(noDataTitle, TextBlock.ForegroundProperty, "TextPrimary");

        var noDataBody = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Tr(noDataBody, TextBlock.TextProperty, "Support_NoDataBody");
        Res(noDataBody, TextBlock.ForegroundProperty, "TextPrimary");

        var privacy = new Button
        {
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(14, 7),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Tr(privacy, ContentControl.ContentProperty, "Support_PrivacyLink");
        BindTo(privacy, Button.CommandProperty, "OpenPrivacyCommand");
        Tr(privacy, AutomationProperties.NameProperty, "Support_PrivacyLink");

        // The notice reuses the card style but gets a 2-pixel Brand border. Local values and
        // bindings take precedence over class style setters, so this border wins over any border
        // the card style sets.
        var notice = Card(new StackPanel { Spacing = 8, Children = { noDataTitle, noDataBody, privacy } });
        Res(notice, Border.BorderBrushProperty, "Brand");
        notice.BorderThickness = new Thickness(2);
        step.Children.Add(notice);

        var chooseKind = Caption("Support_ChooseKind");
        chooseKind.Classes.Add("h2");
        step.Children.Add(chooseKind);

        // Columns and rows at index 1 are 12-pixel gaps, so the buttons sit at indices 0 and 2.
        // This gives a 2 by 2 layout: bug top-left, feature top-right, security bottom-left,
        // contact bottom-right.
        var kinds = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,12,*"),
            RowDefinitions = new RowDefinitions("Auto,12,Auto")
        };
        // The arguments after the hint key are row, then column, matching Place.
        kinds.Children.Add(KindButton("ChooseBugCommand", "Support_Kind_Bug", "Support_KindHint_Bug", 0, 0));
        kinds.Children.Add(KindButton("ChooseFeatureCommand", "Support_Kind_Feature", "Support_KindHint_Feature", 0, 2));
        kinds.Children.Add(KindButton("ChooseSecurityCommand", "Support_Kind_Security", "Support_KindHint_Security", 2, 0));
        kinds.Children.Add(KindButton("ChooseContactCommand", "Support_Kind_Contact", "Support_KindHint_Contact", 2, 2));
        step.Children.Add(kinds);

        return step;
    }

    /// <summary>
    /// Second step: a form whose heading, intro and description label come from the view model.
    /// Fields specific to one kind are grouped in panels that show or hide by kind flags.
    /// </summary>
    private Control BuildFormStep()
    {
        var step = new StackPanel { Spacing = 8 };
        BindTo(step, IsVisibleProperty, "IsFormStep");

        var heading = new TextBlock();
        BindTo(heading, TextBlock.TextProperty, "FormHeading");
        heading.Classes.Add("h2");
        step.Children.Add(heading);

        var intro = new TextBlock { TextWrapping = TextWrapping.Wrap };
        BindTo(intro, TextBlock.TextProperty, "FormIntro");
        Res(intro, TextBlock.ForegroundProperty, "TextPrimary");
        step.Children.Add(Card(intro));

        step.Children.Add(Hint("Support_NoNames"));

        // Category, severity and component pickers, shown only for security reports.
        var security = new StackPanel { Spacing = 8 };
        BindTo(security, IsVisibleProperty, "IsSecurity");
        security.Children.Add(Caption("SecRep_Category"));
        security.Children.Add(Choice("SecurityCategories", "SelectedCategoryIndex", "SecRep_Category"));
        security.Children.Add(Caption("SecRep_Severity"));
        security.Children.Add(Choice("Severities", "SelectedSeverityIndex", "SecRep_Severity"));
        security.Children.Add(Caption("SecRep_Component"));
        security.Children.Add(Choice("Components", "SelectedComponentIndex", "SecRep_Component"));
        step.Children.Add(security);

        step.Children.Add(Caption("Support_TitleField"));
        // MaxLength stops typing at 160 characters; it does not validate text that the bound value
        // sets.
        var title = new TextBox { MaxLength = 160 };
        BindTo(title, TextBox.TextProperty, "ReportTitle");
        Tr(title, AutomationProperties.NameProperty, "Support_TitleField");
        step.Children.Add(title);

        var descriptionLabel = new TextBlock();
        BindTo(descriptionLabel, TextBlock.TextProperty, "DescriptionLabel");
        step.Children.Add(descriptionLabel);
        var description = MultiLineBox("Description", 140);
        // The accessible name is bound to the same DescriptionLabel path as the visible label, so
        // screen readers follow the label's wording.
        BindTo(description, AutomationProperties.NameProperty, "DescriptionLabel");
        step.Children.Add(description);

        var details = new StackPanel { Spacing = 8 };
        BindTo(details, IsVisibleProperty, "ShowDetails");
        var detailsLabel = new TextBlock();
        BindTo(detailsLabel, TextBlock.TextProperty, "DetailsLabel");
        details.Children.Add(detailsLabel);
        var detailsBox = MultiLineBox("Details", 100);
        BindTo(detailsBox, AutomationProperties.NameProperty, "DetailsLabel");
        details.Children.Add(detailsBox);
        step.Children.Add(details);

        // The expected-behaviour box appears only for bugs, and the benefit box below it only for
        // features.
        var expected = new StackPanel { Spacing = 8 };
        BindTo(expected, IsVisibleProperty, "IsBug");
        expected.Children.Add(Caption("Support_Expected"));
        var expectedBox = MultiLineBox("Expected", 90);
        Tr(expectedBox, AutomationProperties.NameProperty, "Support_Expected");
        expected.Children.Add(expectedBox);
        step.Children.Add(expected);

        var benefit = new StackPanel { Spacing = 8 };
        BindTo(benefit, IsVisibleProperty, "IsFeature");
        benefit.Children.Add(Caption("Support_Benefit"));
        var benefitBox = MultiLineBox("Benefit", 90);
        Tr(benefitBox, AutomationProperties.NameProperty, "Support_Benefit");
        benefit.Children.Add(benefitBox);
        step.Children.Add(benefit);

        step.Children.Add(Caption("Support_ReplyEmail"));
        var replyEmail = new TextBox { MaxLength = 120 };
        BindTo(replyEmail, TextBox.TextProperty, "ReplyEmail");
        Tr(replyEmail, AutomationProperties.NameProperty, "Support_ReplyEmail");
        step.Children.Add(replyEmail);
        step.Children.Add(Hint("Support_ReplyEmailHint"));

        // Check is a PrimaryButton, so it is disabled while IsBusy is true; Back stays enabled.
        step.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 6, 0, 0),
            Children =
            {
                SecondaryButton("Common_Back", "BackCommand"),
                PrimaryButton("Support_Check", "CheckCommand")
            }
        });

        return step;
    }

    /// <summary>
    /// Third step: shows recipient, reference and an editable subject. It then lists the technical
    /// fields and an editable body before sending.
    /// </summary>
    private Control BuildReviewStep()
    {
        var step = new StackPanel { Spacing = 8 };
        BindTo(step, IsVisibleProperty, "IsReviewStep");

        var heading = Caption("Support_ReviewTitle");
        heading.Classes.Add("h2");
        step.Children.Add(heading);
        step.Children.Add(Hint("Support_ReviewHint"));

        // Column 1 is a 16-pixel gap between labels (Auto width) and values (remaining width).
        // Rows 1 and 3 are 6-pixel gaps, so the entries use rows 0, 2 and 4.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,16,*"),
            RowDefinitions = new RowDefinitions("Auto,6,Auto,6,Auto")
        };

        var recipientLabel = Caption("Support_Recipient");
        recipientLabel.Classes.Add("muted");
        Place(recipientLabel, 0, 0);
        grid.Children.Add(recipientLabel);

        var recipient = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        BindTo(recipient, TextBlock.TextProperty, "Recipient");
        Place(recipient, 0, 2);
        grid.Children.Add(recipient);

        var referenceLabel = Caption("Support_Reference");
        referenceLabel.Classes.Add("muted");
        Place(referenceLabel, 2, 0);
        grid.Children.Add(referenceLabel);

        // The comma list gives fallback families, used in order when a font is not installed.
        var reference = new SelectableTextBlock { FontFamily = new FontFamily("Menlo,Consolas,monospace") };
        BindTo(reference, TextBlock.TextProperty, "Reference");
        Place(reference, 2, 2);
        grid.Children.Add(reference);

        var subjectLabel = Caption("Support_Subject");
        subjectLabel.Classes.Add("muted");
        Place(subjectLabel, 4, 0);
        grid.Children.Add(subjectLabel);

        var subject = new TextBox { MaxLength = 160 };
        BindTo(subject, TextBox.TextProperty, "Subject");
        Place(subject, 4, 2);
        grid.Children.Add(subject);

        step.Children.Add(Card(grid));

        var fieldsHeading = Caption("Support_TechnicalFields");
        fieldsHeading.FontWeight = FontWeight.SemiBold;
        step.Children.Add(fieldsHeading);

        // Each SupportFieldRow item is rendered by BuildFieldRow. The template's second argument
        // is ignored.
        var fields = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ViewModels.SupportFieldRow>((row, _) => BuildFieldRow(row))
        };
        BindTo(fields, ItemsControl.ItemsSourceProperty, "TechnicalFields");
        step.Children.Add(Card(fields));

        var bodyHeading = Caption("Support_Body");
        bodyHeading.FontWeight = FontWeight.SemiBold;
        step.Children.Add(bodyHeading);

        // A monospaced multi-line box with a 220-pixel minimum height, for editing the message
        // body before sending.
        var body = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 220,
            FontFamily = new FontFamily("Menlo,Consolas,monospace"),
            FontSize = 12
        };
        BindTo(body, TextBox.TextProperty, "Body");
        Tr(body, AutomationProperties.NameProperty, "Support_Body");
        step.Children.Add(body);

        step.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 6, 0, 0),
            Children =
            {
                SecondaryButton("Common_Back", "BackCommand"),
                PrimaryButton("Support_Send", "SendCommand")
            }
        });

        return step;
    }

    /// <summary>
    /// Last step: shows the result message. When ShowFallback is true it also offers the fallback
    /// address, a copy button and a send-by-mail command.
    /// </summary>
    private Control BuildResultStep()
    {
        var step = new StackPanel { Spacing = 10 };
        BindTo(step, IsVisibleProperty, "IsResultStep");

        var result = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        BindTo(result, TextBlock.TextProperty, "ResultMessage");
        Res(result, TextBlock.ForegroundProperty, "TextPrimary");
        step.Children.Add(Card(result));

        var fallback = new StackPanel { Spacing = 8 };
        BindTo(fallback, IsVisibleProperty, "ShowFallback");
        fallback.Children.Add(Hint("Support_FallbackHint"));

        var address = new SelectableTextBlock();
        BindTo(address, TextBlock.TextProperty, "FallbackAddress");
        fallback.Children.Add(address);

        // Copy uses a Click handler rather than a bound command because OnCopy needs this window's
        // TopLevel clipboard.
        var copy = new Button { CornerRadius = new CornerRadius(9), Padding = new Thickness(16, 8) };
        Tr(copy, ContentControl.ContentProperty, "Support_CopyText");
        copy.Click += OnCopy;

        fallback.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { copy, SecondaryButton("Support_SendByMail", "SendByMailCommand") }
        });
        step.Children.Add(fallback);

        // Back appears only when CanGoBack is true; Close is always shown in this step.
        var back = SecondaryButton("Common_Back", "BackCommand");
        BindTo(back, IsVisibleProperty, "CanGoBack");

        step.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { back, SecondaryButton("Common_Close", "CloseCommand") }
        });

        return step;
    }

    /// <summary>
    /// A full-width, left-aligned button stacking a bold title over a muted hint. It is placed in
    /// the grid cell given by row and column and named for accessibility by its title key.
    /// </summary>
    private static Button KindButton(string command, string titleKey, string hintKey, int row, int column)
    {
        var title = Caption(titleKey);
        title.FontWeight = FontWeight.SemiBold;

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 12),
            Content = new StackPanel { Spacing = 4, Children = { title, Hint(hintKey) } }
        };
        Place(button, row, column);
        BindTo(button, Button.CommandProperty, command);
        Tr(button, AutomationProperties.NameProperty, titleKey);
        return button;
    }

    private static Button SecondaryButton(string key, string command)
    {
        var button = new Button { CornerRadius = new CornerRadius(9), Padding = new Thickness(16, 8) };
        Tr(button, ContentControl.ContentProperty, key);
        BindTo(button, Button.CommandProperty, command);
        return button;
    }

    /// <summary>
    /// White text on the Brand background. The path "!IsBusy" uses binding negation, so the button
    /// is enabled only while IsBusy is false.
    /// </summary>
    private static Button PrimaryButton(string key, string command)
    {
        var button = new Button
        {
            Foreground = Brushes.White,
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(18, 8)
        };
        Tr(button, ContentControl.ContentProperty, key);
        BindTo(button, Button.CommandProperty, command);
        BindTo(button, IsEnabledProperty, "!IsBusy");
        Res(button, BackgroundProperty, "Brand");
        return button;
    }

    /// <summary>
    /// Binds both the item list and the selected index to view-model paths, so a selection is
    /// reported by position, not by item.
    /// </summary>
    private static ComboBox Choice(string items, string selectedIndex, string key)
    {
        var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        BindTo(combo, ItemsControl.ItemsSourceProperty, items);
        BindTo(combo, ComboBox.SelectedIndexProperty, selectedIndex);
        Tr(combo, AutomationProperties.NameProperty, key);
        return combo;
    }

    /// <summary>
    /// A fixed-height, wrapping box that accepts Enter as a newline and binds its text to the given
    /// path.
    /// </summary>
    private static TextBox MultiLineBox(string path, double height)
    {
        var box = new TextBox { AcceptsReturn = true, Height = height, TextWrapping = TextWrapping.Wrap };
        BindTo(box, TextBox.TextProperty, path);
        return box;
    }

    /// <summary>
    /// Wraps a control in a Border carrying the "card" style class; all visual styling comes from
    /// that class.
    /// </summary>
    private static Border Card(Control child)
    {
        var card = new Border { Child = child };
        card.Classes.Add("card");
        return card;
    }

    private static TextBlock Caption(string key)
    {
        var caption = new TextBlock();
        Tr(caption, TextBlock.TextProperty, key);
        return caption;
    }

    /// <summary>
    /// A caption with the "muted" class that wraps; used for secondary explanatory text.
    /// </summary>
    private static TextBlock Hint(string key)
    {
        var hint = Caption(key);
        hint.Classes.Add("muted");
        hint.TextWrapping = TextWrapping.Wrap;
        return hint;
    }

    /// <summary>
    /// Only sets the attached Grid row and column; this has an effect only when the control's
    /// parent is a Grid.
    /// </summary>
    private static void Place(Control control, int row, int column)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
    }

    /// <summary>
    /// The Binding has no source, so it resolves against the target's DataContext and uses the
    /// property's default binding mode.
    /// </summary>
    private static void BindTo(AvaloniaObject target, AvaloniaProperty property, string path) =>
        target.Bind(property, new Binding(path));

    /// <summary>
    /// The resource observable pushes a new value whenever the resource lookup changes, for example
    /// after a theme switch.
    /// </summary>
    private static void Res(StyledElement target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    /// <summary>
    /// Runs the localization markup extension by hand. If it returns a binding, the target stays
    /// live and follows language changes. Any other value is set once as a fixed value.
    /// </summary>
    private static void Tr(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TrExtension { Key = key }.ProvideValue(new ValueTarget(target, property));
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider that lets the markup extension learn the target object and
    /// property. It answers only requests for IProvideValueTarget and returns null for every other
    /// service type.
    /// </summary>
    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }

    /// <summary>
    /// An async void event handler. It does nothing when the DataContext is not a
    /// SupportWindowViewModel, or when no TopLevel or clipboard is available.
    /// </summary>
    private async void OnCopy(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not ViewModels.SupportWindowViewModel vm)
            return;

        try
        {
            var bundle = vm.CreateReportBundle();
            var top = TopLevel.GetTopLevel(this);
            var clipboard = top?.Clipboard;
            if (clipboard is not null)
            {
                // HandleCopy runs only after the clipboard write completes, so the view model is
                // not told about a copy that failed.
                await clipboard.SetTextAsync(bundle);
                vm.HandleCopy();
            }
        }
        catch { /* clipboard may be unavailable - UI simply does nothing */ }
    }
}
