/*
 * Turns stored templates into picker entries: LoadAsync fetches every template from the template
 * service, optionally puts the "no template" entry first, and maps each template through From.
 * From picks a localized PDF-form or DOCX badge and builds a meta line from the template version
 * plus either form-field counts or the placeholder count.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One entry in the template pickers: a template, or the "no template" choice.</summary>
public sealed record DocumentTemplateOption(
    Guid? Id,
    string Name,
    string Badge,
    string Meta,
    DocumentTemplate? Template)
{
    public bool IsNone => Id is null;
    public bool IsPdfForm => Template?.IsPdfForm == true;
    /// <summary>
    /// The none entry shows its bare name, while a template shows its badge too, as in "Name ·
    /// badge".
    /// </summary>
    public string Label => Id is null ? Name : $"{Name} · {Badge}";

    public static DocumentTemplateOption None()
        => new(null, Localization.Localizer.T("DocTpl_None"), string.Empty, string.Empty, null);

    public static DocumentTemplateOption From(DocumentTemplate template)
    {
        var badge = Localization.Localizer.T(template.IsPdfForm ? "DocTpl_BadgePdf" : "DocTpl_BadgeDocx");
        var content = template.IsPdfForm
            ? string.Format(
                Localization.Localizer.T("DocTpl_FormFieldsFormat"),
                template.FormMapping.Fields.Count,
                template.FormMapping.MappedCount)
            : string.Format(
                Localization.Localizer.T("DocTpl_PlaceholdersFormat"),
                template.PlaceholderList.Count);
        // Templates carrying a server id get a from-server prefix ahead of the field or
        // placeholder text.
        if (template.ServerId is not null)
        {
            content = Localization.Localizer.T("DocTpl_FromServer") + " · " + content;
        }
        // With version 3 the meta line reads "v3 · " followed by the content text.
        return new(template.Id, template.Name, badge, $"v{template.TemplateVersion} · {content}", template);
    }

    public static async Task<IReadOnlyList<DocumentTemplateOption>> LoadAsync(
        ITemplateService templates, bool includeNone = true, CancellationToken ct = default)
    {
        var list = new List<DocumentTemplateOption>();
        if (includeNone)
        {
            list.Add(None());
        }
        var all = await templates.GetAllAsync(ct).ConfigureAwait(false);
        // Sorting by kind, then by name ignoring case, leaves the none entry first because it was
        // added before the loop.
        foreach (var template in all
                     .OrderBy(t => t.Kind)
                     .ThenBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            list.Add(From(template));
        }
        return list;
    }
}
