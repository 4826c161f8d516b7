/*
 * Builds the license window's entire visual tree in code rather than loading markup: a scrolling
 * column of cards above a fixed footer. Each card is made by a Build* method from small factory
 * helpers, and nearly all state comes from bindings whose paths name properties and commands on
 * the window's DataContext. Theme colours are attached as dynamic resources so they follow
 * resource changes, while localized strings are read once through Tr when the controls are
 * created. When the window opens, a LicenseViewModel DataContext is asked to refresh, and the
 * bindings then update the cards.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class LicenseWindow : Window
{
    /// <summary>
    /// Packed ARGB values for ImmutableSolidColorBrush. The first feeds both the "error" text style
    /// and the unavailable-ID message, and the second feeds the recovery notice border and the
    /// use-existing warning.
    /// </summary>
    private const uint ErrorColor = 0xFFD9534F;
    private const uint WarningColor = 0xFFB8862E;

    public LicenseWindow()
    {
        InitializeComponent();
        // Refreshing on Opened instead of in the constructor lets the caller set DataContext after
        // construction. If DataContext is not a LicenseViewModel, nothing is refreshed.
        Opened += async (_, _) =>
        {
            if (DataContext is LicenseViewModel vm)
                await vm.RefreshAsync();
        };
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Order matters here: the "error" style is added to Styles before the content is built, so the
    /// footer's class toggle has a matching selector. Row 0 ("*") gives the ScrollViewer all
    /// remaining height, and row 1 ("Auto") keeps the footer pinned at its natural height.
    /// </summary>
    private void InitializeComponent()
    {
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Focus Family/Assets/appicon.png")));
        Title = Tr("Nav_License");
        Width = 560;
        Height = 680;
        MinWidth = 460;
        MinHeight = 420;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        WithResource(this, TemplatedControl.BackgroundProperty, "AppBg");

        var errorStyle = new Style(x => x.OfType<TextBlock>().Class("error"));
        errorStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(ErrorColor)));
        Styles.Add(errorStyle);

        var content = Stack(14,
            BuildStatusCard(),
            BuildOwnProCard(),
            BuildSubscribeCard(),
            BuildWaitingCard(),
            BuildLicenseIdCard());
        content.Margin = new Thickness(24, 20, 24, 20);

        var scroll = new ScrollViewer { Content = content };
        Grid.SetRow(scroll, 0);

        var footer = BuildFooter();
        Grid.SetRow(footer, 1);

        var root = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
        root.Children.Add(scroll);
        root.Children.Add(footer);
        Content = root;
    }

    private static Control BuildStatusCard()
    {
        // Tier and status sit side by side in one Row. Only the status wraps, so a long status
        // text flows under itself rather than pushing the tier label away.
        var tier = WithBinding(new TextBlock { FontWeight = FontWeight.Bold }, TextBlock.TextProperty, "TierLabel");
        WithResource(tier, TextBlock.ForegroundProperty, "TextPrimary");

        var state = WithBinding(new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center },
            TextBlock.TextProperty, "StatusText");
        state.Classes.Add("muted");

        var expiry = WithBinding(MutedBoundText("ExpiryText"), Visual.IsVisibleProperty, "HasExpiry");
        var detail = WithBinding(MutedBoundText("DetailText"), Visual.IsVisibleProperty, "HasDetailText");
        var billing = WithBinding(Label("License_ErrBillingUnavailable"), Visual.IsVisibleProperty, "IsBillingUnavailable");

        // Enabled state comes from IsBusy through WhenIdle, while visibility is bound separately
        // to CanManageSubscription. Either flag alone can block the button.
        var manage = WhenIdle(ActionButton("License_ManageSubscription", "ManageSubscriptionCommand", 9, new Thickness(14, 7)));
        WithBinding(manage, Visual.IsVisibleProperty, "CanManageSubscription");
        manage.Margin = new Thickness(0, 6, 0, 0);

        return Card(Stack(6, Heading("Nav_License"), Row(8, tier, state), expiry, detail, billing, manage));
    }

    private static Control BuildOwnProCard()
    {
        var status = WithBinding(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "OwnProStatus");
        WithResource(status, TextBlock.ForegroundProperty, "TextPrimary");
        WithBinding(status, Visual.IsVisibleProperty, "HasOwnProStatus");

        var use = BrandButton(WhenIdle(ActionButton("License_OwnProUse", "UseOwnProCommand", 9, new Thickness(14, 7))));

        // The whole card is hidden unless CanUseOwnPro is true, and the status line inside it is
        // hidden unless HasOwnProStatus is true as well.
        return Card(Stack(8, Label("License_OwnProHint"), status, use), "CanUseOwnPro");
    }

    private static Control BuildSubscribeCard()
    {
        // The badge uses fixed brushes rather than dynamic resources, so it looks the same under
        // every theme.
        var badgeText = new TextBlock
        {
            Text = Tr("Pro_Badge"),
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFF0A363A)
        };
        var badge = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(6, 1),
            Background = new ImmutableSolidColorBrush(0xFFD8B46A),
            VerticalAlignment = VerticalAlignment.Center,
            Child = badgeText
        };

        // This is the same hint string the own-Pro card shows, but here it is gated by
        // ShowOwnProHint.
        var ownProHint = WithBinding(Label("License_OwnProHint"), Visual.IsVisibleProperty, "ShowOwnProHint");
        var body = WithResource(Label("License_SubscribeBody", muted: false), TextBlock.ForegroundProperty, "TextPrimary");

        var plans = new WrapPanel { Orientation = Orientation.Horizontal };
        plans.Children.Add(SubscribeButton("License_SubscribeMonthly", "SubscribeMonthlyCommand"));
        plans.Children.Add(SubscribeButton("License_SubscribeYearly", "SubscribeYearlyCommand"));

        return Card(Stack(10,
            Row(8, Heading("License_SubscribeHeading"), badge),
            ownProHint,
            body,
            plans,
            Label("License_SubscribeHint")), "ShowSubscribe");
    }

    private static Control BuildWaitingCard()
    {
        var progress = new ProgressBar { IsIndeterminate = true, Width = 60, VerticalAlignment = VerticalAlignment.Center };
        var waiting = WithResource(new TextBlock
        {
            Text = Tr("License_Waiting"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        }, TextBlock.ForegroundProperty, "TextPrimary");
        // No WhenIdle binding here, so this button is not disabled by IsBusy.
        var check = ActionButton("License_CheckNow", "CheckNowCommand", 9, new Thickness(12, 6));

        return Card(Row(10, progress, waiting, check), "IsWaitingForPayment");
    }

    private static Control BuildLicenseIdCard()
    {
        // The ID and its copy button appear only with HasLicenseId. The unavailable message has
        // its own IsLicenseIdUnavailable flag, so the view model decides whether they exclude each
        // other.
        var idRow = WithBinding(Columns(CodeText("LicenseId"), CopyButton("CopyLicenseIdCommand")),
            Visual.IsVisibleProperty, "HasLicenseId");

        var unavailable = WithBinding(new TextBlock
        {
            Text = Tr("License_IdUnavailable"),
            Foreground = new ImmutableSolidColorBrush(ErrorColor),
            TextWrapping = TextWrapping.Wrap
        }, Visual.IsVisibleProperty, "IsLicenseIdUnavailable");

        // Both this button and the Cancel button in the use-existing panel bind to
        // ToggleUseExistingCommand, so the same command both opens and closes that panel.
        var useExisting = ActionButton("License_UseExisting", "ToggleUseExistingCommand", 9, new Thickness(14, 7));
        useExisting.Margin = new Thickness(0, 4, 0, 0);

        return Card(Stack(8,
            Heading("License_IdLabel"),
            idRow,
            unavailable,
            Label("License_IdHint"),
            BuildRecoveryPanel(),
            useExisting,
            BuildUseExistingPanel()), "ShowLicenseId");
    }

    /// <summary>
    /// Everything here sits behind HasLicenseId at the outer stack, and each part also has its own
    /// flag. For example, the code panel needs both HasLicenseId and IsRecoveryCodeVisible to be
    /// true.
    /// </summary>
    private static Control BuildRecoveryPanel()
    {
        var show = ActionButton("License_ShowRecovery", "ShowRecoveryCommand", 9, new Thickness(14, 7));

        // TextBox.Text binds two-way by default, so each keystroke is written back to
        // RecoveryPassword. PasswordChar only masks the display.
        var password = WithBinding(new TextBox { PasswordChar = '•', Width = 180, CornerRadius = new CornerRadius(8) },
            TextBox.TextProperty, "RecoveryPassword");
        var confirm = ActionButton("License_ShowRecoveryConfirm", "ConfirmShowRecoveryCommand", 8, new Thickness(12, 6));
        // The biometric option reuses the "Bio_Label" text and appears only when
        // IsBiometricAvailable is true. The password confirm button beside it is always shown
        // inside the auth row.
        var biometric = WithBinding(ActionButton("Bio_Label", "BiometricShowRecoveryCommand", 8, new Thickness(12, 6)),
            Visual.IsVisibleProperty, "IsBiometricAvailable");
        var auth = WithBinding(Stack(8, Label("License_ShowRecoveryAuth"), Row(8, password, confirm, biometric)),
            Visual.IsVisibleProperty, "IsRecoveryAuthVisible");

        var noticeText = WithBinding(new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold },
            TextBlock.TextProperty, "RecoveryNotice");
        WithResource(noticeText, TextBlock.ForegroundProperty, "TextPrimary");
        var notice = WithBinding(new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 8),
            Background = new ImmutableSolidColorBrush(0x1FB8862E),
            BorderBrush = new ImmutableSolidColorBrush(WarningColor),
            BorderThickness = new Thickness(1),
            Child = noticeText
        }, Visual.IsVisibleProperty, "HasRecoveryNotice");

        // BrandButton wraps WhenIdle, so this button gets the brand background and is disabled
        // while IsBusy is true. Visibility is added afterwards from CanRotateRecovery.
        var rotate = BrandButton(WhenIdle(ActionButton("License_RotateRecovery", "RotateRecoveryCommand", 9, new Thickness(14, 7))));
        WithBinding(rotate, Visual.IsVisibleProperty, "CanRotateRecovery");

        var codeLabel = new TextBlock { Text = Tr("License_RecoveryCodeLabel") };
        codeLabel.Classes.Add("muted");
        // The recovery code is shown semibold in the monospaced selectable text, so it can also be
        // selected by hand next to the copy button.
        var code = Columns(CodeText("RecoveryCode", FontWeight.SemiBold), CopyButton("CopyRecoveryCodeCommand"));
        var codePanel = WithBinding(Stack(8, codeLabel, code, Label("License_RecoveryHint")),
            Visual.IsVisibleProperty, "IsRecoveryCodeVisible");

        return WithBinding(Stack(8, show, auth, notice, rotate, codePanel), Visual.IsVisibleProperty, "HasLicenseId");
    }

    private static Control BuildUseExistingPanel()
    {
        var id = WithBinding(new TextBox { Watermark = Tr("License_IdLabel"), CornerRadius = new CornerRadius(8) },
            TextBox.TextProperty, "ExistingLicenseId");
        // The recovery code input is masked like the password box, and it flows two-way into
        // ExistingRecoveryCode.
        var code = WithBinding(new TextBox
        {
            Watermark = Tr("License_RecoveryCodeLabel"),
            PasswordChar = '•',
            CornerRadius = new CornerRadius(8)
        }, TextBox.TextProperty, "ExistingRecoveryCode");
        var warning = new TextBlock
        {
            Text = Tr("License_UseExistingWarning"),
            TextWrapping = TextWrapping.Wrap,
            Foreground = new ImmutableSolidColorBrush(WarningColor)
        };

        var apply = BrandButton(WhenIdle(ActionButton("License_UseExistingApply", "ApplyExistingLicenseCommand", 9, new Thickness(14, 7))));
        var cancel = ActionButton("Common_Cancel", "ToggleUseExistingCommand", 9, new Thickness(14, 7));

        return WithBinding(Stack(8, Label("License_UseExistingHint"), id, code, warning, Row(8, apply, cancel)),
            Visual.IsVisibleProperty, "IsUseExistingVisible");
    }

    private static Control BuildFooter()
    {
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        WithBinding(status, TextBlock.TextProperty, "StatusMessage");
        WithBinding(status, Visual.IsVisibleProperty, "HasStatusMessage");
        // This binding uses Style priority instead of the default local-value priority. A local
        // value would outrank the "error" style's setter, and the error colour would never show.
        status.Bind(TextBlock.ForegroundProperty, status.GetResourceObservable("TextPrimary"), BindingPriority.Style);
        // The "error" class is added or removed as IsStatusError changes, which switches the
        // foreground through the style registered in InitializeComponent.
        status.BindClass("error", new Binding("IsStatusError"), null!);

        var refresh = WhenIdle(ActionButton("License_Refresh", "RefreshCommand", 9, new Thickness(14, 8)));
        // Close runs through the bound CloseCommand, not through a click handler on this window.
        var close = ActionButton("Common_Close", "CloseCommand", 9, new Thickness(14, 8));
        var actions = Row(8, refresh, close);
        actions.Margin = new Thickness(12, 0, 0, 0);

        var footer = new Border
        {
            Padding = new Thickness(24, 12),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = Columns(status, actions)
        };
        return WithResource(footer, Border.BorderBrushProperty, "Hairline");
    }

    /// <summary>
    /// Looks up a string through the shared TrService instance. The result is assigned as plain
    /// text, so built controls keep the string from creation time.
    /// </summary>
    private static string Tr(string key) => TrService.Instance.Tr(key);

    /// <summary>
    /// Returns the same target so calls can be nested inline. The binding has no explicit source,
    /// so it resolves against the inherited DataContext.
    /// </summary>
    private static T WithBinding<T>(T target, AvaloniaProperty property, string path) where T : AvaloniaObject
    {
        target.Bind(property, new Binding(path));
        return target;
    }

    private static T WithResource<T>(T target, AvaloniaProperty property, string resourceKey) where T : AvaloniaObject
    {
        // DynamicResourceExtension re-resolves the key from the control's resource scope. A theme
        // or resource change therefore updates the property without rebuilding the tree.
        target.Bind(property, new DynamicResourceExtension(resourceKey));
        return target;
    }

    private static TextBlock Heading(string key)
    {
        var heading = new TextBlock { Text = Tr(key) };
        heading.Classes.Add("h2");
        return heading;
    }

    private static TextBlock Label(string key, bool muted = true)
    {
        var label = new TextBlock { Text = Tr(key), TextWrapping = TextWrapping.Wrap };
        if (muted)
            label.Classes.Add("muted");
        return label;
    }

    /// <summary>
    /// This is the bound counterpart of Label: the text comes from a property path instead of a
    /// translation key.
    /// </summary>
    private static TextBlock MutedBoundText(string path)
    {
        var text = WithBinding(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, path);
        text.Classes.Add("muted");
        return text;
    }

    /// <summary>
    /// A SelectableTextBlock lets the user select and copy the value. The font list falls back from
    /// left to right. When weight is null, the default weight is kept.
    /// </summary>
    private static SelectableTextBlock CodeText(string path, FontWeight? weight = null)
    {
        var text = new SelectableTextBlock
        {
            FontFamily = new FontFamily("Menlo, Consolas, monospace"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        if (weight is { } fontWeight)
            text.FontWeight = fontWeight;
        WithBinding(text, TextBlock.TextProperty, path);
        return WithResource(text, TextBlock.ForegroundProperty, "TextPrimary");
    }

    /// <summary>
    /// The "card" class carries the card look. When visibleWhen is given, the whole card shows or
    /// hides from that property path.
    /// </summary>
    private static Border Card(Control child, string? visibleWhen = null)
    {
        var card = new Border { Child = child };
        card.Classes.Add("card");
        if (visibleWhen is not null)
            WithBinding(card, Visual.IsVisibleProperty, visibleWhen);
        return card;
    }

    private static StackPanel Stack(double spacing, params Control[] children)
    {
        var panel = new StackPanel { Spacing = spacing };
        panel.Children.AddRange(children);
        return panel;
    }

    private static StackPanel Row(double spacing, params Control[] children)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = spacing };
        panel.Children.AddRange(children);
        return panel;
    }

    /// <summary>
    /// The left control takes all spare width ("*"), and the right one keeps its natural size
    /// ("Auto"). This keeps copy buttons and footer actions against the right edge.
    /// </summary>
    private static Grid Columns(Control left, Control right)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetColumn(left, 0);
        Grid.SetColumn(right, 1);
        grid.Children.Add(left);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>
    /// The label text is fixed from Tr, while the command comes from the binding path. Callers
    /// choose the corner radius and padding, for example 9 with (14, 7) for most buttons and 8 with
    /// (12, 6) for the smaller ones.
    /// </summary>
    private static Button ActionButton(string key, string command, double cornerRadius, Thickness padding)
    {
        var button = new Button
        {
            Content = Tr(key),
            CornerRadius = new CornerRadius(cornerRadius),
            Padding = padding
        };
        return WithBinding(button, Button.CommandProperty, command);
    }

    private static Button CopyButton(string command)
    {
        var button = ActionButton("License_Copy", command, 8, new Thickness(12, 6));
        button.Margin = new Thickness(10, 0, 0, 0);
        return button;
    }

    private static Button SubscribeButton(string key, string command)
    {
        // Same stacking as the other brand buttons. The right and bottom margins space the plans
        // apart when the WrapPanel moves one to a new line.
        var button = BrandButton(WhenIdle(ActionButton(key, command, 9, new Thickness(16, 8))));
        button.Margin = new Thickness(0, 0, 10, 6);
        return button;
    }

    /// <summary>
    /// The "!" prefix is the binding path's negation operator, so the button is enabled only while
    /// IsBusy is false.
    /// </summary>
    private static Button WhenIdle(Button button) =>
        WithBinding(button, InputElement.IsEnabledProperty, "!IsBusy");

    private static Button BrandButton(Button button)
    {
        WithResource(button, TemplatedControl.BackgroundProperty, "Brand");
        // The foreground is a fixed white, while the background follows the "Brand" resource.
        button.Foreground = Brushes.White;
        return button;
    }
}
