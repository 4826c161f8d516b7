using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Builds a canonical <see cref="ActivityReport"/> from time entries: filters by scope and period,
/// orders chronologically, aggregates totals, splits contact times, buckets into periods and hashes
/// the content.
/// </summary>
public static class ActivityReportBuilder
{
    // Period labels are German regardless of the device culture.
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Snapshot serialization: not indented, nulls omitted.</summary>
    private static readonly JsonSerializerOptions SnapshotJson = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    /// <param name="closures">
    /// Every closure of the tenant. When one of them closes the report period the report is marked
    /// <see cref="ActivityReport.IsClosed"/>.
    /// </param>
    /// <param name="liveHash">
    /// The content hash the live entries have now, carried along so it can be compared with
    /// <see cref="ActivityReport.Hash"/>.
    /// </param>
    /// <param name="fromSnapshot">
    /// The entries come from a closure's snapshot; only then are the snapshot's pricing, measures,
    /// recipients, unpriced ids and mileage kept on the report.
    /// </param>
    public static ActivityReport Build(ActivityReportRequest request,
        IEnumerable<ActivityReportEntry> entries,
        ActivityReportContext? context = null,
        IEnumerable<ActivityReportClosure>? closures = null,
        string? liveHash = null,
        bool fromSnapshot = false,
        bool snapshotWithheld = false,
        IReadOnlyList<ActivityReportSnapshotRate>? snapshotPricing = null,
        IReadOnlyList<ActivityReportSnapshotMeasure>? snapshotMeasures = null,
        IReadOnlyList<ActivityReportSnapshotCaseRecipient>? snapshotCaseRecipients = null,
        IReadOnlyList<Guid>? snapshotUnpricedEntryIds = null,
        IReadOnlyList<Guid>? snapshotRedactedEntryIds = null,
        IReadOnlyList<ActivityReportSnapshotMileage>? snapshotMileage = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(entries);
        context ??= ActivityReportContext.Empty;

        // Entries with no start time sort before timed ones on the same day; Id breaks the
        // remaining ties so the order, and the hash, are deterministic.
        var filtered = entries
            .Where(e => request.Period.Contains(e.Date))
            .Where(e => request.Scope == ActivityReportScope.Worker
                ? request.WorkerId is null || e.WorkerId == request.WorkerId
                : request.CaseId is null || e.CaseId == request.CaseId)
            .OrderBy(e => e.Date).ThenBy(e => e.Start ?? TimeOnly.MinValue).ThenBy(e => e.Id)
            .ToList();

        var groups = BuildGroups(request, filtered);
        var faceToFace = filtered.Where(e => e.ContactMode == ContactMode.FaceToFace).Sum(e => e.Minutes);
        var indirect = filtered.Where(e => e.ContactMode == ContactMode.Indirect).Sum(e => e.Minutes);
        var unspecified = filtered.Where(e => e.ContactMode == ContactMode.Unspecified).Sum(e => e.Minutes);
        var total = filtered.Sum(e => e.Minutes);

        var closureList = closures?.ToList() ?? [];
        // Without any closures the period rules are not consulted and the report is open.
        var isClosed = closureList.Count > 0
            && PeriodClosureRules.IsPeriodClosed(request.Period, request.Scope, request.CaseId, request.WorkerId, closureList);

        return new ActivityReport
        {
            Request = request,
            Context = context,
            Entries = filtered,
            Groups = groups,
            TotalMinutes = total,
            FaceToFaceMinutes = faceToFace,
            IndirectMinutes = indirect,
            UnspecifiedMinutes = unspecified,
            SignedCount = filtered.Count(e => e.SignatureState == SignatureState.Signed),
            UnsignedCount = filtered.Count(e => e.SignatureState == SignatureState.NotSigned),
            DeclinedCount = filtered.Count(e => e.SignatureState == SignatureState.Declined),
            LockedCount = filtered.Count(e => e.IsLocked),
            TargetMinutes = TargetMinutes(request, context),
            WeeklyTargetMinutes = WeeklyTargetMinutes(context),
            IsClosed = isClosed,
            Hash = ComputeHash(filtered),
            LiveHash = liveHash,
            FromSnapshot = fromSnapshot,
            SnapshotWithheld = snapshotWithheld,
            SnapshotPricing = fromSnapshot ? snapshotPricing : null,
            SnapshotMeasures = fromSnapshot ? snapshotMeasures : null,
            SnapshotCaseRecipients = fromSnapshot ? snapshotCaseRecipients : null,
            SnapshotUnpricedEntryIds = fromSnapshot ? snapshotUnpricedEntryIds : null,
            SnapshotMileage = fromSnapshot ? snapshotMileage : null,
            RedactedCount = fromSnapshot ? (snapshotRedactedEntryIds?.Count ?? 0) : 0
        };
    }

