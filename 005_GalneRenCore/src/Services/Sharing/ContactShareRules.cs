using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Sharing;

/// <summary>
/// Which employee card may be offered to outsiders. An explicit share switch and
/// useful details are both required: an empty card must not become a shareable
/// object.
/// </summary>
public static class ContactShareRules
{
    /// <summary>Days ahead in which upcoming substitutions are offered.</summary>
    public const int UpcomingWindowDays = 30;

    /// <summary>A colleague may be passed on only with an active switch, a permitted provider and real contact details.</summary>
    public static bool CanShare(StaffContactCard card)
        => card != null && card.ShareEnabled && card.SharingAllowedByProvider
           && !string.IsNullOrWhiteSpace(card.DisplayName) && card.HasContactDetails;

    /// <summary>Unshareable cards never reach a share sheet, even when they exist locally; the own card comes first.</summary>
    public static IReadOnlyList<StaffContactCard> Shareable(IEnumerable<StaffContactCard> cards)
        => cards == null
            ? []
            : cards.Where(CanShare).OrderBy(card => card.IsOwn ? 0 : 1)
                .ThenBy(card => card.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>the own card — the one showing the signed-in employee.</summary>
    public static StaffContactCard? ForUser(IEnumerable<StaffContactCard> cards, Guid userId)
        => cards?.FirstOrDefault(card => card.ServerUserId == userId);

    /// <summary>
    /// Substitutions an employee can offer: only own arrangements in which someone
    /// else stands in, that are still running or start within the window.
    /// </summary>
    public static IReadOnlyList<StaffSubstitution> OwnSubstitutions(
        IEnumerable<StaffSubstitution> substitutions, Guid? ownUserId, DateTimeOffset now,
        Guid? caseId = null, int upcomingWindowDays = UpcomingWindowDays)
    {
        // A missing user yields an empty list rather than matching arrangements whose absent user
        // is unset.
        if (substitutions == null || ownUserId == null) return [];
        var userId = ownUserId.Value;
        // The window is inclusive at the horizon: with now at noon on day 0 and 30 days, an
        // arrangement starting exactly at noon on day 30 still qualifies.
        var horizon = now.AddDays(upcomingWindowDays);
        // Filtering happens before deduplication so that a case-specific duplicate outside the
        // context cannot displace a general one.
        return Deduplicate(substitutions
            .Where(substitution => substitution.AbsentUserId == userId
                                    && substitution.SubstituteUserId != userId // not sharing with yourself
                                    && AppliesTo(substitution, caseId)
                                    && substitution.ValidUntilUtc > now && substitution.ValidFromUtc <= horizon)
            .ToList(), now);
    }

    /// <summary>
    /// Whether an arrangement concerns the relationship the card exchange takes
    /// as context. A general arrangement (no case) applies to every relationship;
    /// one that names a case only applies within that case. Without a reference case
    /// the distinction cannot be decided — only general ones are then offered.
    /// </summary>
    public static bool AppliesTo(StaffSubstitution substitution, Guid? caseId)
    {
        // Null is rejected here because this method is public and also usable as a filter on its
        // own.
        ArgumentNullException.ThrowIfNull(substitution);
        // With a null caseId only general arrangements pass, since a named case never equals null.
        return substitution.CaseId is not { } relation || relation == caseId;
    }

    /// <summary>
    /// At most one arrangement per replacement, period and case, so overlapping
    /// plans do not offer the same contact twice.
    /// </summary>
    public static IReadOnlyList<StaffSubstitution> Deduplicate(IEnumerable<StaffSubstitution> substitutions, DateTimeOffset now) =>
        substitutions.GroupBy(substitution => (substitution.SubstituteUserId, substitution.ValidFromUtc, substitution.ValidUntilUtc, substitution.CaseId))
            .Select(group => group.OrderBy(substitution => substitution.Origin != default(StaffSubstitutionOrigin) ? 1 : 0).First())
            // Active ones first, then upcoming ones.
            .OrderBy(substitution => substitution.IsActiveAt(now) ? 0 : 1)
            .ThenBy(substitution => substitution.ValidFromUtc)
            .ThenBy(substitution => substitution.SubstituteDisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>
    /// Context of a share: for a substitute the absent person and the period,
    /// otherwise whether it is the own card or a colleague's.
    /// </summary>
    public static ContactShareContext ContextFor(StaffContactCard card, StaffSubstitution? substitution)
        => substitution != null
            ? new ContactShareContext(ContactShareKind.Substitute, substitution.AbsentDisplayName,
                substitution.ValidFromUtc, substitution.ValidUntilUtc)
            : new ContactShareContext(card.IsOwn ? ContactShareKind.Own : ContactShareKind.Colleague);
}
