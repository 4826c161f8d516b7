using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;

namespace GalneRen.Core.Services.Reporting;

/// <summary>Builds an <see cref="InvoiceDraft"/> from a sealed activity report.</summary>
public static class InvoiceDraftBuilder
{
	private const string UnassignedKey = "unassigned";

	/// <summary>Convenience overload for callers that price off live data.</summary>
	public static InvoiceDraft Build(ActivityReport report, IReadOnlyList<ServiceRateItem> rateItems,
		IReadOnlyDictionary<Guid, string> activityNames, bool includeAmounts,
		string? recipientName = null, string? measureName = null, string? legalBasis = null,
		string currency = "EUR",
		IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null,
		IReadOnlyList<CaseMeasure>? measures = null,
		IReadOnlyList<RateAgreement>? agreements = null,
		InvoiceDraftLabels? labels = null)
	{
		ArgumentNullException.ThrowIfNull(report);
		ArgumentNullException.ThrowIfNull(rateItems);
		return Build(new InvoiceDraftInput
		{
			Report = report,
			RateItems = rateItems,
			ActivityNames = activityNames,
			IncludeAmounts = includeAmounts,
			DefaultRecipientName = recipientName,
			DefaultMeasureName = measureName,
			DefaultLegalBasis = legalBasis,
			Currency = currency,
			RateItemMeasures = rateItemMeasures,
			Measures = measures ?? [],
			Agreements = agreements ?? [],
			Labels = labels ?? InvoiceDraftLabels.Default,
		});
	}

	/// <summary>
	/// Chooses how a report's figures are priced: the frozen capture when it has one
	/// (MT-2e — <i>«Für freigegebene Fallberichte sollten Preis und
	/// Währung aus den gespeicherten Snapshot-Feldern kommen.»</i>), live resolution
	/// otherwise. A frozen report still carries its snapshot for display — this is
	/// what makes the read path use it.
	/// </summary>
	public static IInvoicePricing PricingFor(ActivityReport report, IReadOnlyList<ServiceRateItem> rateItems,
		IReadOnlyList<RateAgreement>? agreements = null,
		IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null)
	{
		ArgumentNullException.ThrowIfNull(report);
		ArgumentNullException.ThrowIfNull(rateItems);
		return report.FromSnapshot && report.SnapshotPricing is { } captured
			? new FrozenInvoicePricing(captured, report.SnapshotUnpricedEntryIds)
			: new LiveInvoicePricing(rateItems, agreements, rateItemMeasures);
	}

	/// <summary>
	/// Captures a report's pricing for persistence at close: every entry priced with
	/// <i>its own</i> rate, grouped into the snapshot rows a stored report carries —
	/// mixed rates and rate changes make that per-entry, never a uniform rate
	/// per report.
	/// </summary>
	/// <remarks>
	/// Entries that resolve to no rate and no basis rate are kept out of the snapshot and
	/// reported in <see cref="InvoicePricingCapture.Unpriced"/>: pricing them could only
	/// come from the live catalogue at render time, which is the very dependency a frozen
	/// report exists to remove.
	///
	/// A report frozen before carries its old capture in: entries with a frozen rate keep
	/// it, and entries recorded as unpriced stay unpriced. Only entries new to the capture
	/// are priced against the current configuration, falling back to the
	/// <paramref name="basis"/> rate when they are billable and resolve to no rate.
	/// </remarks>
	public static InvoicePricingCapture CapturePricing(IEnumerable<ActivityReportEntry> entries,
		IReadOnlyList<ServiceRateItem> rateItems,
		IReadOnlyList<RateAgreement>? agreements = null, IReadOnlyList<CaseMeasure>? measures = null,
		IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null,
		IReadOnlyDictionary<Guid, ActivityReportSnapshotRate>? frozenByEntry = null,
		IReadOnlySet<Guid>? frozenUnpricedEntryIds = null,
		BillingBasis? basis = null,
		IReadOnlySet<Guid>? travelActivityTypeIds = null,
		string currency = "EUR")
	{
		ArgumentNullException.ThrowIfNull(entries);
		ArgumentNullException.ThrowIfNull(rateItems);
		var measureCatalogue = measures ?? [];
		var measureById = measureCatalogue.ToDictionary(m => m.Id);
		var resolver = new LiveInvoicePricing(rateItems, agreements, rateItemMeasures);
		var buckets = new Dictionary<ActivityReportSnapshotRate, List<Guid>>();
		var order = new List<ActivityReportSnapshotRate>();
		var unpriced = new List<Guid>();
		foreach (var entry in entries)
		{
			// Checked before the frozen rates, so an entry recorded as unpriced at an earlier
			// freeze stays unpriced even if a rate now resolves for it.
			if (frozenUnpricedEntryIds?.Contains(entry.Id) == true)
			{
				unpriced.Add(entry.Id); // already unpriced at first freeze — still unpriced
				continue;
			}
			ActivityReportSnapshotRate rate;
			if (frozenByEntry?.TryGetValue(entry.Id, out var legacy) == true)
			{
				// EntryIds is cleared so the rate compares equal to other entries' rates and they
				// share one bucket; the list is rebuilt from the bucket at the end.
				rate = legacy with { EntryIds = null }; // already frozen — keep the captured rate
			}
			else
			{
				ActivityReportSnapshotRate? fresh = null;
				var effective = EffectiveMeasure(entry, measureById, measureCatalogue);
				var priced = resolver.Resolve(entry, effective?.Id ?? entry.MeasureId);
				// Excluded entries are kept out of the basis fallback too —
				// they are not billable (BIP-0006.2).
				if (priced is null && entry.BillingStatus is not BillingStatus.Excluded)
				{
					fresh = BasisRateFor(basis, entry, travelActivityTypeIds, InvoiceDraftLabels.Default, currency);
				}
				if (priced is null && fresh is null)
				{
					unpriced.Add(entry.Id);
					continue;
				}
				// A resolved rate wins over the basis rate; the null-forgiving operator holds
				// because the check above returned when both were null.
				rate = (priced?.Rate ?? fresh)! with { EntryIds = null };
			}
			// Rates are bucketed by record value, so entries with identical rate columns share one
			// snapshot row; a rate change yields a second row.
			if (!buckets.TryGetValue(rate, out var ids))
			{
				ids = [];
				buckets[rate] = ids;
				order.Add(rate);
			}
			ids.Add(entry.Id);
		}
		// Stable display order, independent of the catalogue's own ordering.
		var rates = order
			.OrderBy(r => r.SortOrder)
			.ThenBy(r => r.RateItemId)
			.Select(r => r with { EntryIds = buckets[r] })
			.ToList();
		return new InvoicePricingCapture(rates, unpriced);
	}

