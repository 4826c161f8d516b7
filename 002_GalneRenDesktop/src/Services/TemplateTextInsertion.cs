using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using GalneRen.Licensing.Contracts;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Inserts reusable text into multiline note boxes: a right-click menu on the note box
/// (Favorites · Recently used · Search… · Manage…) and <c>Ctrl+Shift+T</c>
/// (<c>Cmd+Shift+T</c> on macOS) on a focused box.
/// Every path runs through <see cref="TemplateTextService.InsertSnippet"/> at the
/// current caret/selection, records the use (so Favorites/Recents stay current),
/// and returns focus to the note box. Snippets need <see cref="LicenseFeature.Templates"/>.
/// </summary>
public static class TemplateTextInsertion
{
    /// <summary>Whether the snippet feature is licensed on this machine.</summary>
    private static bool SnippetsEnabled()
    {
        try
        {
            return App.Services.GetService<IFeatureGate>()?.IsEnabled(LicenseFeature.Templates) == true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Wire the right-click menu and <c>Ctrl+Shift+T</c> onto a note box.</summary>
    public static void Attach(TextBox box)
    {
        if (box is null)
        {
            return;
        }

        var menu = new ContextMenu();
        var root = new MenuItem { Header = Localization.Localizer.T("Tmpl_InsertMenu") };
        menu.Items.Add(root);
        box.ContextMenu = menu;

        // Rebuild on every open so Favorites/Recents reflect the latest use.
        menu.Opening += (_, _) => _ = BuildMenuAsync(root, box);

        box.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            // Cmd instead of Ctrl on macOS.
            var modifier = OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;
            if (e.Key == Key.T && e.KeyModifiers == (modifier | KeyModifiers.Shift))
            {
                e.Handled = true;
                _ = OpenPickerAsync(box);
            }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    private static async Task<(IReadOnlyList<TemplateText> All, TemplateTextUserContext Ctx)> LoadAsync()
    {
        var store = App.Services.GetRequiredService<IDataStore>();
        var all = await store.GetTemplateTextsAsync();
        var settings = await store.GetSettingsAsync();
        return (all, new TemplateTextUserContext(settings.ServerUserId, settings.ServerTeamIds));
    }

    /// <summary>Fill the menu from the current data: ⭐ Favorites ▸, 🕘 Recently used ▸, Search ▸, Manage.</summary>
    private static async Task BuildMenuAsync(MenuItem root, TextBox box)
    {
        root.Items.Clear();

        if (!SnippetsEnabled())
        {
            // Free sees the surface but not the snippets (the Pro contract).
            root.Items.Add(new MenuItem
            {
                Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_ProRequired"),
                IsEnabled = false,
            });
            return;
        }

        var (all, ctx) = await LoadAsync();

        var favorites = new MenuItem { Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_Favorites") };
        var titles = TemplateTitles.DisplayTitles(TemplateTextService.Visible(all, ctx), TemplateTextRow.ScopeName);
        FillSubmenu(favorites, TemplateTextService.Favorites(all, ctx), box, titles);

        var recent = new MenuItem { Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_Recent") };
        FillSubmenu(recent, TemplateTextService.Recent(all, ctx), box, titles);

        var search = new MenuItem { Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_SearchDots") };
        search.Click += (_, _) => _ = OpenPickerAsync(box);

        var manage = new MenuItem { Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_ManageEllipsis") };
        manage.Click += (_, _) => _ = OpenPickerAsync(box);

        root.Items.Add(favorites);
        root.Items.Add(recent);
        root.Items.Add(new Separator());
        root.Items.Add(search);
        root.Items.Add(manage);
    }

    private static void FillSubmenu(
        MenuItem parent,
        IReadOnlyList<TemplateText> items,
        TextBox box,
        IReadOnlyDictionary<Guid, string> titles)
    {
        parent.Items.Clear();
        if (items.Count == 0)
        {
            parent.Items.Add(new MenuItem { Header = GalneRen.Desktop.Localization.Localizer.T("Tmpl_None"), IsEnabled = false });
            return;
        }

        foreach (var snippet in items)
        {
            var leaf = new MenuItem
            {
                Header = string.IsNullOrWhiteSpace(snippet.Title) ? snippet.Text : titles.GetValueOrDefault(snippet.Id, snippet.Title),
            };
            leaf.Click += (_, _) => _ = InsertAsync(box, snippet);
            parent.Items.Add(leaf);
        }
    }

    /// <summary>Open the Search picker over the box's window; insert whatever is picked.</summary>
    private static async Task OpenPickerAsync(TextBox box, string? initialQuery = null)
    {
        // Ctrl+Shift+T reaches here without the menu: the picker lists snippets, so it needs the licence too.
        if (!SnippetsEnabled())
        {
            return;
        }

        var (all, ctx) = await LoadAsync();

        var vm = new TemplateTextPickerViewModel(all, ctx);
        if (!string.IsNullOrEmpty(initialQuery))
        {
            vm.Query = initialQuery;
        }
        var window = new TemplateTextPickerWindow { DataContext = vm };
        var owner = TopLevel.GetTopLevel(box) as Window;
        await DesktopDialogs.ShowAsync(window, owner);

        if (vm.Picked is { } snippet)
        {
            await InsertAsync(box, snippet); // also records the use + returns focus to the box
        }

        // Focus settles unreliably after the modal closes — re-establish it once.
        owner?.Activate();
        box.Focus();
    }

    /// <summary>
    /// Insert the snippet's text at the box's current caret/selection, move the
    /// caret after it, refocus the box, then record the use.
    /// </summary>
    public static async Task InsertAsync(TextBox box, TemplateText snippet)
    {
        var original = box.Text ?? string.Empty;
        var at = Math.Min(box.SelectionStart, box.SelectionEnd);
        var length = Math.Abs(box.SelectionEnd - box.SelectionStart);

        var result = TemplateTextService.InsertSnippet(original, at, length, snippet.Text);
        box.Text = result.Text;
        box.CaretIndex = result.CaretIndex;
        box.SelectionStart = result.CaretIndex;
        box.SelectionEnd = result.CaretIndex;

        (TopLevel.GetTopLevel(box) as Window)?.Activate();   // some menu closes don't restore window focus
        box.Focus();

        try
        {
            var store = App.Services.GetRequiredService<IDataStore>();
            var clock = App.Services.GetRequiredService<IClock>();
            TemplateTextService.MarkUsed(snippet, clock.Now);
            await store.TemplateTexts.UpsertAsync(snippet);
        }
        catch
        {
            /* usage bookkeeping is best-effort — the text is already in the field */
        }
    }
}
