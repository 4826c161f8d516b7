using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;

namespace GalneRen.Infrastructure.Persistence.Sync;

/// <summary>
/// Eine mit dem Server abgeglichene Satzart: ihr Name auf dem Draht, ihr Repository und der
/// Fall, zu dem ein Datensatz gehört. Die Nutzlast ist das JSON der Entität, wie der Speicher es
/// schreibt, ohne die Felder, die auf dem Gerät bleiben (<see cref="LocalOnlyAttribute"/>).
/// </summary>
internal abstract class SyncedEntityType
{
    public abstract string Name { get; }

    /// <summary>Every local record of this type as a sync item; the JSON is built only when read.</summary>
    public abstract Task<IReadOnlyList<SyncItem>> SnapshotAsync(IDataStore store, CancellationToken ct);

    /// <summary>The change ticks of the local record, or null when it does not exist.</summary>
    public abstract Task<long?> TicksAsync(IDataStore store, Guid id, CancellationToken ct);

    /// <summary>The local record's wire payload, or null when it does not exist.</summary>
    public abstract Task<string?> PayloadAsync(IDataStore store, Guid id, CancellationToken ct);

    /// <summary>
    /// Stores a payload from the server over the local copy, keeping the fields the server does not
    /// carry; returns the stored record's change ticks.
    /// </summary>
    public abstract Task<long> ApplyAsync(IDataStore store, string payload, CancellationToken ct);

    public abstract Task DeleteAsync(IDataStore store, Guid id, CancellationToken ct);

    /// <summary>The synced types, keyed by wire name.</summary>
    public static readonly IReadOnlyDictionary<string, SyncedEntityType> All = new SyncedEntityType[]
    {
        Of(s => s.Cases, EntityMaps.Case),
        Of(s => s.Persons, EntityMaps.Person),
        Of(s => s.Households, EntityMaps.Household),
        Of(s => s.PhoneContacts, EntityMaps.PhoneContact),
        Of(s => s.EmailContacts, EntityMaps.EmailContact),
        Of(s => s.Appointments, EntityMaps.Appointment),
        Of(s => s.AppointmentSeries, EntityMaps.AppointmentSeries),
        Of(s => s.AppointmentParticipants, EntityMaps.AppointmentParticipant),
        Of(s => s.TimelineMarkers, EntityMaps.TimelineMarker),
        Of(s => s.Tasks, EntityMaps.WorkTask),
        Of(s => s.Goals, EntityMaps.Goal),
        Of(s => s.GoalSteps, EntityMaps.GoalStep),
        Of(s => s.GoalProgress, EntityMaps.GoalProgress),
        Of(s => s.Agreements, EntityMaps.Agreement),
        Of(s => s.Documentations, EntityMaps.Documentation),
        Of(s => s.DocumentationSections, EntityMaps.DocumentationSection),
        Of(s => s.Trips, EntityMaps.Trip),
        Of(s => s.WorkTimeEntries, EntityMaps.WorkTimeEntry),
        Of(s => s.Attachments, EntityMaps.Attachment),
        Of(s => s.AudioMemos, EntityMaps.AudioMemo),
        Of(s => s.Sketches, EntityMaps.Sketch),
        Of(s => s.Media, EntityMaps.MediaItem),
        Of(s => s.StoredDocuments, EntityMaps.StoredDocument),
        Of(s => s.Measures, EntityMaps.CaseMeasure),
        Of(s => s.RateAgreements, EntityMaps.RateAgreement),
        Of(s => s.ServiceRateItems, EntityMaps.ServiceRateItem),
        Of(s => s.ClientSignatures, EntityMaps.ClientSignature),
        Of(s => s.HelpPlanReviews, EntityMaps.HelpPlanReview),
        Of(s => s.ActivityReportClosures, EntityMaps.ActivityReportClosure),
        Of(s => s.PersonCalendars, EntityMaps.PersonCalendar),
        Of(s => s.ExternalCommitments, EntityMaps.ExternalCommitment),
    }.ToDictionary(t => t.Name, StringComparer.Ordinal);