	/// <summary>
	/// Captures a report's trip mileage for persistence at close: every charge of the
	/// case in the report's period, priced off its contract item or its allowance rate
	/// and typed to its anchor's effective measure — the mileage analogue of
	/// <see cref="CapturePricing"/>.
	/// </summary>
	/// <remarks>
	/// A charge without a billable anchor entry in the report is typed by its own charge
	/// measure, or by the measure governing its date. A charge frozen before keeps its
	/// frozen snapshot.
	/// </remarks>
	public static IReadOnlyList<ActivityReportSnapshotMileage> CaptureMileage(
		ActivityReport report, IReadOnlyList<TripCharge>? charges,
		IReadOnlyList<RateAgreement>? agreements = null, IReadOnlyList<CaseMeasure>? measures = null,
		IReadOnlyDictionary<Guid, ActivityReportSnapshotMileage>? frozenByTrip = null)
	{
		ArgumentNullException.ThrowIfNull(report);
		var measureCatalogue = measures ?? [];
		var measureById = measureCatalogue.ToDictionary(m => m.Id);
		var entries = report.Entries.ToDictionary(e => e.Id);
		var captured = new List<ActivityReportSnapshotMileage>();
		foreach (var charge in ChargesInScope(report, charges))
		{
			if (frozenByTrip?.TryGetValue(charge.TripId, out var frozen) == true)
			{
				captured.Add(frozen); // already frozen — keep what the customer approved
				continue;
			}
			// An anchor that is missing from the report or excluded by status counts as no anchor,
			// so the charge falls back to its own measure typing.
			var anchor = charge.AnchorEntryId is { } aid && entries.TryGetValue(aid, out var e)
				&& !IsExcludedStatus(e) ? e : null;
			Guid? measureId = anchor is not null
				? EffectiveMeasure(anchor, measureById, measureCatalogue) is { } m
					? m.Id : anchor.MeasureId
				: charge.MeasureId ?? EffectiveMeasure(SyntheticEntry(charge), measureById,
					measureCatalogue)?.Id;
			var wholeTrip = charge.ContractItem is { } weighted
				? ActivityReportSnapshotRate.FromItem(weighted,
					ItemMeasure(weighted, agreements, null), isActive: true)
				: null;
			// A contract-priced trip stores no allowance rate; an allowance-priced one no contract rate.
			captured.Add(new ActivityReportSnapshotMileage(charge.TripId, charge.Date, charge.Kilometers,
				anchor?.Id, wholeTrip is not null ? null : charge.AllowanceRate,
				wholeTrip, measureId,
				anchor is not null && charge.AnchorPinnedKilometer));
		}
		return captured;
	}

	/// <summary>Trip charges of the report's case within its period, by date then trip;
	/// none for a report that is not scoped to one case.</summary>
	private static IEnumerable<TripCharge> ChargesInScope(ActivityReport report,
		IReadOnlyList<TripCharge>? charges) =>
		report.Request.Scope == ActivityReportScope.Case && report.Request.CaseId is { } caseId
			&& charges is not null
			? charges.Where(c => c.CaseId == caseId
				&& report.Request.Period.Contains(c.Date)).OrderBy(c => c.Date).ThenBy(c => c.TripId)
			: [];

	/// <summary>A stand-in entry for a charge whose anchor is out of scope —
	/// only its case, date and measure are known, which is all the measure typing needs.</summary>
	private static ActivityReportEntry SyntheticEntry(TripCharge charge) => new(
		charge.TripId, charge.Date, null, null, 0, null, null, ContactMode.Unspecified,
		SignatureState.NotSigned, charge.CaseId, null, null, null, null, charge.MeasureId,
		false, null, BillingStatus.NotEvaluated, null);

	/// <summary>The trips a draft prices: the frozen mileage of a frozen report, the
	/// in-scope trip charges otherwise. A trip keeps its anchor only when that entry is
	/// in the report and billable.</summary>
	private static List<InvoiceDraftBuilder.TripPlan> PlanTrips(InvoiceDraftInput input,
		ActivityReport report, IInvoicePricing pricing, InvoiceDraftLabels labels, string currency)
	{
		var plans = new List<InvoiceDraftBuilder.TripPlan>();
		if (pricing.Frozen)
		{
			if (report.FromSnapshot && report.SnapshotMileage is { } frozen)
			{
				// Duplicate rows for one trip collapse to the first, so a trip is never priced
				// twice.
				foreach (var mileage in frozen.GroupBy(m => m.TripId).Select(g => g.First()))
				{
					// Trips with zero or negative kilometres are dropped from the draft.
					if (mileage.Kilometers <= 0) continue;
					// The captured rate is the contract item's, or none for an allowance-priced
					// trip — whose kilometre rate is rebuilt from its frozen allowance.
					var rate = mileage.ContractRate is not null ? mileage.ContractRate with { EntryIds = null }
						: mileage.AllowanceRate is { } frozenBare
							? KilometerRateFor(new BillingBasis { KilometerRate = frozenBare }, labels, currency)
							: null;
					plans.Add(new InvoiceDraftBuilder.TripPlan(mileage.TripId, mileage.Date,
						mileage.Kilometers, mileage.AnchorEntryId, rate,
						mileage.MeasureId, mileage.AnchorPinned));
				}
			}
			// A frozen pricing never reads live trip charges; a frozen report without mileage
			// yields no trips.
			return plans;
		}
		var entriesById = report.Entries.ToDictionary(e => e.Id);
		foreach (var charge in ChargesInScope(report, input.TripCharges))
		{
			var contractItem = charge.ContractItem;
			var rate = contractItem is not null
				? ActivityReportSnapshotRate.FromItem(contractItem,
					ItemMeasure(contractItem, input.Agreements, input.RateItemMeasures),
					isActive: true)
				: KilometerRateFor(new BillingBasis { KilometerRate = charge.AllowanceRate }, labels, currency);
			var anchor = charge.AnchorEntryId is { } aid
				&& entriesById.TryGetValue(aid, out var e) && !IsExcludedStatus(e)
					? e.Id : (Guid?)null;
			plans.Add(new InvoiceDraftBuilder.TripPlan(charge.TripId, charge.Date, charge.Kilometers,
				anchor, rate, charge.MeasureId,
				anchor is not null && charge.AnchorPinnedKilometer));
		}
		return plans;
	}