    /// <summary>The frozen form of the report, as stored with a closure.</summary>
    public static ActivityReportSnapshot ToSnapshot(ActivityReport report, DateTimeOffset createdAt,
        IReadOnlyList<ActivityReportSnapshotRate>? pricing = null,
        IReadOnlyList<ActivityReportSnapshotMeasure>? measures = null,
        IReadOnlyList<ActivityReportSnapshotCaseRecipient>? caseRecipients = null,
        IReadOnlyList<Guid>? unpricedEntryIds = null,
        IReadOnlyList<ActivityReportSnapshotMileage>? mileage = null)
    {
        ArgumentNullException.ThrowIfNull(report);
        return new ActivityReportSnapshot(
            report.Request.Scope,
            report.Request.Period.Key,
            report.Request.CaseId,
            report.Request.WorkerId,
            report.Context,
            report.Entries,
            report.Hash,
            createdAt,
            pricing,
            measures,
            caseRecipients,
            unpricedEntryIds,
            null,
            // An empty mileage list is stored as null.
            mileage is { Count: > 0 } ? mileage : null);
    }

    /// <summary>
    /// Collects, for the given entries, the rates, unpriced flags, measures, recipients and trip
    /// mileage that the active closures' materializations froze. Closures are read in closing order
    /// and the first one to answer for an entry wins.
    /// </summary>
    public static ActivityReportFrozenData CollectFrozen(
        IEnumerable<ActivityReportClosure> closures,
        IReadOnlyCollection<Guid> entryIds)
    {
        ArgumentNullException.ThrowIfNull(closures);
        ArgumentNullException.ThrowIfNull(entryIds);
        var wanted = entryIds.ToHashSet();

        var rates = new Dictionary<Guid, ActivityReportSnapshotRate>();
        var unpriced = new HashSet<Guid>();
        var measures = new Dictionary<Guid, ActivityReportSnapshotMeasure>();
        var recipients = new Dictionary<Guid, ActivityReportSnapshotCaseRecipient>();
        // Mileage is keyed by the trip's own id, not by entry.
        var mileage = new Dictionary<Guid, ActivityReportSnapshotMileage>();
        // With no wanted ids no snapshot is parsed; the result is the same empty shape as a full
        // run that finds nothing.
        if (wanted.Count == 0)
        {
            return new ActivityReportFrozenData(rates, unpriced, measures, recipients)
            {
                MileageByTrip = mileage
            };
        }
        // Ordering by ClosedAt, then CreatedAt, then Id keeps the result stable for closures
        // closed at the same moment, so "first one wins" never depends on input order.
        foreach (var closure in closures
            .Where(c => c.IsActive && !string.IsNullOrEmpty(c.ReportSnapshotJson))
            .OrderBy(c => c.ClosedAt).ThenBy(c => c.CreatedAt).ThenBy(c => c.Id))
        {
            var snapshot = ParseSnapshot(closure.ReportSnapshotJson);
            if (snapshot is null)
                continue;
            // A snapshot that shares no entry with the request contributes nothing, not even its
            // mileage, so trips of unrelated closures stay out.
            var overlapping = snapshot.Entries.Where(e => wanted.Contains(e.Id)).ToList();
            if (overlapping.Count == 0)
                continue;
            CollectFrozenPricing(snapshot, wanted, rates, unpriced);
            CollectFrozenMeasures(snapshot, overlapping, measures);
            CollectFrozenRecipients(snapshot, overlapping, recipients);
            // TryAdd keeps the first closure's frozen trip; a later snapshot carrying the same
            // trip id is ignored.
            foreach (var m in snapshot.Mileage ?? [])
                mileage.TryAdd(m.TripId, m);
        }
        return new ActivityReportFrozenData(rates, unpriced, measures, recipients)
        {
            MileageByTrip = mileage
        };
    }

