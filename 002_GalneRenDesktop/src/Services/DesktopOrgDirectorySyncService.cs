/*
 * Mirrors server-side organisation templates into the local store: one fetched list of templates
 * is filtered by kind and applied in turn to institutions, the measure catalog and activity types.
 * Each step matches local rows to templates by their ServerId, updates matches in place, inserts
 * new rows and, for institutions and measures, deletes server-linked rows the list no longer
 * contains. Payload JSON is read leniently, so an empty or unreadable payload falls back to the
 * template's Name and default values. After the activity types are written, local alias pairs read
 * from the store are reported back to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;
using InstitutionType = GalneRen.Core.Domain.InstitutionType;

namespace GalneRen.Desktop.Services
{
    /// <summary>Spiegelt Institutionen, Maßnahmenarten und danach die Aktivitätstypen vom Server.</summary>
    public sealed class DesktopOrgDirectorySyncService
    {
        /// <summary>
        /// Shared by every step; each step reads its current rows from it before writing.
        /// </summary>
        private readonly IDataStore _store;

        public DesktopOrgDirectorySyncService(IDataStore store) => _store = store;

        /// <summary>
        /// Runs the four steps in order. Any exception, cancellation included, ends the run and
        /// reaches the caller, which records it; whatever earlier steps already wrote stays in the store.
        /// </summary>
        public async Task ApplyAsync(IServerApiClient api, CancellationToken ct = default)
        {
            // A single fetch serves all steps, so every step works from the same server snapshot
            // and filters it by Kind.
            var all = await api.GetOrgTemplatesAsync(ct).ConfigureAwait(false);
            await ApplyInstitutionsAsync(all, ct).ConfigureAwait(false);
            await ApplyMeasureCatalogAsync(all, ct).ConfigureAwait(false);
            await ApplyActivityTypesAsync(all, ct).ConfigureAwait(false);
            // Runs after ApplyActivityTypesAsync, so the aliases are read from the store after
            // this run's activity-type writes.
            await ReportActivityTypeAliasesAsync(api, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Case-insensitive matching lets payload keys such as "name" or "NAME" bind to the record
        /// parameters.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// Every member is nullable because payload fields may be missing; Types holds raw integers
        /// that are checked against InstitutionType later.
        /// </summary>
        private sealed record InstitutionPayload(
            string? Name,
            List<int>? Types,
            Address? Address,
            string? Phone,
            string? Email,
            string? Notes);

        private sealed record MeasurePayload(string? Name, string? Area, string? LegalBasis);

        /// <summary>
        /// Scope stays a raw int here and is validated against ActivityScope during the apply step.
        /// </summary>
        private sealed record ActivityTypePayload(
            string? TechnicalCode,
            string? DisplayName,
            int? Scope,
            bool? DefaultRequiresCase,
            bool? DefaultRequiresMeasure,
            string? Category);

        /// <summary>
        /// Spiegelt den Aktivitätstyp-Katalog (`ActivityTypeDirectory`). Lokale Typen werden per Server-Id
        /// gematcht und in situ aktualisiert (gleiche lokale Id); gibt es zu einer Server-Id mehrere lokale
        /// Kopien, wird eine aktive bevorzugt. Neue Server-Typen ohne lokale Kopie erhalten dieselbe Id lokal.
        /// </summary>
        private async Task ApplyActivityTypesAsync(IReadOnlyList<OrgTemplateDto> all, CancellationToken ct)
        {
            var current = await _store.ActivityTypes.AllAsync(ct).ConfigureAwait(false);
            // True sorts above false in a descending order, so for two local rows sharing one
            // ServerId, an inactive and an active one, the active row is chosen; the other copy is
            // neither updated nor removed here.
            var byServerId = current
                .Where(a => a.ServerId != null)
                .GroupBy(a => a.ServerId!.Value)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(a => a.IsActive).First());

            var seen = new HashSet<Guid>();
            foreach (var o in all.Where(x => x.Kind == OrgTemplateKind.ActivityType))
            {
                // The id is recorded before the payload is parsed, so a template with an
                // unreadable payload still counts as present on the server.
                seen.Add(o.Id);
                var p = ParseActivityType(o.PayloadJson);
                // Without a usable code, the Guid in "N" format (32 hex digits, no hyphens)
                // becomes the code. Only a payload code is trimmed; the display name below is used
                // untrimmed.
                var technicalCode = !string.IsNullOrWhiteSpace(p.TechnicalCode) ? p.TechnicalCode.Trim() : o.Id.ToString("N");
                var displayName = !string.IsNullOrWhiteSpace(p.DisplayName) ? p.DisplayName! : o.Name;
                // A missing value, or a number such as 99 that ActivityScope does not define,
                // falls back to CaseRelated.
                var scope = p.Scope is { } s && Enum.IsDefined(typeof(ActivityScope), s)
                    ? (ActivityScope)s
                    : ActivityScope.CaseRelated;

                if (byServerId.TryGetValue(o.Id, out var existing))
                {
                    // Every field is overwritten, so a payload without Category sets it to null,
                    // and a previously deactivated row is made active again.
                    existing.TechnicalCode = technicalCode;
                    existing.DisplayName = displayName;
                    existing.Scope = scope;
                    existing.DefaultRequiresCase = p.DefaultRequiresCase ?? false;
                    existing.DefaultRequiresMeasure = p.DefaultRequiresMeasure ?? false;
                    existing.Category = p.Category;
                    existing.IsSystemType = false;
                    existing.IsActive = true;
                    await _store.ActivityTypes.UpsertAsync(existing, ct).ConfigureAwait(false);
                }
                else
                {
                    // A new row takes the server id as its local Id as well, so later runs find it
                    // through ServerId and its Id equals that ServerId.
                    await _store.ActivityTypes.UpsertAsync(new ActivityType
                    {
                        Id = o.Id,
                        ServerId = o.Id,
                        TechnicalCode = technicalCode,
                        DisplayName = displayName,
                        Scope = scope,
                        DefaultRequiresCase = p.DefaultRequiresCase ?? false,
                        DefaultRequiresMeasure = p.DefaultRequiresMeasure ?? false,
                        Category = p.Category,
                        IsSystemType = false,
                        IsActive = true,
                    }, ct).ConfigureAwait(false);
                }
            }

            // Receives every ActivityType id seen in this run; this method deletes no activity
            // types itself, unlike the institution and measure steps.
            await ActivityTypeChoices.ApplyServerCatalogAsync(_store, seen, ct).ConfigureAwait(false);
        }

        private async Task ApplyInstitutionsAsync(IReadOnlyList<OrgTemplateDto> all, CancellationToken ct)
        {
            var current = await _store.GetInstitutionsAsync(ct).ConfigureAwait(false);
            // ToDictionary throws if two local institutions share a ServerId, and that ends the
            // whole run.
            var byServerId = current.Where(i => i.ServerId != null)
                .ToDictionary(i => i.ServerId!.Value, i => i);

            var seen = new HashSet<Guid>();
            foreach (var o in all.Where(x => x.Kind == OrgTemplateKind.Institution))
            {
                seen.Add(o.Id);
                var p = ParseInstitution(o.PayloadJson);
                var name = string.IsNullOrWhiteSpace(p.Name) ? o.Name : p.Name!;
                // A null list becomes empty; undefined values are dropped and repeats collapse.
                // For example, [1, 1, 99] yields the single type 1, provided 1 is defined and 99
                // is not.
                var types = (p.Types ?? new List<int>())
                    .Where(t => Enum.IsDefined(typeof(InstitutionType), t))
                    .Select(t => (InstitutionType)t)
                    .Distinct()
                    .ToList();

                if (byServerId.TryGetValue(o.Id, out var existing))
                {
                    existing.Name = name;
                    existing.Types = types;
                    // Address, phone, email and notes are taken as-is, so a field missing from the
                    // payload clears the local value.
                    existing.Address = p.Address;
                    existing.Phone = p.Phone;
                    existing.Email = p.Email;
                    existing.Notes = p.Notes;
                    existing.IsActive = true;
                    // The template's TargetId becomes the institution's owning organisation on
                    // both update and insert.
                    existing.OrganizationId = o.TargetId;
                    await _store.Institutions.UpsertAsync(existing, ct).ConfigureAwait(false);
                }
                else
                {
                    // No local Id is set from the server id here; later runs find this row only by
                    // its ServerId.
                    await _store.Institutions.UpsertAsync(new InstitutionReference
                    {
                        ServerId = o.Id,
                        Name = name,
                        Types = types,
                        Address = p.Address,
                        Phone = p.Phone,
                        Email = p.Email,
                        Notes = p.Notes,
                        IsActive = true,
                        OrganizationId = o.TargetId,
                    }, ct).ConfigureAwait(false);
                }
            }

            // Iterates the snapshot read before the upserts, so rows inserted in this run are
            // never candidates. Rows without a ServerId are local-only and are kept; server-linked
            // rows whose id was not seen are deleted.
            foreach (var lost in current.Where(i => i.ServerId is { } sid && !seen.Contains(sid)))
            {
                await _store.Institutions.DeleteAsync(lost.Id, ct).ConfigureAwait(false);
            }
        }

        private async Task ApplyMeasureCatalogAsync(IReadOnlyList<OrgTemplateDto> all, CancellationToken ct)
        {
            var current = await _store.GetMeasureCatalogAsync(ct).ConfigureAwait(false);
            // As with institutions, a duplicated ServerId among local entries makes ToDictionary
            // throw and ends the run.
            var byServerId = current.Where(m => m.ServerId != null)
                .ToDictionary(m => m.ServerId!.Value, m => m);

            var seen = new HashSet<Guid>();
            foreach (var o in all.Where(x => x.Kind == OrgTemplateKind.MeasureTemplate))
            {
                seen.Add(o.Id);
                var p = ParseMeasure(o.PayloadJson);
                var name = string.IsNullOrWhiteSpace(p.Name) ? o.Name : p.Name!;

                if (byServerId.TryGetValue(o.Id, out var existing))
                {
                    existing.Name = name;
                    existing.Area = p.Area;
                    existing.LegalBasis = p.LegalBasis;
                    existing.IsActive = true;
                    existing.IsSystem = false;
                    await _store.MeasureCatalog.UpsertAsync(existing, ct).ConfigureAwait(false);
                }
                else
                {
                    // As with institutions, the new entry's local Id is not derived from the
                    // server id.
                    await _store.MeasureCatalog.UpsertAsync(new MeasureCatalogEntry
                    {
                        ServerId = o.Id,
                        Name = name,
                        Area = p.Area,
                        LegalBasis = p.LegalBasis,
                        IsActive = true,
                        IsSystem = false,
                    }, ct).ConfigureAwait(false);
                }
            }

            // Same rule as for institutions: only server-linked entries missing from this snapshot
            // are deleted, and local-only entries stay.
            foreach (var lost in current.Where(m => m.ServerId is { } sid && !seen.Contains(sid)))
            {
                await _store.MeasureCatalog.DeleteAsync(lost.Id, ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Three cases yield an all-null payload: blank input, the JSON literal null (Deserialize
        /// returns null) and any exception, such as malformed JSON or a type mismatch. The caller
        /// then uses the template's Name and empty values, so one bad payload never stops the run.
        /// </summary>
        private static InstitutionPayload ParseInstitution(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new InstitutionPayload(null, null, null, null, null, null);
            }

            try
            {
                return JsonSerializer.Deserialize<InstitutionPayload>(json, Json) ??
                       new InstitutionPayload(null, null, null, null, null, null);
            }
            catch
            {
                return new InstitutionPayload(null, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Same fallback rules as ParseInstitution: blank, null-literal or unreadable JSON yields
        /// an all-null payload.
        /// </summary>
        private static MeasurePayload ParseMeasure(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new MeasurePayload(null, null, null);
            }

            try
            {
                return JsonSerializer.Deserialize<MeasurePayload>(json, Json) ??
                       new MeasurePayload(null, null, null);
            }
            catch
            {
                return new MeasurePayload(null, null, null);
            }
        }

        /// <summary>
        /// Same fallback rules; an all-null result gives the code, display name and scope fallbacks
        /// in ApplyActivityTypesAsync.
        /// </summary>
        private static ActivityTypePayload ParseActivityType(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new ActivityTypePayload(null, null, null, null, null, null);
            }

            try
            {
                return JsonSerializer.Deserialize<ActivityTypePayload>(json, Json) ?? new ActivityTypePayload(null, null, null, null, null, null);
            }
            catch
            {
                return new ActivityTypePayload(null, null, null, null, null, null);
            }
        }

        private async Task ReportActivityTypeAliasesAsync(IServerApiClient api, CancellationToken ct)
        {
            // An empty list ends the step without a server call.
            var aliases = await ActivityTypeChoices.LegacyServerAliasesAsync(_store, ct).ConfigureAwait(false);
            if (aliases.Count == 0)
                return;

            try
            {
                // Each local/server id pair becomes one report entry. A failed report only writes
                // a debug line, while cancellation is excluded from the filter and still reaches
                // the caller of ApplyAsync.
                await api.ReportActivityTypeAliasesAsync(new ActivityTypeAliasReport
                {
                    Aliases = aliases
                        .Select(a => new ActivityTypeAliasEntry { LocalId = a.LocalId, ServerId = a.ServerId })
                        .ToList(),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Aliaserklärung ist ein Komfort-Schritt; eine Abweichung blockiert den restlichen Sync nicht.
                System.Diagnostics.Debug.WriteLine($"[OrgSync] Aliaserklärung fehlgeschlagen: {ex.GetType().Name}");
            }
        }
    }
}
