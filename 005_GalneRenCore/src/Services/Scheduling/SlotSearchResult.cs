using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// The proposed slots of a search and the participants whose calendars are still outstanding,
/// so the caller can see which answers are incomplete.
/// </summary>
public sealed record SlotSearchResult(IReadOnlyList<SlotProposal> Slots, IReadOnlySet<Guid> PendingPersons);
