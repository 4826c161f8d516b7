using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Applies the org's server-hosted template catalog to the LOCAL template library.
///
/// Only <em>document</em> kinds (letter templates and PDF forms) are handled; other kinds never
/// create or mutate local cache rows. Letter DTOs flow through
/// <see cref="ITemplateService.ImportAsync"/>, PDF-form DTOs through
/// <see cref="ITemplateService.ImportPdfFormAsync(byte[],string,string,string?,string,PdfFormMapping,CancellationToken)"/>
/// (the DTO's <c>PayloadJson</c> is the field-set mapping).
/// </summary>
public static class OrgTemplateSynchronizer
{
    /// <summary>True for the hosted <em>document</em> kinds — the only ones merged here.</summary>
    public static bool IsDocumentTemplate(OrgTemplateDto dto) =>
        dto.Kind is OrgTemplateKind.DocxTemplate or OrgTemplateKind.PdfFormTemplate;

    /// <summary>
    /// Returns the number of imports plus stale deletions that succeeded; per-template failures go
    /// to onError and do not stop the loop.
    /// </summary>
    public static async Task<int> ApplyAsync(
        IServerApiClient api,
        ITemplateService templates,
        IReadOnlyList<OrgTemplateDto> all,
        Action<Exception, string?>? onError = null,
        CancellationToken ct = default)
    {
        // Non-document kinds are dropped here, so their ids never enter "seen" and any local row
        // linked to them is removed as stale below.
        var docs = all.Where(IsDocumentTemplate).ToList();
        var local = await templates.GetAllAsync(ct).ConfigureAwait(false);
        var byServer = local
            .Where(t => t.ServerId is not null)
            .GroupBy(t => t.ServerId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Ids are added before the download attempt, so a failed import keeps the old local copy
        // rather than deleting it as stale.
        var seen = new HashSet<Guid>();
        var changed = 0;

        foreach (var dto in docs)
        {
            seen.Add(dto.Id);
            byServer.TryGetValue(dto.Id, out var existing);
            // Only the first local copy decides whether the row is unchanged; when duplicates
            // exist the rest are left alone unless content changes.
            var cached = existing?.FirstOrDefault();
            // Both hash and revision must match to skip; a bumped revision with identical content
            // still triggers a re-import.
            if (cached is not null && cached.ServerContentHash == dto.ContentHash && cached.ServerRevision == dto.Revision)
            {
                continue; // unchanged
            }

            try
            {
                var bytes = await api.DownloadTemplateContentAsync(dto.Id, ct).ConfigureAwait(false);
                // Missing or blank version falls back to "1.0" so the import always receives a
                // version string.
                var version = string.IsNullOrWhiteSpace(dto.TemplateVersion) ? "1.0" : dto.TemplateVersion!;

                // PdfForm rows go through the PDF-form import path (the DTO's PayloadJson is the
                // field-set mapping JSON) so the field mapping survives the merge.
                DocumentTemplate imported = dto.Kind == OrgTemplateKind.PdfFormTemplate
                    ? await templates.ImportPdfFormAsync(
                        bytes, dto.Name, dto.DocumentTypeId ?? string.Empty,
                        organization: null, version, PdfFormMapping.Parse(dto.PayloadJson), ct).ConfigureAwait(false)
                    : await templates.ImportAsync(
                        bytes, dto.Name, dto.DocumentTypeId ?? string.Empty, organization: null, version, ct).ConfigureAwait(false);

                // Anchor the imported row to the server identity.
                imported.ServerId = dto.Id;
                imported.ServerContentHash = dto.ContentHash;
                imported.ServerRevision = dto.Revision;
                if (!string.IsNullOrWhiteSpace(dto.Language))
                {
                    imported.Language = dto.Language;
                }

                // Category is normalized so a server-side category id the client doesn't know
                // never lands on the row.
                imported.Category = DocumentTemplateCategories.Normalize(dto.Category);
                // The server identity fields are set after import, so this second write is what
                // links the new row to the server template.
                await templates.UpdateAsync(imported, ct).ConfigureAwait(false);
                changed++;

                // Retire this server row's earlier local copies (re-published → content changed).
                foreach (var old in existing ?? [])
                {
                    try
                    {
                        await templates.DeleteAsync(old.Id, ct).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        onError?.Invoke(ex, "OrgTemplateSync.DeleteReplaced");
                    }
                }
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex, "OrgTemplateSync.ImportTemplate");
            }
        }

        // Server-linked local templates no longer in the hosted document catalog → delete the cached copies.
        foreach (var gone in local.Where(t => t.ServerId is { } sid && !seen.Contains(sid)))
        {
            try
            {
                await templates.DeleteAsync(gone.Id, ct).ConfigureAwait(false);
                changed++;
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex, "OrgTemplateSync.DeleteStale");
            }
        }

        return changed;
    }
}
