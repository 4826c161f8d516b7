namespace GalneRen.Core.Services;

using GalneRen.Core.Domain;

/// <summary>
/// Servoj por la reusebloteksto-katalogo: enmeto de fragmento en tekston, videbleco,
/// serĉo, favoritoj kaj lastatempe uzitaj tekstoj.
/// </summary>
public static class TemplateTextService
{
    /// <summary>
    /// Enmetas <paramref name="snippet"/> anstataŭ la elektita fragmento (aŭ ĉe la kursoro,
    /// se la longo estas nulo); la kursoro poziciiĝas post la enmeto.
    /// </summary>
    public static TemplateTextInsertResult InsertSnippet(string current, int selectionStart, int selectionLength, string snippet)
    {
        // Null text and null snippet are treated as empty, so inserting into null returns just the
        // snippet.
        current ??= string.Empty;
        snippet ??= string.Empty;
        // Clamping lets out-of-range selections degrade gracefully: a start of -3 becomes 0 and a
        // start past the end becomes current.Length, so the slicing below cannot throw.
        var start = Math.Clamp(selectionStart, 0, current.Length);
        // Length is capped at what remains after start, e.g. text "abcdef", start 4, length 10
        // gives length 2, replacing "ef".
        var length = Math.Clamp(selectionLength, 0, current.Length - start);
        var result = current[..start] + snippet + current[(start + length)..];
        // The caret lands just after the inserted snippet: inserting "xy" at start 4 yields caret
        // 6.
        return new TemplateTextInsertResult(result, start + snippet.Length);
    }

    /// <summary>
    /// Ĉu uzanto povas vidi la tekston: aktiva kaj ne kaŝita; per sia amplekso
    /// (<see cref="TemplateScope.System"/>/<see cref="TemplateScope.Organization"/> ĉiam
    /// videblaj; <see cref="TemplateScope.Team"/> nur por membroj de tiu teamo;
    /// <see cref="TemplateScope.Personal"/> nur por sia posedanto, aŭ se posedanto aŭ
    /// uzanto mankas).
    /// </summary>
    public static bool IsVisibleTo(TemplateText template, TemplateTextUserContext context)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(context);
        // Inactive or hidden texts are never visible, whatever their scope.
        if (!template.IsActive || template.Hidden) return false;
        // Unknown scope values fall through to false, so new enum members stay hidden until
        // handled here.
        return template.Scope switch {
            TemplateScope.System or TemplateScope.Organization => true,
            TemplateScope.Team => template.TeamId is { } team && context.TeamIds.Contains(team),
            TemplateScope.Personal => template.OwnerUserId is not { } owner || context.UserId is not { } viewer || owner == viewer,
            _ => false,
        };
    }

    /// <summary>Videblaj tekstoj, ordigitaj laŭ sortordo kaj titolo.</summary>
    public static IReadOnlyList<TemplateText> Visible(IEnumerable<TemplateText> all, TemplateTextUserContext context)
    {
        ArgumentNullException.ThrowIfNull(all);
        // The title tiebreak ignores case under the current culture, so order can differ between
        // user locales.
        return [.. all.Where(t => IsVisibleTo(t, context))
            .OrderBy(t => t.SortOrder)
            .ThenBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase)];
    }

    /// <summary>
    /// Videblaj tekstoj, kies titolo, teksto aŭ kategorio enhavas la serĉon; malplena serĉo
    /// redonas ĉiujn videblajn.
    /// </summary>
    public static IReadOnlyList<TemplateText> Search(
        IEnumerable<TemplateText> all, TemplateTextUserContext context, string query,
        Func<TemplateTextCategory, string>? categoryLabel = null)
    {
        var visible = Visible(all, context);
        // A blank or whitespace-only query returns the full visible list unfiltered.
        if (string.IsNullOrWhiteSpace(query)) return visible;
        var q = query.Trim();
        // Empty or null fields never match; matching ignores case under the current culture.
        bool Matches(string? value) => !string.IsNullOrEmpty(value) && value.Contains(q, StringComparison.CurrentCultureIgnoreCase);
        return [.. visible.Where(t => Matches(t.Title) || Matches(t.Text)
            || Matches(categoryLabel?.Invoke(t.Category) ?? t.Category.ToString()))];
    }

    /// <summary>Videblaj tekstoj markitaj kiel favoritoj.</summary>
    public static IReadOnlyList<TemplateText> Favorites(IEnumerable<TemplateText> all, TemplateTextUserContext context)
        => [.. Visible(all, context).Where(t => t.IsFavorite)];

    /// <summary>La lastatempe uzitaj videblaj tekstoj, plej nova unue.</summary>
    public static IReadOnlyList<TemplateText> Recent(IEnumerable<TemplateText> all, TemplateTextUserContext context, int max = 10)
        => [.. Visible(all, context)
            .Where(t => t.LastUsedAtUtc.HasValue)
            .OrderByDescending(t => t.LastUsedAtUtc)
            .Take(Math.Max(0, max))];

    /// <summary>Notas uzon de la teksto.</summary>
    public static void MarkUsed(TemplateText template, DateTimeOffset whenUtc)
    {
        ArgumentNullException.ThrowIfNull(template);
        // The count increment and timestamp are not synchronised; concurrent calls on one instance
        // can lose counts.
        template.UsageCount++;
        template.LastUsedAtUtc = whenUtc;
    }
}

