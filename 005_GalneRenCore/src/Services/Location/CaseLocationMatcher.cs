/*
 * Matches a location fix to at most one active case by comparing it with a map point for each
 * household of that case, and keeps that household pin data current. Pins are tied to a household
 * and to the fingerprint of its current default address, so a pin stops counting once the address
 * changes. BuildCandidates picks one effective pin per household through EffectivePin, and Match
 * then compares the fix against those candidates. PendingGeocoding lists households whose current
 * address still lacks a point, and Prune drops pins that no longer belong to a known household
 * address.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Location;

public sealed record CaseLocationCandidate(Guid CaseId, Guid HouseholdId, GeoPoint Point, GeoPinSource Source);

/// <summary>
/// Only a Unique match carries a case id and distance; None and Ambiguous leave both null.
/// </summary>
public sealed record CaseLocationMatch(CaseLocationMatchKind Kind, Guid? CaseId, double? DistanceMeters)
{
    public static readonly CaseLocationMatch None = new(CaseLocationMatchKind.None, null, null);
    public static readonly CaseLocationMatch Ambiguous = new(CaseLocationMatchKind.Ambiguous, null, null);
}

public static class CaseLocationMatcher
{
    /// <summary>
    /// A manual pin with a point wins at once; otherwise the last matching geocoded pin is returned
    /// even if its Point is null, so callers must check the point.
    /// </summary>
    public static AddressGeoPin? EffectivePin(Household household, IEnumerable<AddressGeoPin> pins)
    {
        var fingerprint = AddressFingerprint.Compute(household.DefaultAddress);
        if (fingerprint is null) return null;

        AddressGeoPin? geocoded = null;
        foreach (var pin in pins)
        {
            // Pins of other households, or pins recorded for an earlier address, are ignored.
            if (pin.HouseholdId != household.Id || !string.Equals(pin.AddressHash, fingerprint, StringComparison.Ordinal)) continue;
            if (pin.Source == GeoPinSource.Manual)
            {
                if (pin.Point.HasValue) return pin;
                continue;
            }
            if (pin.Source == GeoPinSource.Geocoded) geocoded = pin;
        }

        return geocoded;
    }

    public static IReadOnlyList<CaseLocationCandidate> BuildCandidates(
        IEnumerable<Case> cases,
        IEnumerable<Household> households,
        IReadOnlyCollection<AddressGeoPin> pins)
    {
        var activeCaseIds = cases
            .Where(c => CaseLocationRules.IsActive(c.Status))
            .Select(c => c.Id)
            .ToHashSet();
        var pinsByHousehold = pins.GroupBy(p => p.HouseholdId)
            .ToDictionary(g => g.Key, g => g.ToList());
        var candidates = new List<CaseLocationCandidate>();

        foreach (var household in households)
        {
            if (!activeCaseIds.Contains(household.CaseId)) continue;
            if (!pinsByHousehold.TryGetValue(household.Id, out var householdPins)) continue;
            var effective = EffectivePin(household, householdPins);
            // Skips households whose effective pin has no point, such as a geocoded pin that found
            // nothing.
            if (effective?.Point is not { } point) continue;
            candidates.Add(new CaseLocationCandidate(household.CaseId, household.Id, point, effective.Source));
        }

        return candidates;
    }

    public static CaseLocationMatch Match(GeoFix fix, IEnumerable<CaseLocationCandidate> candidates)
    {
        ArgumentNullException.ThrowIfNull(fix);

        // A null, non-finite or non-positive accuracy adds no uncertainty.
        var uncertainty = fix.AccuracyMeters is { } accuracy && double.IsFinite(accuracy) && accuracy > 0 ? accuracy : 0;
        // A case with several households is measured by its nearest household.
        var perCase = candidates
            .GroupBy(c => c.CaseId)
            .Select(g => (CaseId: g.Key, MetersFromNearestHousehold: g.Min(c => CaseLocationRules.DistanceMeters(fix.Point, c.Point))))
            .ToList();
        var atCase = perCase.Where(c => c.MetersFromNearestHousehold <= CaseLocationRules.MatchRadiusMeters).ToList();

        if (atCase.Count == 0) return CaseLocationMatch.None;
        // Two cases both within the match radius cannot be told apart.
        if (atCase.Count > 1) return CaseLocationMatch.Ambiguous;

        var hit = atCase[0];
        // With accuracy 40 the margin is 190 m: a hit at 120 m is Ambiguous if another case lies
        // at 170 m, but Unique if it lies at 200 m.
        var uncertainHit = CaseLocationRules.MatchRadiusMeters + uncertainty;
        if (perCase.Any(c => c.CaseId != hit.CaseId && c.MetersFromNearestHousehold <= uncertainHit))
            return CaseLocationMatch.Ambiguous;

        return new CaseLocationMatch(CaseLocationMatchKind.Unique, hit.CaseId, hit.MetersFromNearestHousehold);
    }

    public static IReadOnlyList<GeocodingRequest> PendingGeocoding(
        IEnumerable<Case> cases,
        IEnumerable<Household> households,
        IReadOnlyCollection<AddressGeoPin> pins,
        DateTimeOffset now)
    {
        var activeCaseIds = cases
            .Where(c => CaseLocationRules.IsActive(c.Status))
            .Select(c => c.Id)
            .ToHashSet();
        var pinsByHousehold = pins.GroupBy(p => p.HouseholdId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var requests = new List<GeocodingRequest>();
        foreach (var household in households)
        {
            if (!activeCaseIds.Contains(household.CaseId)) continue;
            var fingerprint = AddressFingerprint.Compute(household.DefaultAddress);
            var query = AddressFingerprint.GeocodingQuery(household.DefaultAddress);
            if (fingerprint is null || query is null) continue;

            // A household with no pins at all still gets a request.
            var householdPins = pinsByHousehold.TryGetValue(household.Id, out var list) ? list : [];
            var currentPins = householdPins.Where(p => string.Equals(p.AddressHash, fingerprint, StringComparison.Ordinal)).ToList();
            if (currentPins.Any(p => p.Point is not null)) continue;
            // A pointless pin marks an earlier lookup that found nothing; one captured 3 days ago
            // blocks a retry, one captured 8 days ago does not.
            if (currentPins.Any(p => p.Point is null && now - p.CapturedAt < CaseLocationRules.GeocodingRetryAfter)) continue;

            requests.Add(new GeocodingRequest(household.Id, fingerprint, query));
        }

        return requests;
    }

    public static IReadOnlyList<AddressGeoPin> Prune(IEnumerable<Household> households, IEnumerable<AddressGeoPin> pins)
    {
        // ToDictionary throws if two households share an Id.
        var hashes = households.ToDictionary(h => h.Id, h => AddressFingerprint.Compute(h.DefaultAddress));
        return pins
            .Where(p => hashes.TryGetValue(p.HouseholdId, out var hash)
                        && string.Equals(hash, p.AddressHash, StringComparison.Ordinal))
            .ToList();
    }
}

public sealed record GeocodingRequest(Guid HouseholdId, string AddressHash, string Query);
