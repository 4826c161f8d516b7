using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>One activity and the phrases recorded under it.</summary>
public sealed record ActivityPhraseSection(
    string Title,
    IReadOnlyList<TemplateText> Templates);

/// <summary>
/// Collects the activity-report phrases from the household's existing <see cref="TemplateText"/> collection.
/// </summary>
/// <remarks>
/// <para>
/// It deliberately reuses the one text source — <see cref="TemplateTextCategory.ActivityReport"/> plus
/// <see cref="TemplateTextService.Visible"/>. No parallel list and no hardcoded phrases.
/// </para>
/// <para>
/// The result preserves the household's order, drops inactive or blank entries through
/// <see cref="TemplateTextService.Visible"/>, and drops duplicates whose trimmed text is byte-equal — the
/// first one wins. Nothing else is merged.
/// </para>
/// </remarks>
public static class ActivityPhraseQuery
{
    /// <summary>
    /// The visible activity-report phrases for the signed-in household <paramref name="context"/>, in
    /// household order with duplicates removed.
    /// </summary>
    /// <param name="all">Every stored text; scope and ownership decide the audience.</param>
    /// <param name="context">The signed-in user.</param>
    public static IReadOnlyList<TemplateText> Phrases(
        IEnumerable<TemplateText> all,
        TemplateTextUserContext context)
    {
        ArgumentNullException.ThrowIfNull(all);

        // Ordinal comparison, so phrases differing only in case or accents stay as separate
        // entries.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<TemplateText>();

        foreach (var template in TemplateTextService.Visible(all, context))
        {
            if (template.Category != TemplateTextCategory.ActivityReport)
            {
                continue;
            }

            // The trimmed text is the duplicate key, so "Hausbesuch" and " Hausbesuch " collapse
            // into one and the earlier one is kept. Blank-after-trim entries are skipped here as
            // well as by Visible.
            var key = template.Text.Trim();
            if (key.Length == 0 || !seen.Add(key))
            {
                continue;
            }

            result.Add(template);
        }

        return result;
    }

    /// <summary>
    /// The same phrases grouped into activities, for grouped menus.
    /// Ungrouped phrases land under <paramref name="ungroupedTitle"/> and keep their order.
    /// </summary>
    public static IReadOnlyList<ActivityPhraseSection> Sections(
        IEnumerable<TemplateText> all,
        TemplateTextUserContext context,
        string ungroupedTitle)
    {
        var sections = new List<SectionBuilder>();

        foreach (var template in Phrases(all, context))
        {
            var hasGroup = !string.IsNullOrWhiteSpace(template.Group);
            var title = hasGroup ? template.Group!.Trim() : ungroupedTitle;
            // Ungrouped phrases get int.MaxValue so their section sorts last. Grouped phrases
            // without a positive SortOrder get MaxValue - 1, just ahead of the ungrouped section.
            var groupSortOrder = !hasGroup
                ? int.MaxValue
                : template.SortOrder > 0 ? template.SortOrder : int.MaxValue - 1;

            // Titles match case-insensitively, so "Beratung" and "beratung" share one section. The
            // first spelling seen becomes the section title.
            var existing = sections.Find(s => string.Equals(s.Title, title, StringComparison.CurrentCultureIgnoreCase));
            if (existing is null)
            {
                existing = new SectionBuilder(title);
                sections.Add(existing);
            }

            // A section takes the smallest order of its members. A group holding phrases with
            // orders 305 and 102 sorts at 102.
            existing.Order = Math.Min(existing.Order, groupSortOrder);
            existing.Items.Add(template);
        }

        // Sections with equal order fall back to their title. Items inside a section keep the
        // order from Phrases.
        return
        [
            .. sections
                .OrderBy(s => s.Order)
                .ThenBy(s => s.Title, StringComparer.CurrentCultureIgnoreCase)
                .Select(s => new ActivityPhraseSection(s.Title, s.Items)),
        ];
    }

    /// <summary>
    /// The phrase strings themselves, in the same order, for consumers that insert text rather than
    /// pick by position.
    /// </summary>
    public static IReadOnlyList<string> Texts(
        IEnumerable<TemplateText> all,
        TemplateTextUserContext context) =>
        [.. Phrases(all, context).Select(t => t.Text.Trim())];

    private sealed class SectionBuilder
    {
        public SectionBuilder(string title)
        {
            Title = title;
            // Starts at MaxValue so the first Math.Min always takes the member's order.
            Order = int.MaxValue;
            Items = new();
        }

        public string Title { get; }
        public int Order { get; set; }
        public List<TemplateText> Items { get; }
    }
}
