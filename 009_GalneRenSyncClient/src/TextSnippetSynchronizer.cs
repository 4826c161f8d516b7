/*
 * Reconciles locally stored text templates with the server's text-snippet org templates in one
 * ApplyAsync call. A push pass first sends personal templates that lack a server id and stores the
 * returned id and revision. A pull pass then walks the server snippets: it adopts pristine seeds
 * by code, pushes local personal edits back when revisions match, and overwrites or inserts
 * otherwise. A final pass deletes team and organization copies that the server no longer lists.
 */
using System.Linq;
using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Reporting;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public static class TextSnippetSynchronizer
{
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    private sealed record SnippetPayload(string? Title, string? Text, string? Category, string? Group = null, string? Code = null);

    public static async Task ApplyAsync(IServerApiClient api, IDataStore store, CancellationToken ct = default)
    {
        var locals = await store.GetTemplateTextsAsync(ct).ConfigureAwait(false);
        // Pristine seeds are held back here so the pull pass can adopt them by code instead of
        // pushing duplicates.
        foreach (var local in locals.Where(t => t.Scope == TemplateScope.Personal && t.ServerId is null && !ActivityPhraseSeeder.IsPristineSeed(t)))
        {
            // A failed push is ignored, and the template keeps a null ServerId, so the next run
            // retries it.
            try
            {
                var saved = await api.SaveTextSnippetAsync(new TextSnippetWriteRequest
                {
                    Title = local.Title,
                    Text = local.Text,
                    Category = local.Category.ToString(),
                    Group = local.Group,
                    Code = local.Code,
                    Scope = "Personal"
                }, ct).ConfigureAwait(false);
                local.ServerId = saved.Id;
                local.Revision = (int)saved.Revision;
                await store.TemplateTexts.UpsertAsync(local, ct).ConfigureAwait(false);
            }
            catch
            {
            }
        }

        // Reloaded after the push pass so templates that just got server ids land in byServerId
        // rather than being treated as new.
        var current = await store.GetTemplateTextsAsync(ct).ConfigureAwait(false);
        var byServerId = current.Where(t => t.ServerId is not null).ToDictionary(t => t.ServerId!.Value);

        // Unmodified seeded personal templates without a server id, keyed by code. A server
        // snippet with the same code adopts the local copy instead of creating a duplicate.
        var adoptable = current
            .Where(t => t.ServerId is null && ActivityPhraseSeeder.IsPristineSeed(t))
            .GroupBy(t => t.Code.Trim(), StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        // Records every server snippet id processed, which the deletion pass uses to keep matching
        // team and organization copies.
        var seen = new HashSet<Guid>();
        // A failure here is not caught and ends the sync before the deletion pass runs.
        var orgTemplates = await api.GetOrgTemplatesAsync(ct).ConfigureAwait(false);

        // Other template kinds are skipped and never added to seen.
        foreach (var dto in orgTemplates.Where(x => x.Kind == OrgTemplateKind.TextSnippet))
        {
            seen.Add(dto.Id);

            var payload = ParsePayload(dto.PayloadJson);
            // A blank payload title falls back to the template name; ParsePayload never throws, so
            // bad JSON yields these defaults.
            var title = string.IsNullOrWhiteSpace(payload.Title) ? dto.Name : payload.Title!;
            var text = payload.Text ?? string.Empty;
            var category = ParseCategory(payload.Category);
            // Blank groups become null so they compare equal to a local null group in the edit
            // check.
            var group = string.IsNullOrWhiteSpace(payload.Group) ? null : payload.Group.Trim();
            var scope = MapScope(dto.Scope);

            // Without a payload code, one is derived from the text; the adoption check below
            // allows for that result being null.
            var code = string.IsNullOrWhiteSpace(payload.Code)
                ? ActivityPhraseSeeder.CodeForText(text)
                : payload.Code.Trim();

            // Remove hands each seed to at most one server snippet, and the adopted seed then
            // takes the update path below.
            if (!byServerId.ContainsKey(dto.Id)
                && scope == TemplateScope.Personal
                && code is not null
                && adoptable.Remove(code, out var seed))
            {
                seed.ServerId = dto.Id;
                await store.TemplateTexts.UpsertAsync(seed, ct).ConfigureAwait(false);
                byServerId[dto.Id] = seed;
            }

            if (byServerId.TryGetValue(dto.Id, out var existing))
            {
                if (existing.Revision == dto.Revision)
                {
                    // The server revision is unchanged, so a difference is a local edit. Only
                    // personal snippets are pushed back to the server.
                    if (scope == TemplateScope.Personal
                        && existing.Scope == TemplateScope.Personal
                        && (existing.Title != title || existing.Text != text || existing.Category != category || existing.Group != group))
                    {
                        // On failure the revision still matches, so the next run attempts the same
                        // push again.
                        try
                        {
                            var saved = await api.SaveTextSnippetAsync(new TextSnippetWriteRequest
                            {
                                Id = dto.Id,
                                Title = existing.Title,
                                Text = existing.Text,
                                Category = existing.Category.ToString(),
                                Group = existing.Group,
                                Code = existing.Code,
                                Scope = "Personal"
                            }, ct).ConfigureAwait(false);
                            // Storing the server's new revision keeps the next comparison with
                            // dto.Revision in step.
                            existing.Revision = (int)saved.Revision;
                            await store.TemplateTexts.UpsertAsync(existing, ct).ConfigureAwait(false);
                        }
                        catch { }
                    }
                    // When revisions match, local fields are never overwritten, whether or not a
                    // push happened.
                    continue;
                }

                // A differing revision means the server changed, so its values replace local
                // edits, e.g. a local revision of 3 against a server revision of 4.
                existing.Title = title;
                existing.Text = text;
                existing.Category = category;
                existing.Group = group;
                // An existing code is kept, and the server's code only fills a missing one.
                existing.Code ??= code;
                existing.Scope = scope;
                // TargetId goes to TeamId or OwnerUserId depending on scope, and organization
                // scope clears both.
                existing.TeamId = scope == TemplateScope.Team ? dto.TargetId : null;
                existing.OwnerUserId = scope == TemplateScope.Personal ? dto.TargetId : null;
                existing.Revision = (int)dto.Revision;
                existing.IsActive = true;

                await store.TemplateTexts.UpsertAsync(existing, ct).ConfigureAwait(false);
            }
            else
            {
                await store.TemplateTexts.UpsertAsync(new TemplateText
                {
                    ServerId = dto.Id,
                    Title = title,
                    Text = text,
                    Category = category,
                    Group = group,
                    Code = code,
                    Scope = scope,
                    TeamId = scope == TemplateScope.Team ? dto.TargetId : null,
                    OwnerUserId = scope == TemplateScope.Personal ? dto.TargetId : null,
                    Revision = (int)dto.Revision,
                    IsActive = true
                }, ct).ConfigureAwait(false);
            }
        }

        // Team and global snippets that are no longer on the server are removed locally.
        foreach (var local in current.Where(t => t.ServerId is { } id && !seen.Contains(id) && t.Scope is TemplateScope.Team or TemplateScope.Organization))
            await store.TemplateTexts.DeleteAsync(local.Id, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Empty input, malformed JSON and a JSON null all produce an all-null payload.
    /// </summary>
    private static SnippetPayload ParsePayload(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new SnippetPayload(null, null, null);
        try { return JsonSerializer.Deserialize<SnippetPayload>(json, Json) ?? new SnippetPayload(null, null, null); }
        catch { return new SnippetPayload(null, null, null); }
    }

    /// <summary>
    /// An unknown or missing category becomes General rather than failing the sync.
    /// </summary>
    private static TemplateTextCategory ParseCategory(string? value)
        => Enum.TryParse<TemplateTextCategory>(value, ignoreCase: true, out var category) ? category : TemplateTextCategory.General;

    /// <summary>
    /// Unrecognized or null scopes map to Organization, which makes them read-only locally and removable
    /// by the cleanup loop.
    /// </summary>
    private static TemplateScope MapScope(string? scope) => scope?.Trim().ToLowerInvariant() switch
    {
        "global" or "organization" => TemplateScope.Organization,
        "team" => TemplateScope.Team,
        "user" or "personal" => TemplateScope.Personal,
        _ => TemplateScope.Organization
    };
}