    private static SyncedEntityType Of<T>(Func<IDataStore, IRepository<T>> repository, EntityMap<T> map)
        where T : EntityBase => new Typed<T>(repository, map);

    private sealed class Typed<T>(Func<IDataStore, IRepository<T>> repository, EntityMap<T> map) : SyncedEntityType
        where T : EntityBase
    {
        private static readonly string[] LocalOnly = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetCustomAttribute<LocalOnlyAttribute>() is not null)
            .Select(p => p.Name).ToArray();

        private static readonly PropertyInfo? IsPrivateProperty =
            typeof(T).GetProperty("IsPrivate", BindingFlags.Public | BindingFlags.Instance) is { PropertyType: var type } p
            && type == typeof(bool) ? p : null;

        public override string Name => typeof(T).Name;

        public override async Task<IReadOnlyList<SyncItem>> SnapshotAsync(IDataStore store, CancellationToken ct)
        {
            var all = await repository(store).AllAsync(ct).ConfigureAwait(false);
            return all.Select(e => new SyncItem(
                e.Id,
                Name,
                map.CaseId?.Invoke(e),
                e.UpdatedAt.UtcTicks,
                () => Payload(e),
                IsPrivateProperty?.GetValue(e) is true,
                atomicGroupId: null,
                groupUpdates: false)).ToList();
        }

        public override async Task<long?> TicksAsync(IDataStore store, Guid id, CancellationToken ct)
            => (await repository(store).GetAsync(id, ct).ConfigureAwait(false))?.UpdatedAt.UtcTicks;

        public override async Task<string?> PayloadAsync(IDataStore store, Guid id, CancellationToken ct)
            => await repository(store).GetAsync(id, ct).ConfigureAwait(false) is { } e ? Payload(e) : null;

        public override async Task<long> ApplyAsync(IDataStore store, string payload, CancellationToken ct)
        {
            var incoming = JsonNode.Parse(payload) as JsonObject
                ?? throw new JsonException($"{Name} payload is not an object.");
            var id = incoming.FirstOrDefault(p => string.Equals(p.Key, nameof(EntityBase.Id), StringComparison.OrdinalIgnoreCase))
                .Value?.GetValue<Guid>() ?? throw new JsonException($"{Name} payload carries no id.");
            var local = await repository(store).GetAsync(id, ct).ConfigureAwait(false);
            var merged = payload;
            if (local is not null)
            {
                var localJson = JsonSerializer.Serialize(local, JsonConfig.Options);
                merged = OptionalSyncFields.CarryOver(Name, payload, localJson);
                // Device-only fields are never on the wire, so the local values stay.
                if (LocalOnly.Length > 0 && JsonNode.Parse(merged) is JsonObject target
                    && JsonNode.Parse(localJson) is JsonObject source)
                {
                    foreach (var field in LocalOnly)
                        if (source[field] is { } value) target[field] = value.DeepClone();
                    merged = target.ToJsonString();
                }
            }

            var entity = JsonSerializer.Deserialize<T>(merged, JsonConfig.Options)
                ?? throw new JsonException($"{Name} payload is empty.");
            // The store stamps the change time; that stamp is what the next snapshot compares.
            await repository(store).UpsertAsync(entity, ct).ConfigureAwait(false);
            return entity.UpdatedAt.UtcTicks;
        }

        public override Task DeleteAsync(IDataStore store, Guid id, CancellationToken ct)
            => repository(store).DeleteAsync(id, ct);

        private static string Payload(T entity)
        {
            var json = JsonSerializer.Serialize(entity, JsonConfig.Options);
            if (LocalOnly.Length == 0 || JsonNode.Parse(json) is not JsonObject obj) return json;
            foreach (var field in LocalOnly) obj.Remove(field);
            return obj.ToJsonString();
        }
    }
}