	/// <summary>Entries that count for nothing and must appear in no draft
	/// (CONCEPT-09-AUFTRAGSKLAERUNG §4.2): those marked excluded.</summary>
	private static bool IsExcludedStatus(ActivityReportEntry entry) =>
		entry.BillingStatus is BillingStatus.Excluded;

	/// <summary>
	/// The measure a rate item belongs to: its agreement's measure, otherwise the
	/// caller's item-to-measure map.
	/// </summary>
	private static Guid? ItemMeasure(ServiceRateItem item, IReadOnlyList<RateAgreement>? agreements,
		IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures) =>
		agreements?.FirstOrDefault(a => a.Id == item.RateAgreementId) is { } agreement
			? agreement.CaseMeasureId
			: rateItemMeasures?.TryGetValue(item.Id, out var fallback) == true ? fallback : null;

	public static IReadOnlyList<ActivityReportSnapshotMeasure> CaptureMeasures(
		IEnumerable<ActivityReportEntry> entries, IReadOnlyList<CaseMeasure> measures,
		IReadOnlyDictionary<Guid, ActivityReportSnapshotMeasure>? frozenByEntry = null)
	{
		ArgumentNullException.ThrowIfNull(entries);
		ArgumentNullException.ThrowIfNull(measures);
		var byId = measures.ToDictionary(m => m.Id);
		var buckets = new Dictionary<ActivityReportSnapshotMeasure, List<Guid>>();
		var order = new List<ActivityReportSnapshotMeasure>();
		void Record(ActivityReportSnapshotMeasure bare, Guid? entryId)
		{
			if (!buckets.TryGetValue(bare, out var ids)) { ids = []; buckets[bare] = ids; order.Add(bare); }
			// Catalogue measures are recorded with no entry so every measure gets a row, even when
			// empty.
			if (entryId is { } id) ids.Add(id); // no charge list without a report position
		}
		// EVERY catalogue measure is captured (BIP-0005.1 §4.2 — the recipient material
		// is the complete case basis); a measure nothing was charged to stays an empty bucket.
		foreach (var measure in measures) Record(ActivityReportSnapshotMeasure.FromMeasure(measure), null);
		// An entry frozen before keeps its frozen measure; every other entry is typed to
		// its effective measure in the current catalogue.
		foreach (var entry in entries)
		{
			if (frozenByEntry?.TryGetValue(entry.Id, out var frozen) == true)
			{
				// A null frozen measure means the entry had none; it stays untyped rather than
				// being retyped live.
				if (frozen is not null) Record(frozen with { EntryIds = null }, entry.Id);
				continue;
			}
			if (EffectiveMeasure(entry, byId, measures) is { } measure)
				Record(ActivityReportSnapshotMeasure.FromMeasure(measure), entry.Id);
		}
		// Stable display and grouping order, independent of the catalogue's own order:
		// by case, catalogue order, start date and measure, then cost bearer, legal basis
		// and name. Ordinal comparison keeps the order stable across runs and cultures.
		return order
			.OrderBy(m => m.CaseId).ThenBy(m => m.SortOrder).ThenBy(m => m.StartDate)
			.ThenBy(m => m.MeasureId).ThenBy(m => m.CostBearerName, StringComparer.Ordinal)
			.ThenBy(m => m.LegalBasis, StringComparer.Ordinal).ThenBy(m => m.Name, StringComparer.Ordinal)
			.Select(m => m with { EntryIds = buckets[m] })
			.ToList();
	}

	/// <summary>
	/// The case-wide recipient captured at close (RULE-INVOICE-RECIPIENT-01 §4.6): the
	/// fallback when no cost bearer applies.
	/// </summary>
	/// <remarks>
	/// One row per distinct recipient in first-use order, the case's own recipient first;
	/// an entry frozen before keeps its frozen recipient.
	/// </remarks>
	public static IReadOnlyList<ActivityReportSnapshotCaseRecipient> CaptureCaseRecipients(
		IEnumerable<ActivityReportEntry> entries, Guid caseId, string? recipientName,
		IReadOnlyDictionary<Guid, ActivityReportSnapshotCaseRecipient>? frozenByEntry = null)
	{
		ArgumentNullException.ThrowIfNull(entries);
		var bare = new ActivityReportSnapshotCaseRecipient(caseId, recipientName);
		// The case's own recipient is seeded first so it always leads the list, even with no
		// entries.
		var buckets = new Dictionary<ActivityReportSnapshotCaseRecipient, List<Guid>> { [bare] = [] };
		var order = new List<ActivityReportSnapshotCaseRecipient> { bare };
		foreach (var entry in entries)
		{
			// Without a frozen recipient every entry goes to the case recipient.
			var resolved = frozenByEntry?.TryGetValue(entry.Id, out var frozen) == true
				? frozen with { EntryIds = null }
				: bare;
			if (!buckets.TryGetValue(resolved, out var ids))
			{
				ids = [];
				buckets[resolved] = ids;
				order.Add(resolved); // first-use order: the case head first, others as used
			}
			ids.Add(entry.Id);
		}
		return order.Select(r => r with { EntryIds = buckets[r] }).ToList();
	}

