using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Seeds the built-in German phrases into a household's <see cref="TemplateText"/> collection as
/// editable <see cref="TemplateTextCategory.ActivityReport"/> entries.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description><see cref="NeedsSeeding"/> looks at activity-report phrases specifically, so
/// texts in other categories neither prevent the seed nor are touched by it.</description></item>
/// <item><description>Seeded codes are <c>system.activity.…</c>. That branding is what
/// <see cref="IsSeedCode"/> and <see cref="IsPristineSeed"/> key on, so a seeded phrase stays
/// recognisable.</description></item>
/// </list>
/// </remarks>
public static class ActivityPhraseSeeder
{
    /// <summary>
    /// Prefix of every code this seeder assigns. Branded so a seeded phrase is always recognisable.
    /// </summary>
    public const string CodePrefix = "system.activity.";

    /// <summary>
    /// Serialises EnsureSeededAsync within this process, so two concurrent first runs cannot both
    /// see an empty collection and seed twice.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>
    /// Built once from the catalogue. Codes depend on each phrase's position in its group, so
    /// reordering catalogue phrases changes which code maps to which text.
    /// </summary>
    private static readonly Dictionary<string, (string Text, string Group)> CatalogByCode = BuildCatalogIndex();

    /// <summary>
    /// Whether <paramref name="code"/> was assigned by this seeder — i.e. the phrase came from the
    /// built-in catalogue rather than the household's own list.
    /// </summary>
    public static bool IsSeedCode(string? code) =>
        !string.IsNullOrWhiteSpace(code) && CatalogByCode.ContainsKey(code.Trim());

    /// <summary>
    /// The seed code whose catalogue phrase equals the trimmed <paramref name="text"/>, or
    /// <see langword="null"/> when there is none.
    /// </summary>
    public static string? CodeForText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var trimmed = text.Trim();
        // Linear scan of the whole catalogue. If two codes share a phrase, whichever the
        // dictionary enumerates first is returned.
        foreach (var (code, (phrase, _)) in CatalogByCode)
        {
            if (string.Equals(phrase, trimmed, StringComparison.Ordinal))
            {
                return code;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps every seed code to the trimmed catalogue phrase and the title of its group.
    /// </summary>
    private static Dictionary<string, (string Text, string Group)> BuildCatalogIndex()
    {
        var index = new Dictionary<string, (string Text, string Group)>(StringComparer.Ordinal);
        for (var g = 0; g < ActivityPhraseCatalog.German.Count; g++)
        {
            ActivityPhraseGroup group = ActivityPhraseCatalog.German[g];
            for (var p = 0; p < group.Phrases.Count; p++)
            {
                // A duplicate group key with a repeated position overwrites the earlier entry
                // instead of throwing.
                index[$"{CodePrefix}{group.Key}.{p + 1}"] = (group.Phrases[p].Trim(), group.Title);
            }
        }

        return index;
    }

    /// <summary>
    /// Whether <paramref name="candidate"/> is the phrase this seeder would write for its code,
    /// unchanged.
    /// </summary>
    /// <remarks>
    /// A phrase whose text, title or group was edited counts as the household's own.
    /// </remarks>
    public static bool IsPristineSeed(TemplateText? candidate)
    {
        if (candidate is null || candidate.Scope != TemplateScope.Personal)
        {
            return false;
        }

        if (candidate.Category != TemplateTextCategory.ActivityReport)
        {
            return false;
        }

        if (candidate.Code is not { } code || !CatalogByCode.TryGetValue(code.Trim(), out var expected))
        {
            return false;
        }

        // Title is compared to the catalogue text because BuildSeed writes the phrase into both
        // fields. A missing Group counts as empty.
        return string.Equals(candidate.Text.Trim(), expected.Text, StringComparison.Ordinal)
            && string.Equals(candidate.Title.Trim(), expected.Text, StringComparison.Ordinal)
            && string.Equals(candidate.Group?.Trim() ?? string.Empty, expected.Group, StringComparison.Ordinal);
    }

    /// <summary>True when the household has no activity-report phrase yet — the first-run signal.</summary>
    public static bool NeedsSeeding(IEnumerable<TemplateText> existing)
    {
        ArgumentNullException.ThrowIfNull(existing);
        return !existing.Any(t => t.Category == TemplateTextCategory.ActivityReport);
    }

    /// <summary>
    /// Builds the seed rows. Each phrase gets its own <c>Title</c> (the text itself, trimmed) so the
    /// settings list shows it readably, and a <c>Group</c> equal to its activity so a later
    /// <see cref="ActivityPhraseQuery.Sections"/> groups it correctly.
    /// </summary>
    /// <param name="ownerUserId">
    /// The owning user, or <see langword="null"/> for a system-wide seed.
    /// </param>
    /// <param name="now">Stamped on both timestamps; injectable so the output is deterministic.</param>
    public static IReadOnlyList<TemplateText> BuildSeed(Guid? ownerUserId, DateTimeOffset now)
    {
        var rows = new List<TemplateText>();
        for (var g = 0; g < ActivityPhraseCatalog.German.Count; g++)
        {
            ActivityPhraseGroup group = ActivityPhraseCatalog.German[g];
            for (var p = 0; p < group.Phrases.Count; p++)
            {
                // Trimmed here so Title and Text match the trimmed catalogue values that
                // IsPristineSeed compares against.
                var phrase = group.Phrases[p].Trim();
                // SortOrder is (group index + 1) * 100 + position. The third phrase of the second
                // group gets 203. Groups keep their catalogue order while each holds at most 100
                // phrases.
                rows.Add(new TemplateText
                {
                    Title = phrase,
                    Text = phrase,
                    Category = TemplateTextCategory.ActivityReport,
                    Group = group.Title,
                    Scope = TemplateScope.Personal,
                    OwnerUserId = ownerUserId,
                    Code = $"{CodePrefix}{group.Key}.{p + 1}",
                    SortOrder = ((g + 1) * 100) + p + 1,
                    IsActive = true,
                    CreatedAt = now,
                    UpdatedAt = now,
                });
            }
        }

        return rows;
    }

    /// <summary>
    /// Seeds the built-in phrases once for this household. Returns whether anything was written.
    /// </summary>
    /// <param name="ownerUserId">
    /// The owning user, or <see langword="null"/> for a system-wide seed.
    /// </param>
    public static async Task<bool> EnsureSeededAsync(
        IRepository<TemplateText> templates,
        Guid? ownerUserId,
        DateTimeOffset now,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(templates);

        // The cancellation token only cancels waiting for the gate. Once it is acquired, the
        // finally block always releases it.
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var existing = await templates.AllAsync(ct).ConfigureAwait(false);
            // Any activity-report row at all, even an inactive or edited one, counts as already
            // seeded. Deleting some phrases therefore never triggers a reseed.
            if (!NeedsSeeding(existing))
            {
                return false;
            }

            // Rows are written one at a time with no transaction. A failure partway leaves a
            // partial seed, and the next call then sees it as seeded.
            foreach (var row in BuildSeed(ownerUserId, now))
            {
                await templates.UpsertAsync(row, ct).ConfigureAwait(false);
            }

            return true;
        }
        finally
        {
            Gate.Release();
        }
    }
}
