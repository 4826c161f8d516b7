/*
 * Builds the time-entry editor window in code, binding controls by property name to the view model
 * set as DataContext. The constructor lets the view model close this window and ask, through a
 * modal dialog, to confirm an unlock. Tr and Res supply localized text and resource bindings.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using GalneRen.Desktop.Controls;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TimeEditorWindow : Window
{
    // Parameterloser Konstruktor nur fuer den AXAML-Designer-Host.
    // Zur Laufzeit wird der Konstruktor mit ViewModel unten aufgerufen.
    public TimeEditorWindow() : this(null!) { }

    public TimeEditorWindow(TimeEditorViewModel vm)
    {
        InitializeComponent();

        // The designer constructor passes null, so both callbacks are wired only when a real view
        // model exists.
        if (vm is not null)
        {
            DataContext = vm;

            vm.RequestClose += (result) => Close(result);

            vm.RequestConfirmUnlock = async () =>
            {
                var dialog = new UnlockEmploymentWindow();
                // The dialog is modal over this window, and its bool result is returned to the
                // view model.
                return await dialog.ShowDialog<bool>(this);
            };
        }
    }

    private void InitializeComponent()
    {
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Focus Family/Assets/appicon.png")));
        Tr(this, TitleProperty, "Editor_TitleTime");
        Width = 620;
        Height = 860;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        this[!BackgroundProperty] = Res("AppBg");

        var descriptionBox = new TextBox
        {
            Name = "DescriptionBox",
            [!TextBox.TextProperty] = new Binding("Description"),
            AcceptsReturn = true,
            Height = 80,
            TextWrapping = TextWrapping.Wrap,
            CornerRadius = new CornerRadius(8),
        };

        var noteBox = new TextBox
        {
            Name = "NoteBox",
            [!TextBox.TextProperty] = new Binding("Note"),
            AcceptsReturn = true,
            Height = 70,
            TextWrapping = TextWrapping.Wrap,
            CornerRadius = new CornerRadius(8),
        };

        var signatureImageView = new Image
        {
            Name = "SignatureImageView",
            [!Image.SourceProperty] = new Binding("SignatureImage"),
            MaxHeight = 120,
            MaxWidth = 420,
            Stretch = Stretch.Uniform,
        };

        var form = new StackPanel
        {
            Spacing = 12,
            [!IsEnabledProperty] = new Binding("CanEdit"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        Label("Time_Activity"),
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Activities"),
                            [!ComboBox.SelectedIndexProperty] = new Binding("SelectedActivityIndex"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        },
                    },
                },
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        Label("Editor_Case"),
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Cases"),
                            [!ComboBox.SelectedIndexProperty] = new Binding("SelectedCaseIndex"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        },
                    },
                },
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        Label("Time_Measure"),
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Measures"),
                            [!ComboBox.SelectedIndexProperty] = new Binding("SelectedMeasureIndex"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        },
                    },
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,12,*"),
                    Children =
                    {
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 0,
                            Spacing = 6,
                            Children =
                            {
                                Label("Editor_Date"),
                                new DatePicker
                                {
                                    [!DatePicker.SelectedDateProperty] = new Binding("Date"),
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 2,
                            Spacing = 6,
                            Children =
                            {
                                Label("Contact_Mode"),
                                new ComboBox
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("ContactModes"),
                                    [!ComboBox.SelectedIndexProperty] = new Binding("SelectedContactModeIndex"),
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                },
                            },
                        },
                    },
                },
                Tr(new CheckBox
                {
                    [!CheckBox.IsCheckedProperty] = new Binding("UseTimes"),
                }, ContentControl.ContentProperty, "Time_UseTimes"),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*"),
                    [!IsVisibleProperty] = new Binding("UseTimes"),
                    Children =
                    {
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 0,
                            Spacing = 6,
                            Margin = new Thickness(0, 0, 6, 0),
                            Children =
                            {
                                Label("Time_Start"),
                                new TimePicker
                                {
                                    [!TimePicker.SelectedTimeProperty] = new Binding("StartTime"),
                                    ClockIdentifier = "24HourClock",
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Spacing = 6,
                            Margin = new Thickness(6, 0, 0, 0),
                            Children =
                            {
                                Label("Time_End"),
                                new TimePicker
                                {
                                    [!TimePicker.SelectedTimeProperty] = new Binding("EndTime"),
                                    ClockIdentifier = "24HourClock",
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                },
                            },
                        },
                    },
                },
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        Label("Editor_Minutes"),
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                            Children =
                            {
                                new TextBox
                                {
                                    [Grid.ColumnProperty] = 0,
                                    [!TextBox.TextProperty] = new Binding("MinutesText"),
                                    CornerRadius = new CornerRadius(8),
                                },
                                Tr(new Button
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Margin = new Thickness(8, 0, 0, 0),
                                    CornerRadius = new CornerRadius(8),
                                    Padding = new Thickness(12, 6),
                                    [!Button.CommandProperty] = new Binding("ToggleTimerCommand"),
                                    [!IsVisibleProperty] = new Binding("!IsTimerRunning"),
                                }, ContentControl.ContentProperty, "Time_TimerStart"),
                                Tr(new Button
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Margin = new Thickness(8, 0, 0, 0),
                                    CornerRadius = new CornerRadius(8),
                                    Padding = new Thickness(12, 6),
                                    [!Button.CommandProperty] = new Binding("ToggleTimerCommand"),
                                    [!IsVisibleProperty] = new Binding("IsTimerRunning"),
                                }, ContentControl.ContentProperty, "Time_TimerStop"),
                                new TextBlock
                                {
                                    [Grid.ColumnProperty] = 2,
                                    Margin = new Thickness(10, 0, 0, 0),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    [!TextBlock.TextProperty] = new Binding("TimerText"),
                                    [!TextBlock.ForegroundProperty] = Res("TextMuted"),
                                },
                            },
                        },
                    },
                },
                new Border
                {
                    Classes = { "card" },
                    Padding = new Thickness(10, 8),
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("DurationInfo"),
                        Classes = { "muted" },
                        TextWrapping = TextWrapping.Wrap,
                    },
                },
                new Border
                {
                    Classes = { "card" },
                    Padding = new Thickness(12, 10),
                    [!IsVisibleProperty] = new Binding("HasTrip"),
                    Child = new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            Tr(new TextBlock { Classes = { "h2" } }, TextBlock.TextProperty, "Trip_Section"),
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("TripSummary"),
                                [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                                TextWrapping = TextWrapping.Wrap,
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("TripNote"),
                                Classes = { "muted" },
                                TextWrapping = TextWrapping.Wrap,
                                [!IsVisibleProperty] = new Binding("TripNote") { Converter = StringConverters.IsNotNullOrEmpty },
                            },
                            new RouteSketchControl
                            {
                                [!RouteSketchControl.PointsProperty] = new Binding("TripPoints"),
                                Height = 220,
                                [!IsVisibleProperty] = new Binding("HasTripPoints"),
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("TripSource"),
                                Classes = { "muted" },
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap,
                            },
                        },
                    },
                },
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Children =
                            {
                                Tr(new TextBlock
                                {
                                    [Grid.ColumnProperty] = 0,
                                    Classes = { "muted" },
                                    VerticalAlignment = VerticalAlignment.Center,
                                }, TextBlock.TextProperty, "Activity_Description"),
                                Tr(new Button
                                {
                                    [Grid.ColumnProperty] = 1,
                                    [!Button.CommandProperty] = new Binding("ChoosePhraseCommand"),
                                    CornerRadius = new CornerRadius(8),
                                    Padding = new Thickness(10, 4),
                                    FontSize = 12,
                                }, ContentControl.ContentProperty, "Activity_ChoosePhrase"),
                            },
                        },
                        descriptionBox,
                    },
                },
                new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        Label("Editor_Note"),
                        noteBox,
                    },
                },
            },
        };

        var signatureCard = new Border
        {
            Classes = { "card" },
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            Tr(new TextBlock
                            {
                                [Grid.ColumnProperty] = 0,
                                Classes = { "h2" },
                                VerticalAlignment = VerticalAlignment.Center,
                            }, TextBlock.TextProperty, "Signature_Section"),
                            new Border
                            {
                                [Grid.ColumnProperty] = 1,
                                CornerRadius = new CornerRadius(7),
                                Padding = new Thickness(9, 3),
                                [!Border.BackgroundProperty] = Res("SurfaceAlt"),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SignatureStatus"),
                                    FontSize = 12,
                                    [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                                },
                            },
                        },
                    },
                    new Border
                    {
                        Background = new ImmutableSolidColorBrush(0x22E0A400),
                        BorderBrush = new ImmutableSolidColorBrush(0xFFE0A400),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(10, 8),
                        [!IsVisibleProperty] = new Binding("SignatureHint") { Converter = StringConverters.IsNotNullOrEmpty },
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("SignatureHint"),
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                            FontSize = 12,
                        },
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("SignatureInfo"),
                        Classes = { "muted" },
                        FontSize = 12,
                        TextWrapping = TextWrapping.Wrap,
                        [!IsVisibleProperty] = new Binding("SignatureInfo") { Converter = StringConverters.IsNotNullOrEmpty },
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("SignatureSignedAt"),
                        Classes = { "muted" },
                        FontSize = 12,
                        [!IsVisibleProperty] = new Binding("SignatureSignedAt") { Converter = StringConverters.IsNotNullOrEmpty },
                    },
                    new Border
                    {
                        Background = Brushes.White,
                        [!Border.BorderBrushProperty] = Res("Hairline"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(8),
                        Padding = new Thickness(8),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        [!IsVisibleProperty] = new Binding("HasSignatureImage"),
                        Child = signatureImageView,
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        [!IsVisibleProperty] = new Binding("HasSignature"),
                        Children =
                        {
                            new Border
                            {
                                CornerRadius = new CornerRadius(7),
                                Padding = new Thickness(9, 3),
                                [!Border.BackgroundProperty] = Res("BrandSoft"),
                                [!IsVisibleProperty] = new Binding("IsSignatureValid"),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SignatureVerification"),
                                    FontSize = 12,
                                    [!TextBlock.ForegroundProperty] = Res("Brand"),
                                },
                            },
                            new Border
                            {
                                CornerRadius = new CornerRadius(7),
                                Padding = new Thickness(9, 3),
                                Background = new ImmutableSolidColorBrush(0x22D9534F),
                                [!IsVisibleProperty] = new Binding("IsSignatureInvalid"),
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SignatureVerification"),
                                    FontSize = 12,
                                    Foreground = new ImmutableSolidColorBrush(0xFFD9534F),
                                    TextWrapping = TextWrapping.Wrap,
                                    MaxWidth = 460,
                                },
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("SignatureVerification"),
                                Classes = { "muted" },
                                FontSize = 12,
                                TextWrapping = TextWrapping.Wrap,
                                MaxWidth = 460,
                                VerticalAlignment = VerticalAlignment.Center,
                                [!IsVisibleProperty] = new Binding("!HasSignatureImage"),
                            },
                        },
                    },
                    Tr(new Expander
                    {
                        [!IsVisibleProperty] = new Binding("HasSignatureSummary"),
                        IsExpanded = false,
                        Content = new StackPanel
                        {
                            Spacing = 6,
                            Children =
                            {
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SignatureSummary"),
                                    FontSize = 12,
                                    FontFamily = new FontFamily("Menlo, Consolas, monospace"),
                                    TextWrapping = TextWrapping.Wrap,
                                    [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                                },
                                Tr(new TextBlock
                                {
                                    Classes = { "muted" },
                                    FontSize = 11,
                                }, TextBlock.TextProperty, "Signature_Immutable"),
                            },
                        },
                    }, Expander.HeaderProperty, "Signature_SummaryTitle"),
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        [!IsVisibleProperty] = new Binding("CanEdit"),
                        Children =
                        {
                            Tr(new Button
                            {
                                [!Button.CommandProperty] = new Binding("CollectSignatureCommand"),
                                [!IsEnabledProperty] = new Binding("CanCollectSignature"),
                                [!IsVisibleProperty] = new Binding("!HasSignature"),
                                [!Button.BackgroundProperty] = Res("Brand"),
                                Foreground = Brushes.White,
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(12, 6),
                            }, ContentControl.ContentProperty, "Signature_Collect"),
                            Tr(new Button
                            {
                                [!Button.CommandProperty] = new Binding("DeclineSignatureCommand"),
                                [!IsVisibleProperty] = new Binding("CanDeclineSignature"),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(12, 6),
                            }, ContentControl.ContentProperty, "Signature_Decline"),
                            Tr(new Button
                            {
                                [!Button.CommandProperty] = new Binding("ResetSignatureCommand"),
                                [!IsVisibleProperty] = new Binding("!CanDeclineSignature"),
                                CornerRadius = new CornerRadius(8),
                                Padding = new Thickness(12, 6),
                            }, ContentControl.ContentProperty, "Signature_Reset"),
                        },
                    },
                },
            },
        };

        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Margin = new Thickness(26, 22),
                Spacing = 12,
                Children =
                {
                    new TextBlock
                    {
                        Classes = { "h2" },
                        [!TextBlock.TextProperty] = new Binding("Heading"),
                    },
                    new Border
                    {
                        Background = new ImmutableSolidColorBrush(0x22E0A400),
                        BorderBrush = new ImmutableSolidColorBrush(0xFFE0A400),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(10),
                        Padding = new Thickness(12, 9),
                        [!IsVisibleProperty] = new Binding("IsLocked"),
                        Child = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Children =
                            {
                                new TextBlock { Text = "🔒", VerticalAlignment = VerticalAlignment.Top },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("LockReason"),
                                    TextWrapping = TextWrapping.Wrap,
                                    [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                                    MaxWidth = 440,
                                },
                            },
                        },
                    },
                    new Border
                    {
                        [!Border.BackgroundProperty] = Res("SurfaceAlt"),
                        [!Border.BorderBrushProperty] = Res("Hairline"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(10),
                        Padding = new Thickness(12, 9),
                        [!IsVisibleProperty] = new Binding("IsForeign"),
                        Child = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Children =
                            {
                                new TextBlock { Text = "👤", VerticalAlignment = VerticalAlignment.Top },
                                Tr(new TextBlock
                                {
                                    TextWrapping = TextWrapping.Wrap,
                                    [!TextBlock.ForegroundProperty] = Res("TextPrimary"),
                                    MaxWidth = 440,
                                }, TextBlock.TextProperty, "Time_ForeignBanner"),
                            },
                        },
                    },
                    form,
                    signatureCard,
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                        Foreground = new ImmutableSolidColorBrush(0xFFD9534F),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
                        Margin = new Thickness(0, 4, 0, 0),
                        Children =
                        {
                            Tr(new Button
                            {
                                [Grid.ColumnProperty] = 0,
                                [!Button.CommandProperty] = new Binding("SaveCommand"),
                                [!IsVisibleProperty] = new Binding("CanEdit"),
                                [!Button.BackgroundProperty] = Res("Brand"),
                                Foreground = Brushes.White,
                                CornerRadius = new CornerRadius(9),
                                Padding = new Thickness(18, 9),
                                Margin = new Thickness(0, 0, 10, 0),
                            }, ContentControl.ContentProperty, "Common_Save"),
                            Tr(new Button
                            {
                                [Grid.ColumnProperty] = 1,
                                [!Button.CommandProperty] = new Binding("CancelCommand"),
                                CornerRadius = new CornerRadius(9),
                                Padding = new Thickness(18, 9),
                            }, ContentControl.ContentProperty, "Common_Cancel"),
                            Tr(new Button
                            {
                                [Grid.ColumnProperty] = 3,
                                [!Button.CommandProperty] = new Binding("DeleteCommand"),
                                [!IsVisibleProperty] = new Binding("CanDelete"),
                                CornerRadius = new CornerRadius(9),
                                Padding = new Thickness(18, 9),
                            }, ContentControl.ContentProperty, "Common_Delete"),
                        },
                    },
                },
            },
        };

        var nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.Register("DescriptionBox", descriptionBox);
        nameScope.Register("NoteBox", noteBox);
        nameScope.Register("SignatureImageView", signatureImageView);
        nameScope.Complete();
    }

    private static TextBlock Label(string key) =>
        Tr(new TextBlock { Classes = { "muted" } }, TextBlock.TextProperty, key);

    private static IBinding Res(string key) => new DynamicResourceExtension(key);

    private static T Tr<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        var value = new TrExtension { Key = key }.ProvideValue(null!);
        // TrExtension may return a binding, which is attached, or a plain value, which is set
        // once.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
        return target;
    }
}