	/// <summary>Settles a report's services as an invoice draft with one block per payer;
	/// excluded entries (draft, cancelled, superseded) appear only on a non-billable line.</summary>
	public static InvoiceDraft Build(InvoiceDraftInput input)
	{
		ArgumentNullException.ThrowIfNull(input);
		var report = input.Report;
		var labels = input.Labels;
		var activityNames = input.ActivityNames ?? new Dictionary<Guid, string>();
		var pricing = input.Pricing ?? PricingFor(report, input.RateItems, input.Agreements, input.RateItemMeasures);
		var measures = MeasureSource.For(report, input);
		// A blank currency falls back to EUR; a set one is trimmed.
		var fallbackCurrency = string.IsNullOrWhiteSpace(input.Currency) ? "EUR" : input.Currency.Trim();
		// One accumulator per recipient, in first-use order (deterministic per report
		// content). Lines and measure versions hang off their owner.
		var recipients = new Dictionary<string, RecipientAccumulator>(StringComparer.Ordinal);
		var live = !pricing.Frozen;
		var plans = PlanTrips(input, report, pricing, labels, fallbackCurrency);
		var plansByEntry = plans.Where(p => p.AnchorEntryId is not null)
			.GroupBy(p => p.AnchorEntryId!.Value).ToDictionary(g => g.Key, g => g.ToList());
		// Report membership by entry id: a trip anchored to an entry of this report is
		// counted with that entry, every other trip on its own.
		var reportEntryIds = report.Entries.Select(e => e.Id).ToHashSet();

		foreach (var entry in report.Entries)
		{
			var measure = measures.EffectiveMeasure(entry);
			// The owner is chosen before pricing, so excluded entries still count toward their
			// payer's entries and minutes.
			var owner = ForRecipient(recipients, measure, measures.FallbackRecipient(entry), entry.Date);
			var version = Version(owner, measure);
			if (version is not null)
			{
				version.Entries++;
				version.Minutes += entry.Minutes;
				if (entry.Date < version.FirstDate) version.FirstDate = entry.Date;
			}

			var excluded = IsExcludedStatus(entry);
			var basisResolution = pricing.Resolve(entry, measure?.Id ?? entry.MeasureId);
			// The basis fallback applies to live pricing only; a frozen report uses only what was
			// captured.
			if (basisResolution is null && !excluded && live)
			{
				// Live pricing only (BIP-0006.2): an entry without a rate falls back to the
				// basis rate, travel-aware.
				var basisRate = BasisRateFor(input.Basis, entry, input.TravelActivityTypeIds, labels, fallbackCurrency);
				if (basisRate is not null) basisResolution = new InvoiceRateMatch(basisRate, false);
			}
			var resolved = basisResolution?.Rate;
			// Excluded entries carry no trips, so their anchored kilometres are not priced through
			// them.
			var trips = !excluded && plansByEntry.TryGetValue(entry.Id, out var anchored)
				? anchored : [];
			// A kilometre-priced entry counts the kilometres of its pinned trips into
			// its own units.
			var mileageKm = resolved?.BillingUnit == BillingUnit.Kilometer
				? trips.Where(p => p.AnchorPinned).Sum(p => p.Kilometers) : 0m;
			// Lines key by every price-changing rate column; unresolved entries split by activity
			// type and excluded ones by status, so they never merge with priced lines.
			var lineKey = !excluded
				? resolved is not null ? LineKey(resolved)
				: "unresolved:" + (entry.ActivityTypeId?.ToString("D") ?? "none")
				: "excluded:" + (int)entry.BillingStatus;
			var minutes = resolved is not null && !excluded
				? BillingCalculator.ComputeUnits(resolved.BillingUnit, entry.Minutes, mileageKm,
					resolved.RoundingRule, resolved.IncrementMinutes, resolved.MinimumUnits, resolved.MaximumUnits)
				: Math.Round(entry.Minutes / 60m, 2); // display only — appears in no total
			owner.Entries++;
			owner.Minutes += entry.Minutes;
			if (excluded) owner.NonBillable += entry.Minutes;
			else if (resolved is null) owner.Unresolved += entry.Minutes;
			// Only billable, resolved, non-excluded entries add units and amount to the measure
			// version.
			if (version is not null && !excluded && resolved is not null && resolved.IsBillable)
			{
				version.Units += minutes;
				if (BillingCalculator.ComputeAmount(minutes, resolved.UnitPrice) is { } entryAmount)
				{
					version.Amount += entryAmount;
					version.Priced = true;
					version.Currencies.Add(CurrencyOf(resolved, fallbackCurrency));
				}
			}
			if (!owner.Lines.TryGetValue(lineKey, out var line))
			{
				line = new LineAccumulator { Rate = excluded ? null : resolved, ActivityTypeId = entry.ActivityTypeId,
					Billable = !excluded && resolved is { IsBillable: true }, Excluded = excluded };
				owner.Lines[lineKey] = line;
			}
			line.Minutes += entry.Minutes;
			line.Count++;
			line.Units += minutes;
			if (!excluded && basisResolution is not null)
			{
				if (basisResolution.Pinned) line.Pinned++;
				else line.Resolved++;
			}
			foreach (var (_, _, km, _, mileageRate, _, pinned) in trips)
			{
				// A pinned trip of a kilometre-priced entry is already in the entry's units.
				if (pinned && resolved is { BillingUnit: BillingUnit.Kilometer }) continue;
				if (mileageRate is not null) AddDistance(owner, version, km, mileageRate, fallbackCurrency);
			}
		}
		// Trips not anchored to an entry of this report contribute no minutes, only their
		// distance, under the measure they were charged to.
		foreach (var plan in plans.Where(p => p.AnchorEntryId is not { } anchorId || !reportEntryIds.Contains(anchorId)))
		{
			if (plan.Rate is not { } kmRate) continue;
			// A frozen source never types by date; without a captured measure the trip stays
			// without one.
			var charged = measures.MeasureById(plan.MeasureId)
				?? (!measures.Frozen ? measures.EffectiveMeasure(new ActivityReportEntry(
					plan.TripId, plan.Date, null, null, 0, null, null, ContactMode.Unspecified,
					SignatureState.NotSigned, report.Request.CaseId, null, null, null, null, null,
					false, null, BillingStatus.NotEvaluated, null))
				: null);
			var pure = ForRecipient(recipients, charged,
				measures.FallbackRecipient(report.Request.CaseId), plan.Date);
			AddDistance(pure, Version(pure, charged), plan.Kilometers, kmRate, fallbackCurrency);
		}
		// Payers order as: cost-bearer owners before fallback owners, the unassigned bucket last
		// among equals, then by first date, name and key, so the order follows report content
		// rather than dictionary order.
		var lines = recipients.OrderBy(kv => kv.Value.Fallback).ThenBy(kv => kv.Key == UnassignedKey)
			.ThenBy(kv => kv.Value.FirstDate)
			.ThenBy(kv => kv.Value.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(kv => kv.Key, StringComparer.Ordinal)
			.Select(kv =>
			{
				var owner = kv.Value;
				var ownerLines = BuildLines(owner.Lines, activityNames, input.IncludeAmounts, labels, fallbackCurrency);
				// Totals are kept per currency; TotalAmount is set only when there is exactly one
				// currency, so sums of different currencies never mix.
				var (ownerCurrency, ownerTotals, ownerMixed) = Summarize(ownerLines, fallbackCurrency);
				var versions = owner.Measures.OrderBy(v => v.Value.FirstDate).ThenBy(v => v.Value.Measure.StartDate)
					.ThenBy(v => v.Value.Measure.SortOrder).ThenBy(v => v.Key, StringComparer.Ordinal)
					.Select(v => ToDraftMeasure(v.Value, input.IncludeAmounts)).ToList();
				// Names and legal bases join distinct values in version order; with none, the
				// caller's defaults apply.
				var ids = versions.Select(m => m.Name).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.Ordinal).ToList();
				var legal = versions.Select(m => m.LegalBasis).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.Ordinal).ToList();
				return new InvoiceDraftRecipient
				{
					RecipientName = owner.Name,
					CostBearerId = owner.CostBearerId,
					MeasureName = ids.Count == 0 ? input.DefaultMeasureName : string.Join(", ", ids),
					LegalBasis = legal.Count == 0 ? input.DefaultLegalBasis : string.Join(", ", legal),
					Measures = versions,
					Lines = ownerLines,
					EntryCount = owner.Entries,
					TotalMinutes = owner.Minutes,
					TotalUnits = ownerLines.Where(l => l.IsBillable).Sum(l => l.Units),
					TotalAmount = ownerTotals.Count == 1 ? ownerTotals[0].Amount : null,
					UnresolvedMinutes = owner.Unresolved,
					NonBillableMinutes = owner.NonBillable,
					Currency = ownerCurrency,
					Totals = ownerTotals,
					MixedCurrencies = ownerMixed,
					Note = ownerMixed ? labels.MixedCurrencies : null,
				};
			}).ToList();
		var all = lines.SelectMany(r => r.Lines).ToList();
		var (currency, totals, mixedCurrencies) = Summarize(all, fallbackCurrency);
		// The header carries recipient details only when there is exactly one payer; with several
		// they are left null and a note counts them.
		var breakdown = lines.Count == 1 ? lines[0] : null;
		var noteParts = new List<string>();
		if (lines.Count > 1) noteParts.Add(string.Format(CultureInfo.CurrentCulture, labels.MultipleRecipientsFormat, lines.Count));
		if (mixedCurrencies) noteParts.Add(labels.MixedCurrencies);
		var callerRecipient = measures.FallbackRecipient(report.Request.CaseId);
		var pricingNote = new List<string>();
		// A report from a snapshot always states whether pricing and recipients were frozen; a
		// live report notes only frozen pricing.
		if (report.FromSnapshot)
		{
			pricingNote.Add(pricing.Frozen ? labels.PricingFrozen : labels.PricingNotFrozen);
			pricingNote.Add(measures.Frozen ? labels.RecipientsFrozen : labels.RecipientsNotFrozen);
		}
		else if (pricing.Frozen) pricingNote.Add(labels.PricingFrozen);
		return new InvoiceDraft
		{
			RecipientName = lines.Count == 0 ? callerRecipient : breakdown?.RecipientName,
			CaseAlias = report.Context.CaseAlias,
			CaseReference = report.Context.FileNumber,
			MeasureName = lines.Count == 0 ? input.DefaultMeasureName : breakdown?.MeasureName,
			LegalBasis = lines.Count == 0 ? input.DefaultLegalBasis : breakdown?.LegalBasis,
			ProviderName = report.Context.ProviderName,
			WorkerName = report.Context.WorkerName,
			PeriodKey = report.Request.Period.Key,
			PeriodLabel = ActivityReportDocument.PeriodLabel(report.Request.Period),
			Currency = currency,
			Lines = all,
			TotalMinutes = report.TotalMinutes,
			TotalUnits = all.Where(l => l.IsBillable).Sum(l => l.Units),
			TotalAmount = totals.Count == 1 ? totals[0].Amount : null,
			AmountsIncluded = input.IncludeAmounts,
			ReportHash = report.Hash,
			ReportClosed = report.IsClosed,
			UnsignedEntries = report.UnsignedCount,
			UnresolvedMinutes = lines.Sum(r => r.UnresolvedMinutes),
			NonBillableMinutes = lines.Sum(r => r.NonBillableMinutes),
			Totals = totals,
			MixedCurrencies = mixedCurrencies,
			PricingFrozen = pricing.Frozen,
			RecipientsFrozen = measures.Frozen,
			PricingNote = pricingNote.Count == 0 ? null : string.Join(" ", pricingNote),
			Recipients = lines,
			Note = noteParts.Count == 0 ? null : string.Join(" ", noteParts),
		};
	}

	/// <summary>
	/// Splits the lines into one amount frame per distinct currency and totals each
	/// (MT-2f: «ein Report kann nicht mehr als nur eine Währung anzeigen»).
	/// The header <c>Currency</c> is the single currency when there is exactly one,
	/// the fallback currency when there is none, and null when there are several —
	/// the per-currency totals lose nothing.
	/// </summary>
	private static (string? Currency, IReadOnlyList<InvoiceDraftCurrencyTotal> Totals, bool Mixed) Summarize(
		IReadOnlyList<InvoiceDraftLine> lines, string fallbackCurrency)
	{
		// Currencies compare case-insensitively, so "eur" and "EUR" form one frame.
		var frames = lines.Where(l => l.Currency is not null).Select(l => l.Currency!)
			.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c, StringComparer.Ordinal).ToList();
		var totals = lines.Where(l => l.Amount is not null && l.Currency is not null)
			.GroupBy(l => l.Currency!, StringComparer.OrdinalIgnoreCase)
			.Select(g => new InvoiceDraftCurrencyTotal(g.Key, g.Sum(l => l.Amount!.Value)))
			.OrderBy(t => t.Currency, StringComparer.Ordinal).ToList();
		var mixed = frames.Count > 1;
		// Example: frames EUR and CHF give a null header currency and Mixed true; no frames give
		// the fallback.
		return (mixed ? null : frames.Count == 1 ? frames[0] : fallbackCurrency, totals, mixed);
	}

	/// <summary>
	/// The basis rate for one entry, or null when the basis sets no hourly rate. An entry
	/// on a travel activity type is priced at the travel rate and is billable only when
	/// the basis grants a travel share.
	/// </summary>
	public static ActivityReportSnapshotRate? BasisRateFor(BillingBasis? basis,
		ActivityReportEntry entry, IReadOnlySet<Guid>? travelActivityTypeIds,
		InvoiceDraftLabels labels, string currency)
	{
		ArgumentNullException.ThrowIfNull(entry);
		ArgumentNullException.ThrowIfNull(labels);
		// No hourly rate means no basis rate at all, even for travel entries.
		if (basis?.HourlyRate is not { } hourly) return null;
		var travel = IsTravelEntry(entry, travelActivityTypeIds);
		var itemId = travel ? BillingBasis.TravelRateId : BillingBasis.HourlyRateId;
		return new ActivityReportSnapshotRate(
			RateItemId: itemId,
			RateAgreementId: Guid.Empty, // not an agreement
			ActivityTypeId: null,
			Name: travel ? labels.BasisTravelLabel : labels.BasisHourlyLabel,
			CaseMeasureId: null,
			BillingUnit: BillingUnit.Hour,
			UnitPrice: travel ? basis.TravelHourlyRate : hourly,
			Currency: currency,
			RoundingRule: basis.EffectiveRoundingRule,
			IncrementMinutes: basis.EffectiveIncrementMinutes,
			MinimumUnits: null,
			MaximumUnits: null,
			IsBillable: !travel || basis.EffectiveTravelShare > 0,
			IsActive: true,
			SortOrder: travel ? int.MaxValue - 1 : int.MaxValue - 2);
	}

	/// <summary>
	/// The kilometre allowance as a snapshot rate, or null when the basis sets none or a
	/// non-positive one (BIP-0006.2): priced and shown like a catalogue rate.
	/// </summary>
	public static ActivityReportSnapshotRate? KilometerRateFor(BillingBasis? basis,
		InvoiceDraftLabels labels, string currency)
	{
		ArgumentNullException.ThrowIfNull(labels);
		// Zero or negative allowances give no rate, so such trips are not priced.
		if (basis?.KilometerRate is not { } allowance || allowance <= 0) return null;
		return new ActivityReportSnapshotRate(
			RateItemId: BillingBasis.KilometerRateId,
			RateAgreementId: Guid.Empty,
			ActivityTypeId: null,
			Name: labels.BasisKilometerLabel,
			CaseMeasureId: null,
			BillingUnit: BillingUnit.Kilometer,
			UnitPrice: allowance,
			Currency: currency,
			RoundingRule: RoundingRuleKind.Exact,
			IncrementMinutes: 0,
			MinimumUnits: null,
			MaximumUnits: null,
			IsBillable: true,
			IsActive: true,
			SortOrder: int.MaxValue);
	}

	/// <summary>Whether a rate item id is one of the basis rates (hourly, travel, kilometre).</summary>
	public static bool IsBasisRate(Guid rateItemId) =>
		rateItemId == BillingBasis.HourlyRateId || rateItemId == BillingBasis.TravelRateId
		|| rateItemId == BillingBasis.KilometerRateId;

	/// <summary>Whether an entry is on one of the travel activity types.</summary>
	public static bool IsTravelEntry(ActivityReportEntry entry,
		IReadOnlySet<Guid>? travelActivityTypeIds)
	{
		ArgumentNullException.ThrowIfNull(entry);
		return entry.ActivityTypeId is { } typeId
			&& travelActivityTypeIds is not null && travelActivityTypeIds.Contains(typeId);
	}

	/// <summary>The grouping key of a priced line: every rate column that changes the price.</summary>
	private static string LineKey(ActivityReportSnapshotRate rate) => string.Join("|",
		rate.RateItemId.ToString("D"), rate.UnitPrice?.ToString(CultureInfo.InvariantCulture),
		rate.Currency, (int)rate.BillingUnit, (int)rate.RoundingRule, rate.IncrementMinutes,
		rate.MinimumUnits?.ToString(CultureInfo.InvariantCulture),
		rate.MaximumUnits?.ToString(CultureInfo.InvariantCulture), rate.IsBillable);

	/// <summary>
	/// The entry's effective measure: its pin when the case has that measure;
	/// otherwise the measure covering its date; otherwise the case's only
	/// non-cancelled measure, if it has exactly one.
	/// </summary>
	public static CaseMeasure? EffectiveMeasure(ActivityReportEntry entry,
		IReadOnlyDictionary<Guid, CaseMeasure> measuresById, IReadOnlyList<CaseMeasure> measures)
	{
		ArgumentNullException.ThrowIfNull(entry);
		ArgumentNullException.ThrowIfNull(measuresById);
		ArgumentNullException.ThrowIfNull(measures);
		// A pin to a measure outside the catalogue is ignored and the entry is typed by date.
		if (entry.MeasureId is { } pinned && measuresById.TryGetValue(pinned, out var pinnedMeasure))
			return pinnedMeasure;
		if (measures.Count == 0) return null;
		// Among covering measures the ACTIVE ones govern; ties take the later start,
		// then the catalogue order. Ended measures that still cover the date are only
		// a fallback for dates no active measure reaches.
		var candidates = measures.Where(m => m.Status != MeasureStatus.Cancelled).ToList();
		// Open-ended measures cover every date from their start.
		var governing = candidates.Where(m => entry.Date >= m.StartDate
				&& (m.EndDate is not { } end || entry.Date <= end))
			.OrderByDescending(m => m.Status == MeasureStatus.Active)
			.ThenByDescending(m => m.StartDate).ThenBy(m => m.SortOrder).ToList();
		if (governing.Count > 0) return governing[0];
		// With no covering measure, only a sole non-cancelled measure is used; with two or more
		// the entry stays untyped.
		return candidates.Count == 1 ? candidates[0] : null;
	}

	/// <summary>Who owes: the measure's cost bearer, or the case's fallback recipient
	/// when the measure names none (RULE-INVOICE-RECIPIENT-01 §4.2).</summary>
	private static string? EffectiveRecipientName(CaseMeasure? measure, string? fallbackRecipient) =>
		measure is { CostBearerName: { } name } && !string.IsNullOrWhiteSpace(name) ? name : fallbackRecipient;

	/// <summary>One draft per payer — a cost bearer by id when its measure names one,
	/// otherwise the same recipient by NAME across measures; blank names fall into the
	/// unassigned bucket.</summary>
	private static string RecipientKey(CaseMeasure? measure, string? recipientName) =>
		measure?.CostBearerId is { } id ? "id:" + id.ToString("D")
			: !string.IsNullOrWhiteSpace(recipientName) ? "name:" + recipientName.Trim().ToUpperInvariant()
			: UnassignedKey;

	/// <summary>Identity of a measure version: id, name, legal basis and dates.</summary>
	private static string MeasureVersionKey(CaseMeasure measure) => string.Join("|",
		measure.Id.ToString("D"), measure.Name, measure.LegalBasis,
		measure.StartDate.ToString("O"), measure.EndDate?.ToString("O"));

	/// <summary>A rate's currency, or the fallback currency when it names none.</summary>
	private static string? CurrencyOf(ActivityReportSnapshotRate rate, string fallbackCurrency) =>
		string.IsNullOrWhiteSpace(rate.Currency) ? fallbackCurrency : rate.Currency;

	private static InvoiceDraftMeasure ToDraftMeasure(MeasureVersionAccumulator version, bool includeAmounts)
	{
		var measure = version.Measure;
		// The version amount shows only when amounts are included, something was priced and all in
		// one currency.
		var priced = includeAmounts && version.Priced && version.Currencies.Count == 1;
		return new InvoiceDraftMeasure(measure.Id, measure.Name, measure.LegalBasis, measure.CostBearerName,
			measure.StartDate, measure.EndDate, version.Entries, version.Minutes, version.Units,
			priced ? version.Amount : null, priced ? version.Currencies.Single() : null);
	}

	private static List<InvoiceDraftLine> BuildLines(Dictionary<string, LineAccumulator> buckets,
		IReadOnlyDictionary<Guid, string> activityNames, bool includeAmounts, InvoiceDraftLabels labels,
		string fallbackCurrency)
	{
		var lines = new List<InvoiceDraftLine>();
		// Lines order priced before unresolved before excluded, then by rate sort order and key.
		foreach (var (_, line) in buckets.OrderBy(kv => kv.Value.Excluded)
			.ThenBy(kv => kv.Value.Rate is null).ThenBy(kv => kv.Value.Rate?.SortOrder ?? 0)
			.ThenBy(kv => kv.Key, StringComparer.Ordinal))
		{
			var basisLine = line.Rate is not null && IsBasisRate(line.Rate.RateItemId);
			var description = !line.Excluded
				? (basisLine ? BasisLabel(line.Rate!.RateItemId, labels)
					: line.Rate?.Name
					?? (line.ActivityTypeId is { } typeId && activityNames.TryGetValue(typeId, out var typeName)
						? string.Format(CultureInfo.CurrentCulture, labels.WithoutRateItemFormat, typeName)
							: labels.WithoutRateItem))
				: labels.NonBillable;
			var price = includeAmounts && !line.Excluded ? line.Rate?.UnitPrice : null;
			// Amounts are computed from the line's summed units, not by adding entry amounts.
			var amount = includeAmounts && line.Billable && line.Rate is not null
				? BillingCalculator.ComputeAmount(line.Units, line.Rate.UnitPrice)
				: null;
			var source = line.Rate is null ? InvoicePricingSource.None
				: basisLine ? InvoicePricingSource.Basis
				: line.Pinned > 0 && line.Resolved > 0 ? InvoicePricingSource.Mixed
				: line.Pinned > 0 ? InvoicePricingSource.Pinned : InvoicePricingSource.Resolved;
			lines.Add(new InvoiceDraftLine(RateItemId: basisLine ? null : line.Rate?.RateItemId,
				ActivityTypeId: line.ActivityTypeId, Label: description,
				Minutes: line.Minutes, EntryCount: line.Count, Unit: line.Rate?.BillingUnit ?? BillingUnit.Hour,
				Units: line.Units, UnitPrice: price, Amount: amount,
				IsBillable: line.Billable, RateItemName: basisLine ? description : line.Rate?.Name,
				RateItemActive: line.Rate?.IsActive, PricingSource: source,
				Currency: line.Rate is null ? null : CurrencyOf(line.Rate, fallbackCurrency)));
		}
		return lines;
	}

	/// <summary>The owner of a measure's share — its cost bearer, the case's fallback
	/// recipient, or nobody — created at its first use, its first date kept up to date.
	/// An owner whose measure names a cost bearer is no longer the case fallback.</summary>
	private static RecipientAccumulator ForRecipient(Dictionary<string, RecipientAccumulator> recipients,
		CaseMeasure? measure, string? fallbackRecipient, DateOnly date)
	{
		var name = EffectiveRecipientName(measure, fallbackRecipient);
		var key = RecipientKey(measure, name);
		if (!recipients.TryGetValue(key, out var owner))
		{
			owner = new RecipientAccumulator { Name = name, CostBearerId = measure?.CostBearerId };
			recipients[key] = owner;
		}
		// An owner found through a measure with a cost bearer is no longer counted as the case
		// fallback, and sorts first.
		if (measure is not null
			&& (measure.CostBearerId is not null || !string.IsNullOrWhiteSpace(measure.CostBearerName)))
			owner.Fallback = false;
		if (date < owner.FirstDate) owner.FirstDate = date;
		return owner;
	}

	/// <summary>The version of a measure under its owner (BIP-0005.1 F-08/F-09), or null
	/// without a measure.</summary>
	private static MeasureVersionAccumulator? Version(RecipientAccumulator owner,
		CaseMeasure? measure)
	{
		if (measure is null) return null;
		var key = MeasureVersionKey(measure);
		if (!owner.Measures.TryGetValue(key, out var total))
		{
			total = new MeasureVersionAccumulator { Measure = measure };
			owner.Measures[key] = total;
		}
		return total;
	}

	/// <summary>Prices one trip distance into the owner's line for its kilometre rate and
	/// into its measure version — shared by the anchored and the unanchored trips
	/// (BIP-0006.2).</summary>
	private static void AddDistance(RecipientAccumulator owner, MeasureVersionAccumulator? version,
		decimal kilometers, ActivityReportSnapshotRate kilometerRate, string fallbackCurrency)
	{
		// Minutes are zero here; the units come from the kilometres alone.
		var units = BillingCalculator.ComputeUnits(BillingUnit.Kilometer, 0, kilometers,
			kilometerRate.RoundingRule, kilometerRate.IncrementMinutes,
			kilometerRate.MinimumUnits, kilometerRate.MaximumUnits);
		var key = LineKey(kilometerRate);
		if (!owner.Lines.TryGetValue(key, out var account))
		{
			account = new LineAccumulator { Rate = kilometerRate, ActivityTypeId = kilometerRate.ActivityTypeId,
				Billable = kilometerRate.IsBillable };
			owner.Lines[key] = account;
		}
		account.Count++;
		account.Units += units;
		account.Resolved++;
		// Non-billable kilometre rates still show a line but add nothing to the measure version.
		if (version is not null && kilometerRate.IsBillable)
		{
			version.Units += units;
			if (BillingCalculator.ComputeAmount(units, kilometerRate.UnitPrice) is { } amount)
			{
				version.Amount += amount;
				version.Priced = true;
				version.Currencies.Add(CurrencyOf(kilometerRate, fallbackCurrency));
			}
		}
	}

	private static string? BasisLabel(Guid rateItemId, InvoiceDraftLabels labels) =>
		rateItemId == BillingBasis.TravelRateId ? labels.BasisTravelLabel
		: rateItemId == BillingBasis.KilometerRateId ? labels.BasisKilometerLabel
		: labels.BasisHourlyLabel;

	/// <summary>One payer's own lines, measures, entries and minutes
	/// (RULE-INVOICE-RECIPIENT-01 §4.2/§4.3).</summary>
	private sealed class RecipientAccumulator
	{
		public string? Name;
		public Guid? CostBearerId;
		public int Entries, Minutes, Unresolved, NonBillable;
		public bool Fallback = true;
		public readonly Dictionary<string, MeasureVersionAccumulator> Measures = new(StringComparer.Ordinal);
		public readonly Dictionary<string, LineAccumulator> Lines = new(StringComparer.Ordinal);
		public DateOnly FirstDate = DateOnly.MaxValue;
	}

	private sealed class LineAccumulator
	{
		public ActivityReportSnapshotRate? Rate;
		public Guid? ActivityTypeId;
		public int Minutes, Count;
		public decimal Units;
		public bool Billable, Excluded;
		public int Pinned, Resolved;
	}

	/// <summary>A version of one measure, owned by one recipient (BIP-0005.1 F-06).</summary>
	private sealed class MeasureVersionAccumulator
	{
		public required CaseMeasure Measure;
		public int Entries, Minutes;
		public decimal Units, Amount;
		public bool Priced;
		public readonly HashSet<string> Currencies = new(StringComparer.OrdinalIgnoreCase);
		public DateOnly FirstDate = DateOnly.MaxValue;
	}

	/// <summary>One trip to price: its distance, its anchor entry if any, its rate and measure.</summary>
	private sealed record TripPlan(Guid TripId, DateOnly Date, decimal Kilometers, Guid? AnchorEntryId,
		ActivityReportSnapshotRate? Rate, Guid? MeasureId, bool AnchorPinned);

	/// <summary>Where measures and fallback recipients come from: the frozen capture of a
	/// frozen report, the live catalogue otherwise.</summary>
	private sealed class MeasureSource
	{
		private readonly IReadOnlyList<CaseMeasure> _liveMeasures;
		private readonly Dictionary<Guid, CaseMeasure> _liveById;
		private readonly string? _liveFallback;
		private readonly FrozenMeasureIndex? _frozenMeasures;
		private readonly FrozenRecipientIndex? _frozenRecipients;
		/// <summary>
		/// Each snapshot turns into one CaseMeasure instance, so version keys and lookups see the
		/// same object each time.
		/// </summary>
		private readonly Dictionary<ActivityReportSnapshotMeasure, CaseMeasure> _materialized = new();

		private MeasureSource(IReadOnlyList<CaseMeasure> liveMeasures, string? liveFallback,
			FrozenMeasureIndex? frozenMeasures, FrozenRecipientIndex? frozenRecipients)
		{
			_liveMeasures = liveMeasures;
			_liveById = liveMeasures.ToDictionary(m => m.Id);
			_liveFallback = liveFallback;
			_frozenMeasures = frozenMeasures;
			_frozenRecipients = frozenRecipients;
		}

		/// <summary>
		/// Frozen depends only on the captured measures; recipients follow them.
		/// </summary>
		public bool Frozen => _frozenMeasures is not null;

		public static MeasureSource For(ActivityReport report, InvoiceDraftInput input) =>
			report.FromSnapshot && report.SnapshotMeasures is { } frozen
				? new MeasureSource(input.Measures, input.DefaultRecipientName, new FrozenMeasureIndex(frozen),
					new FrozenRecipientIndex(report.SnapshotCaseRecipients ?? []))
				: new MeasureSource(input.Measures, input.DefaultRecipientName, null, null);

		public CaseMeasure? EffectiveMeasure(ActivityReportEntry entry)
		{
			if (_frozenMeasures is null)
				return InvoiceDraftBuilder.EffectiveMeasure(entry, _liveById, _liveMeasures);
			return _frozenMeasures.Resolve(entry) is { } snapshot ? Materialize(snapshot) : null;
		}

		public CaseMeasure? MeasureById(Guid? id)
		{
			if (id is not { } measureId) return null;
			if (_frozenMeasures is null)
				return _liveById.TryGetValue(measureId, out var measure) ? measure : null;
			return _frozenMeasures.ById(measureId) is { } snapshot ? Materialize(snapshot) : null;
		}

		public string? FallbackRecipient(ActivityReportEntry entry) =>
			_frozenRecipients is not null ? _frozenRecipients.Resolve(entry)?.RecipientName : _liveFallback;

		public string? FallbackRecipient(Guid? caseId) =>
			_frozenRecipients is not null ? _frozenRecipients.ForCase(caseId)?.RecipientName : _liveFallback;

		private CaseMeasure Materialize(ActivityReportSnapshotMeasure snapshot)
		{
			if (!_materialized.TryGetValue(snapshot, out var measure))
			{
				measure = snapshot.ToMeasure();
				_materialized[snapshot] = measure;
			}
			return measure;
		}
	}
}