    // An entry already marked unpriced by an earlier closure gets no rate from a later one.
    private static void CollectFrozenPricing(
        ActivityReportSnapshot snapshot,
        HashSet<Guid> wanted,
        Dictionary<Guid, ActivityReportSnapshotRate> rates,
        HashSet<Guid> unpriced)
    {
        foreach (var rate in snapshot.Pricing ?? [])
        {
            // The rate is stored without its entry list, so each wanted id points at the same
            // pricing row and the list of other entries is not carried into the frozen data.
            var positional = rate with { EntryIds = null };
            foreach (var id in rate.EntryIds ?? [])
                if (wanted.Contains(id) && !unpriced.Contains(id))
                    rates.TryAdd(id, positional);
        }
        // Pricing runs first, so an id that got a rate from this snapshot is not also marked
        // unpriced; an id marked unpriced here stays without a rate from later closures.
        foreach (var id in snapshot.UnpricedEntryIds ?? [])
            if (wanted.Contains(id) && !rates.ContainsKey(id))
                unpriced.Add(id);
    }

    // First materialization containing the entry wins.
    private static void CollectFrozenMeasures(
        ActivityReportSnapshot snapshot,
        List<ActivityReportEntry> overlapping,
        Dictionary<Guid, ActivityReportSnapshotMeasure> measures)
    {
        if (snapshot.Measures is null)
            return;
        var index = new FrozenMeasureIndex(snapshot.Measures);
        foreach (var entry in overlapping)
            measures.TryAdd(entry.Id, index.Resolve(entry));
    }

    // First materialization that resolves a recipient for the entry wins.
    private static void CollectFrozenRecipients(
        ActivityReportSnapshot snapshot,
        List<ActivityReportEntry> overlapping,
        Dictionary<Guid, ActivityReportSnapshotCaseRecipient> recipients)
    {
        if (snapshot.CaseRecipients is null)
            return;
        var index = new FrozenRecipientIndex(snapshot.CaseRecipients);
        foreach (var entry in overlapping)
        {
            var recipient = index.Resolve(entry);
            if (recipient is not null)
                recipients.TryAdd(entry.Id, recipient);
        }
    }

    public static string SerializeSnapshot(ActivityReportSnapshot snapshot) =>
        JsonSerializer.Serialize(snapshot, SnapshotJson);

