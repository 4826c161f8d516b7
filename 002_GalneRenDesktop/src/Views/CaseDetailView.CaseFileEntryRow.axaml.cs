/*
 * Builds, in code, the control tree for one case file entry row and returns it to the caller. The
 * tree is a bordered stack: a header grid with a format badge, the title, provenance and status
 * lines, an open button and a "more" button with an actions menu, then an expander that lists
 * earlier versions. Each of those versions is built by this same method. Colours come from theme
 * resources through BindResource, and visible text goes through BindTranslation with the caller's
 * service provider. Each command binds to a path under Actions and gets the row object itself as
 * its parameter.
 */
#pragma warning disable 1591

using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views
{
    public partial class CaseDetailView : UserControl
    {
        private partial class RowTemplates
        {
            /// <summary>
            /// Builds one case file entry row. Row visuals and bindings resolve against the row's
            /// own data context; the commands come from the row's Actions.
            /// </summary>
            public static object BuildCaseFileEntryRow(IServiceProvider serviceProvider)
            {
                // The "row" class lets styles target the outer border, and the 6-unit bottom
                // margin separates stacked rows.
                var root = new Border();
                root.Classes.Add("row");
                root.Margin = new Thickness(0, 0, 0, 6);

                var content = new StackPanel { Spacing = 6 };
                root.Child = content;

                // The columns hold the badge, the details, the open button and the more button.
                // Each Auto column takes its measured width, and the star column gets whatever
                // width is left, so the details shrink first when the row narrows.
                var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
                content.Children.Add(header);

                var formatBadge = new Border
                {
                    CornerRadius = new CornerRadius(7),
                    Padding = new Thickness(8, 4, 8, 4),
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(formatBadge, 0);
                // The brush follows the resource observable rather than being read once, so it
                // updates if the "BrandSoft" resource changes.
                BindResource(formatBadge, Border.BackgroundProperty, "BrandSoft");
                header.Children.Add(formatBadge);

                var formatText = new TextBlock { FontSize = 11 };
                formatText.Bind(TextBlock.TextProperty, new Binding("Format"));
                BindResource(formatText, TextBlock.ForegroundProperty, "Brand");
                formatBadge.Child = formatText;

                // Clipping keeps any overflow inside the star column, so long text cannot spill
                // under the buttons to its right.
                var details = new StackPanel
                {
                    Spacing = 2,
                    VerticalAlignment = VerticalAlignment.Center,
                    ClipToBounds = true
                };
                Grid.SetColumn(details, 1);
                header.Children.Add(details);

                // The title takes the star column and the signed badge the Auto one. The badge
                // therefore stays in view while a long title is cut with an ellipsis.
                var titleRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                details.Children.Add(titleRow);

                var titleText = new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(titleText, 0);
                titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
                BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimary");
                titleRow.Children.Add(titleText);

                var signedBadge = new Border
                {
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(signedBadge, 1);
                BindResource(signedBadge, Border.BackgroundProperty, "BrandSoft");
                // The badge shows only for a signed entry.
                signedBadge.Bind(Visual.IsVisibleProperty, new Binding("IsSigned"));
                titleRow.Children.Add(signedBadge);

                var signedText = new TextBlock { FontSize = 10 };
                BindTranslation(serviceProvider, signedText, TextBlock.TextProperty, "CaseFile_Signed");
                BindResource(signedText, TextBlock.ForegroundProperty, "Brand");
                signedBadge.Child = signedText;

                var provenanceText = new TextBlock
                {
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                provenanceText.Bind(TextBlock.TextProperty, new Binding("Provenance"));
                BindResource(provenanceText, TextBlock.ForegroundProperty, "TextMuted");
                details.Children.Add(provenanceText);

                var statusText = new TextBlock
                {
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
                // When HasStatus is false the status line is hidden and takes no space in the
                // stack.
                statusText.Bind(Visual.IsVisibleProperty, new Binding("HasStatus"));
                BindResource(statusText, TextBlock.ForegroundProperty, "Brand");
                details.Children.Add(statusText);

                var openButton = new Button
                {
                    Margin = new Thickness(10, 0, 6, 0),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 5, 12, 5),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(openButton, 2);
                BindTranslation(serviceProvider, openButton, ContentControl.ContentProperty, "Common_Open");
                openButton.Bind(Button.CommandProperty, new Binding("Actions.Open"));
                // A Binding with no path resolves to the data context itself, so the Open command
                // receives the row object as its parameter.
                openButton.Bind(Button.CommandParameterProperty, new Binding());
                header.Children.Add(openButton);

                // The dots glyph carries no words, so the tooltip and the automation name below
                // give the button its translated label.
                var moreButton = new Button
                {
                    Content = "•••",
                    FontSize = 12,
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 5, 12, 5),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(moreButton, 3);
                BindTranslation(serviceProvider, moreButton, ToolTip.TipProperty, "CaseFile_MoreActions");
                BindTranslation(serviceProvider, moreButton, AutomationProperties.NameProperty, "CaseFile_MoreActions");
                header.Children.Add(moreButton);

                // The Separator sets Delete apart from the other actions.
                var actionsFlyout = new MenuFlyout();
                // A null visibility path leaves that item always visible. Rename and edit are the
                // only items hidden, by "CanRename" and "CanEdit".
                actionsFlyout.Items.Add(CreateMenuItem(serviceProvider, "CaseFile_Evidence", "Actions.Evidence", null));
                actionsFlyout.Items.Add(CreateMenuItem(serviceProvider, "CaseFile_Rename", "Actions.Rename", "CanRename"));
                actionsFlyout.Items.Add(CreateMenuItem(serviceProvider, "Common_Edit", "Actions.Edit", "CanEdit"));
                actionsFlyout.Items.Add(CreateMenuItem(serviceProvider, "Detail_RevealInFinder", "Actions.Reveal", null));
                actionsFlyout.Items.Add(new Separator());
                actionsFlyout.Items.Add(CreateMenuItem(serviceProvider, "Common_Delete", "Actions.Delete", null));
                // Setting Flyout makes a click on the more button open this menu.
                moreButton.Flyout = actionsFlyout;

                // The expander stays hidden when HasHistory is false, so a row with no earlier
                // versions shows no empty section.
                var historyExpander = new Expander { HorizontalAlignment = HorizontalAlignment.Stretch };
                // The header names the earlier versions and their count.
                historyExpander.Bind(HeaderedContentControl.HeaderProperty, new Binding("HistoryHeader"));
                historyExpander.Bind(Visual.IsVisibleProperty, new Binding("HasHistory"));
                content.Children.Add(historyExpander);

                // Each history item is built by calling this method again, so a nested row has the
                // same layout, menu and its own history expander. The template runs only when the
                // list creates its items, so building one row does not recurse at construction
                // time.
                var historyList = new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<CaseFileEntryRow>((_, _) => (Control)BuildCaseFileEntryRow(serviceProvider))
                };
                historyList.Bind(ItemsControl.ItemsSourceProperty, new Binding("History"));
                historyExpander.Content = historyList;

                // The root is returned as object, and the history template casts it back to
                // Control.
                return root;
            }

            /// <summary>
            /// Makes one actions menu item with a translated header and a command bound under
            /// Actions. As with the open button, the command parameter binding has no path, so each
            /// command receives the row. A visibility binding is added only when a path is given.
            /// </summary>
            private static MenuItem CreateMenuItem(IServiceProvider serviceProvider, string headerKey, string commandPath, string visibilityPath)
            {
                var item = new MenuItem();
                BindTranslation(serviceProvider, item, MenuItem.HeaderProperty, headerKey);
                if (visibilityPath != null)
                    item.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                item.Bind(MenuItem.CommandProperty, new Binding(commandPath));
                item.Bind(MenuItem.CommandParameterProperty, new Binding());
                return item;
            }

            /// <summary>
            /// Subscribes the property to the resource with this key, looked up from the target
            /// control. The value changes whenever the resource lookup yields a new value.
            /// </summary>
            private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
            {
                target.Bind(property, target.GetResourceObservable(resourceKey));
            }

            /// <summary>
            /// Uses the translation markup extension from code by calling ProvideValue with the
            /// caller's service provider.
            /// </summary>
            private static void BindTranslation(IServiceProvider serviceProvider, AvaloniaObject target, AvaloniaProperty property, string key)
            {
                var value = new TrExtension { Key = key }.ProvideValue(serviceProvider);
                // When the extension returns a binding, the property stays bound to it. Any other
                // result is written once as a fixed value.
                if (value is IBinding binding)
                    target.Bind(property, binding);
                else
                    target.SetValue(property, value);
            }
        }
    }
}