/// <summary>
/// Normaligo kaj komparo de la reusebloteksto-titoloj: <see cref="TemplateTitles.Key"/> plus
/// ordinala komparo.
/// </summary>
public static class TemplateTitles
{
    /// <summary>
    /// Kanonika ŝlosilo: spacoj normaligitaj al unu spaceto, majuskligita per
    /// <see cref="string.ToUpperInvariant"/>.
    /// </summary>
    public static string Key(string? title) =>
        string.Join(' ', (title ?? string.Empty).Split((char[])null!, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();

    /// <summary>Du titoloj estas la sama (post normaligo).</summary>
    public static bool Same(string? a, string? b)
    {
        // An empty key never counts as the same, so two blank or whitespace-only titles are not
        // treated as equal.
        var ka = Key(a);
        return ka.Length > 0 && string.Equals(ka, Key(b), StringComparison.Ordinal);
    }

    /// <summary>
    /// Titol-konflikto por <paramref name="title"/>: la unua alia teksto (krom
    /// <paramref name="excludeId"/>) kun la sama titolo, kiu estas propra persona teksto aŭ
    /// videbla por la uzanto; null, kiam neniu konflikto ekzistas.
    /// </summary>
    public static TemplateText? FindConflict(
        IEnumerable<TemplateText> all,
        TemplateTextUserContext context, string title, Guid? excludeId)
    {
        ArgumentNullException.ThrowIfNull(all);
        ArgumentNullException.ThrowIfNull(context);
        // A Personal text owned by someone else still conflicts if it is visible, and
        // IsOwnPersonal also catches own Personal texts that are inactive or hidden.
        return all.FirstOrDefault(t => t.Id != excludeId && Same(t.Title, title)
            && (IsOwnPersonal(t, context) || TemplateTextService.IsVisibleTo(t, context)));
    }

    /// <summary>
    /// Montrotitoloj: unika titolo restas kiel ĝi estas; samtitolaj tekstoj ricevas la
    /// amplekson kaj, se ankaŭ tiu ripetiĝas, numeron laŭ kreodato.
    /// </summary>
    public static IReadOnlyDictionary<Guid, string> DisplayTitles(
        IEnumerable<TemplateText> items, Func<TemplateScope, string> scopeLabel)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(scopeLabel);
        var result = new Dictionary<Guid, string>();
        // Entries with a repeated Id are dropped first so one text is not counted twice; grouping
        // by key makes "Home  visit" and "home visit" one group.
        foreach (var group in items.DistinctBy(t => t.Id).GroupBy(t => Key(t.Title)))
        {
            var same = group.ToList();
            // A title that is unique after normalisation keeps its original spelling with no
            // suffix.
            if (same.Count == 1)
            {
                result[same[0].Id] = same[0].Title;
                continue;
            }
            foreach (var scoped in same.GroupBy(t => t.Scope))
            {
                // Numbering is stable across calls: oldest first, ties broken by Id. Two Team
                // texts both titled "Visit" become "Visit · Team (1)" and "Visit · Team (2)".
                var ordered = scoped.OrderBy(t => t.CreatedAt).ThenBy(t => t.Id).ToList();
                for (var i = 0; i < ordered.Count; i++)
                    result[ordered[i].Id] = ordered.Count == 1
                        ? ordered[i].Title + " · " + scopeLabel(ordered[i].Scope)
                        : $"{ordered[i].Title} · {scopeLabel(ordered[i].Scope)} ({i + 1})";
            }
        }
        return result;
    }

    /// <summary>Identoj de ĉiuj tekstoj, kies normaligita titolo aperas pli ol unufoje.</summary>
    public static ISet<Guid> Duplicates(IEnumerable<TemplateText> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        return items.DistinctBy(t => t.Id)
            .GroupBy(t => Key(t.Title))
            .Where(g => g.Key.Length > 0 && g.Count() > 1)
            .SelectMany(g => g)
            .Select(t => t.Id)
            .ToHashSet();
    }

    /// <summary>
    /// A Personal text with no owner, or a viewer with no user id, counts as the viewer's own.
    /// </summary>
    private static bool IsOwnPersonal(TemplateText t, TemplateTextUserContext context) =>
        t.Scope == TemplateScope.Personal
        && (t.OwnerUserId is not { } owner || context.UserId is not { } viewer || owner == viewer);
}

/// <summary>
/// Kodoj por la specoj de labortempo.
/// </summary>
public static class TimeActivityMigration
{
    /// <summary>
    /// Grupigo-kodo por la <see cref="GalneRen.Core.Domain.WorkTimeKind"/>.
    /// </summary>
    public static string CodeForKind(GalneRen.Core.Domain.WorkTimeKind kind) => kind switch {
        GalneRen.Core.Domain.WorkTimeKind.DirectContact => "client-contact-personal",
        GalneRen.Core.Domain.WorkTimeKind.Travel => "travel-time",
        GalneRen.Core.Domain.WorkTimeKind.Documentation => "documentation",
        GalneRen.Core.Domain.WorkTimeKind.Phone => "client-contact-phone",
        GalneRen.Core.Domain.WorkTimeKind.Other => "cross-case-other",
        _ => "cross-case-other",
    };
}