    public static ActivityReportSnapshot? ParseSnapshot(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            // An unreadable snapshot counts the same as a missing one, so callers treat a corrupt
            // materialization as absent instead of failing.
            return JsonSerializer.Deserialize<ActivityReportSnapshot>(json, SnapshotJson);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Every case a materialization embeds: entries, measures and recipients.</summary>
    public static IReadOnlyList<Guid> EmbeddedCaseIds(string? snapshotJson) =>
        ParseSnapshot(snapshotJson) is { } snapshot ? EmbeddedCaseIds(snapshot) : Array.Empty<Guid>();

    public static IReadOnlyList<Guid> EmbeddedCaseIds(ActivityReportSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // Entries without a case map to Guid.Empty and are then removed with other empty ids.
        return snapshot.Entries.Select(e => e.CaseId ?? Guid.Empty)
            .Concat(snapshot.Measures?.Select(m => m.CaseId) ?? Enumerable.Empty<Guid>())
            .Concat(snapshot.CaseRecipients?.Select(r => r.CaseId) ?? Enumerable.Empty<Guid>())
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToList();
    }

    /// <summary>Every id a materialization embeds, entries and trips both.</summary>
    // Trip ids are included, so consumers that walk the set must expect ids that name no entry.
    public static IReadOnlyList<Guid> EmbeddedEntryIds(string? snapshotJson) =>
        ParseSnapshot(snapshotJson) is { } snapshot
            ? snapshot.Entries.Select(e => e.Id).Concat(EmbeddedTripIds(snapshot)).Where(id => id != Guid.Empty).Distinct().ToList()
            : new List<Guid>();

    /// <summary>Every trip a materialization embeds.</summary>
    public static IReadOnlyList<Guid> EmbeddedTripIds(ActivityReportSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return (snapshot.Mileage ?? [])
            .Select(m => m.TripId).Where(id => id != Guid.Empty).Distinct().ToList();
    }

    public static bool SnapshotReferences(string? snapshotJson, Guid? caseId, Guid? entryId)
    {
        var snapshot = ParseSnapshot(snapshotJson);
        if (snapshot is null)
            return false;
        // A case id of Guid.Empty matches nothing, so entries without a case are never referenced
        // through the case.
        if (snapshot.Entries.Any(e => (caseId is { } c && c != Guid.Empty && e.CaseId == c) || (entryId is { } x && e.Id == x)))
            return true;
        // A trip is referenced by its own id.
        return entryId is { } trip && (snapshot.Mileage ?? []).Any(m => m.TripId == trip);
    }

    /// <summary>
    /// The materialization with the deleted entries gone everywhere: entries, pricing, measures and
    /// recipients. A rate, measure or recipient that answers only for deleted entries answers for
    /// nothing, so it goes too; a measure or recipient without entry ids goes when no entry of its
    /// case is left. Null when nothing is removed.
    /// </summary>
    public static string? WithoutEntries(string snapshotJson, IReadOnlyCollection<Guid> entryIds)
    {
        ArgumentNullException.ThrowIfNull(entryIds);
        if (entryIds.Count == 0 || ParseSnapshot(snapshotJson) is not { } snapshot)
            return null;
        // Only ids that really occur in the snapshot count as gone, so RedactedEntryIds never
        // records ids the closure never held.
        var gone = snapshot.Entries.Select(e => e.Id).Where(entryIds.Contains).Distinct().ToList();
        var removedTrips = (snapshot.Mileage ?? [])
            .Where(m => entryIds.Contains(m.TripId)).Select(m => m.TripId).ToHashSet();
        // Neither entries nor trips are going: nothing to write.
        if (gone.Count == 0 && removedTrips.Count == 0)
            return null;
        var goneSet = gone.ToHashSet();
        var remaining = snapshot.Entries.Where(e => !goneSet.Contains(e.Id)).ToList();
        var remainingCases = remaining.Select(e => e.CaseId ?? Guid.Empty).Where(id => id != Guid.Empty).ToHashSet();
        // The tuple keeps the unpruned entry list next to the pruned row, because Keeps must know
        // whether the row had an entry list at all: a null list and a list pruned to empty are
        // treated differently.
        var after = snapshot with
        {
            Entries = remaining,
            Pricing = snapshot.Pricing?.Select(r => (r.EntryIds, Pruned: r with { EntryIds = Keep(r.EntryIds) }))
                .Where(x => Keeps(x.EntryIds, x.Pruned.EntryIds, Guid.Empty)).Select(x => x.Pruned).ToList(),
            Measures = snapshot.Measures?.Select(m => (m.EntryIds, Pruned: m with { EntryIds = Keep(m.EntryIds) }))
                .Where(x => Keeps(x.EntryIds, x.Pruned.EntryIds, x.Pruned.CaseId)).Select(x => x.Pruned).ToList(),
            CaseRecipients = snapshot.CaseRecipients?.Select(r => (r.EntryIds, Pruned: r with { EntryIds = Keep(r.EntryIds) }))
                .Where(x => Keeps(x.EntryIds, x.Pruned.EntryIds, x.Pruned.CaseId)).Select(x => x.Pruned).ToList(),
            UnpricedEntryIds = Keep(snapshot.UnpricedEntryIds),
            // A trip goes when it is deleted itself or when its anchor entry goes.
            Mileage = (snapshot.Mileage ?? [])
                .Where(m => !removedTrips.Contains(m.TripId) && !(m.AnchorEntryId is { } a && goneSet.Contains(a))).ToList() is { Count: > 0 } mileage
                ? mileage : null,
            RedactedEntryIds = (snapshot.RedactedEntryIds ?? []).Concat(gone).Distinct().ToList()
        };
        return SerializeSnapshot(after);

        // Each entry list keeps every member the closure recorded EXCEPT deleted ones.
        IReadOnlyList<Guid>? Keep(IReadOnlyList<Guid>? ids) =>
            ids?.Where(id => !goneSet.Contains(id)).ToList();

        // A row with entry ids stays while any of them is left; a row without them stays while its
        // case still has entries (or it names no case).
        bool Keeps(IReadOnlyList<Guid>? before, IReadOnlyList<Guid>? pruned, Guid caseId) =>
            before is not null
                ? pruned is { Count: > 0 }
                : caseId == Guid.Empty || remainingCases.Contains(caseId);
    }

    /// <summary>
    /// The active closure with a snapshot that serves the report period: one of the same period kind
    /// and start, else the narrowest whose span covers the whole period. Null for a total period.
    /// </summary>
    public static ActivityReportClosure? FindSnapshotClosure(ActivityReportRequest request,
        IEnumerable<ActivityReportClosure> closures) => FindClosure(request, closures, requireSnapshot: true);

    /// <summary>
    /// The active closure covering the report period, materialized or not, chosen as in
    /// <see cref="FindSnapshotClosure"/>.
    /// </summary>
    public static ActivityReportClosure? FindCoveringClosure(ActivityReportRequest request,
        IEnumerable<ActivityReportClosure> closures) => FindClosure(request, closures, requireSnapshot: false);

    private static ActivityReportClosure? FindClosure(ActivityReportRequest request,
        IEnumerable<ActivityReportClosure> closures, bool requireSnapshot)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(closures);
        // A total period is never served by a closure, so total reports are always built from live
        // entries.
        if (request.Period.IsTotal)
            return null;
        ActivityReportClosure? narrowest = null;
        var narrowestDays = int.MaxValue;
        foreach (var closure in closures)
        {
            if (!closure.IsActive)
                continue;
            if (requireSnapshot && string.IsNullOrEmpty(closure.ReportSnapshotJson))
                continue;
            // A worker request with no WorkerId matches only closures whose WorkerUserId is also
            // null; the same holds for cases.
            var sameScope = request.Scope == ActivityReportScope.Worker
                ? closure.Scope == ClosureScope.Worker && closure.WorkerUserId == request.WorkerId
                : closure.Scope == ClosureScope.Case && closure.CaseId == request.CaseId;
            if (!sameScope)
                continue;
            // An exact period match wins outright.
            if (closure.PeriodKind == request.Period.Kind && closure.PeriodStart == request.Period.Start)
                return closure;
            var span = PeriodClosureRules.PeriodOf(closure);
            // A total closure never serves a period report, even though it would cover it.
            if (span.IsTotal)
                continue;
            // The closure's span must cover the whole report period, not merely overlap it. The
            // narrowest closure that still covers wins.
            if (!span.Contains(request.Period.Start) || !span.Contains(request.Period.End))
                continue;
            // The span length in days is compared only with other spans; with equal lengths the
            // first closure found wins because the comparison is strict.
            var days = span.End.DayNumber - span.Start.DayNumber;
            if (days < narrowestDays)
            {
                narrowest = closure;
                narrowestDays = days;
            }
        }
        return narrowest;
    }

    /// <summary>
    /// Renders a report from a closure's materialized snapshot: the entries as frozen at closure,
    /// locked, instead of whatever the live rows have drifted to. Returns null when the closure
    /// carries no readable snapshot.
    /// </summary>
    public static ActivityReport? BuildFromSnapshot(ActivityReportRequest request, GalneRen.Core.Domain.ActivityReportClosure closure,
        IEnumerable<GalneRen.Core.Domain.ActivityReportClosure> closures, string? liveHash)
    {
        ArgumentNullException.ThrowIfNull(closure);
        var snapshot = ParseSnapshot(closure.ReportSnapshotJson);
        if (snapshot is null)
            return null;
        // Frozen entries are shown as locked whatever their stored flag was, so LockedCount equals
        // the entry count for snapshot reports.
        var entries = snapshot.Entries.Select(e => e with { IsLocked = true });
        return Build(
            request,
            entries,
            snapshot.Context,
            closures,
            liveHash,
            fromSnapshot: true,
            snapshotPricing: snapshot.Pricing,
            snapshotMeasures: snapshot.Measures,
            snapshotCaseRecipients: snapshot.CaseRecipients,
            snapshotUnpricedEntryIds: snapshot.UnpricedEntryIds,
            snapshotRedactedEntryIds: snapshot.RedactedEntryIds,
            snapshotMileage: snapshot.Mileage);
    }

    /// <summary>
    /// The approved minutes per week; null when nothing is approved or the quota period has no
    /// weekly equivalent.
    /// </summary>
    public static int? WeeklyTargetMinutes(ActivityReportContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (context.ApprovedMinutes is not { } approved || approved <= 0)
            return null;
        return context.QuotaPeriod switch
        {
            QuotaPeriod.Weekly => approved,
            QuotaPeriod.Daily => approved * 5,
            QuotaPeriod.Monthly => (int)Math.Round(approved * 12 / 52.1775),
            QuotaPeriod.Yearly => (int)Math.Round(approved / 52.1775),
            _ => null
        };
    }

    /// <summary>
    /// The target minutes for the report period, scaled from the approved quota; null when nothing
    /// is approved.
    /// </summary>
    public static int? TargetMinutes(ActivityReportRequest request, ActivityReportContext context)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(context);
        if (context.ApprovedMinutes is not { } approved || approved <= 0)
            return null;
        var period = request.Period;
        if (period.IsTotal)
        {
            if (context.QuotaPeriod == QuotaPeriod.Total)
                return approved;
            if (context.CaseStart is not { } from)
                return null;
            // An open-ended case is scaled up to today on the local clock, so the total target
            // grows each day the report is rendered.
            var until = context.CaseEnd ?? DateOnly.FromDateTime(DateTime.Today);
            if (until < from)
                return null;
            return Scale(approved, context.QuotaPeriod, new ReportPeriod(ReportPeriodKind.Total, from, until));
        }
        // A case that starts or ends during the window shows the target covering the days it was
        // assigned for, not the whole window.
        var window = period;
        // The window is narrowed only when the case boundary lies inside it; a case starting
        // before or ending after the window leaves it unchanged.
        if (context.CaseStart is { } started && started > window.Start && started <= window.End)
            window = window with { Start = started };
        if (context.CaseEnd is { } ended && ended < window.End && ended >= window.Start)
            window = window with { End = ended };
        // With no quota period the approved minutes are shown in full, without scaling to the
        // window.
        return context.QuotaPeriod == QuotaPeriod.Total
            ? approved
            : Scale(approved, context.QuotaPeriod, window);
    }

    private static int Scale(int approved, QuotaPeriod quota, ReportPeriod window)
    {
        // Both ends are counted: a 1–31 January window has 31 days. A weekly quota of 600 gives
        // 600 * 31 / 7 ≈ 2657.1, rounded to 2657; a monthly quota of 3,000 gives 3000 * 31 /
        // 30.4375 ≈ 3055.4, rounded to 3055.
        var days = window.End.DayNumber - window.Start.DayNumber + 1;
        double scaled = quota switch
        {
            QuotaPeriod.Daily => approved * (double)days,
            QuotaPeriod.Weekly => approved * days / 7.0,
            QuotaPeriod.Monthly => approved * days / (365.25 / 12),
            QuotaPeriod.Yearly => approved * days / 365.25,
            _ => approved
        };
        return (int)Math.Round(scaled);
    }

    private static IReadOnlyList<ActivityReportGroup> BuildGroups(ActivityReportRequest request, List<ActivityReportEntry> entries)
    {
        // A total period has no months to split by; worker reports are grouped by case instead and
        // case reports get no groups.
        if (request.Period.Kind == ReportPeriodKind.Total)
            return request.Scope == ActivityReportScope.Worker ? GroupByCase(entries) : [];

        // Entries are already in date order, so each month's list keeps chronological order.
        return entries.GroupBy(e => ReportPeriod.Month(e.Date))
            .OrderBy(g => g.Key.Start)
            .Select(g =>
            {
                var list = g.ToList();
                return new ActivityReportGroup(g.Key.Key, g.Key.Label(De), g.Key.Start, g.Key.End,
                    list.Sum(e => e.Minutes), list.Where(e => e.ContactMode == ContactMode.FaceToFace).Sum(e => e.Minutes),
                    list.Count, list.Count(e => e.SignatureState == SignatureState.Signed), list);
            })
            .ToList();
    }

    private static IReadOnlyList<ActivityReportGroup> GroupByCase(List<ActivityReportEntry> entries) =>
        entries.GroupBy(e => e.CaseId)
            .OrderBy(g => g.First().CaseLabel ?? "\uFFFF")
            .Select(g =>
            {
                var list = g.ToList();
                // Entries without a case form a single group keyed "none" and labelled with the
                // localized cross-case text.
                return new ActivityReportGroup(g.Key?.ToString("D") ?? "none", list[0].CaseLabel ?? CoreStrings.Get("Rep_CrossCase"),
                    list.Min(e => e.Date), list.Max(e => e.Date), list.Sum(e => e.Minutes),
                    list.Where(e => e.ContactMode == ContactMode.FaceToFace).Sum(e => e.Minutes),
                    list.Count, list.Count(e => e.SignatureState == SignatureState.Signed), list);
            })
            .ToList();

    /// <summary>
    /// Deterministic SHA-256 over the report content. Any change to an entry (date, times, minutes,
    /// activity, description, signature state) yields a different hash; identical content yields the
    /// same hash regardless of when or where the report is rendered.
    /// </summary>
    public static string ComputeHash(IEnumerable<ActivityReportEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        var builder = new StringBuilder();
        // Entries are sorted again, so the hash does not depend on the order the caller passes;
        // the ordering is the same one Build uses.
        foreach (var e in entries.OrderBy(e => e.Date).ThenBy(e => e.Start ?? TimeOnly.MinValue).ThenBy(e => e.Id))
        {
            builder.Append(e.Id.ToString("D")).Append('|')
                .Append(e.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append('|')
                .Append(e.Start?.ToString("HH:mm", CultureInfo.InvariantCulture)).Append('|')
                .Append(e.End?.ToString("HH:mm", CultureInfo.InvariantCulture)).Append('|')
                .Append(e.Minutes.ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(e.DisplayText).Append('|')
                .Append((int)e.ContactMode).Append('|')
                .Append((int)e.SignatureState).Append('|')
                .Append(e.CaseId?.ToString("D")).Append('|')
                .Append(e.WorkerId?.ToString("D")).Append('\n');
        }
        // The hash is lowercase hex, 64 characters long, over the UTF-8 bytes.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    /// <summary>Convenience mapping from the stored entity to a report row using the effective contact mode.</summary>
    public static ActivityReportEntry FromEntry(WorkTimeEntry entry, string? activityName, string? activityCode,
        string? caseLabel, Guid? workerId, string? workerName, bool isLocked)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return new(entry.Id, entry.Date, entry.StartTime, entry.EndTime, entry.Minutes, activityName, entry.ActivityDescription,
            ContactModeResolver.Effective(entry, activityCode), entry.SignatureState, entry.CaseId, caseLabel, workerId, workerName,
            entry.ActivityTypeId, entry.MeasureId, isLocked, entry.RateItemId, entry.BillingStatus,
            entry.SignatureId);
    }
}
