namespace GalneRen.Scheduling;

/// <summary>
/// Finds concrete free time for a multi-party event out of their availability
/// (<see href="../../../../../docs/adr/0030-multi-party-coordination-is-agenda-scheduling-not-kanban.md">ADR 0030</see>):
/// slides the requested duration across the given days in steps of
/// <see cref="SchedulingRequest.StepMinutes"/>, and for each slot reports who is free,
/// who is busy, and who is not-free-known over the slot plus the configured
/// buffer. Only known busy makes a participant busy — not-free-known
/// participants surface as unclear. Nothing in the result remembers whose
/// availability it was built from; naming the busy party belongs to the
/// visibility layer above.
/// </summary>
public static class SlotFinder
{
    /// <summary>How many proposals one search returns, at most.</summary>
    public const int MaxProposals = 200;

    /// <summary>How many days from request.From at most the search walks.</summary>
    private const int MaxDays = 120;

    /// <summary>Candidate starts evaluated before the search ends (resource bound).</summary>
    private const int MaxCandidates = 20_000;

    /// <summary>
    /// Ranked free-slot proposals for the request, ordered: fewest busy or unclear
    /// participants first, then fewest busy, then earliest start.
    /// </summary>
    /// <remarks>
    /// Determinism (ADR 0030): the same request and availability give the same
    /// ordering. The source availability is consumed as given; the start instant
    /// for anchoring these results to today is the caller's business (ADR 0028
    /// guardrail 4 — never <c>DateTime.UtcNow</c> inline here).
    /// </remarks>
    /// <param name="request">What the caller is doing: who decides, the durations, the window, the step.</param>
    /// <param name="busy">Busy entries of every participant, each already flattened to its instant span (<see href="../../../../../docs/adr/0029-agenda-availability-query-spans-the-whole-day-for-a-full-day-abwesend-entry.md">ADR 0029</see>). May be empty — everyone free.</param>
    /// <param name="unknown">Not-free-known entries of every participant, flattened to
    /// their instant spans the same way. They never make a slot busy, only unclear
    /// (<see href="../../../../../docs/adr/0030-multi-party-coordination-is-agenda-scheduling-not-kanban.md">ADR 0030</see>).</param>
    public static IReadOnlyList<SlotProposal> Find(
        SchedulingRequest request,
        IEnumerable<BusyWindow> busy,
        IEnumerable<BusyWindow>? unknown = null)
    {
        ArgumentNullException.ThrowIfNull(request);

        // With no duration or no participants there is nothing to fit, so the result is empty
        // rather than an error.
        if (request.DurationMinutes <= 0 || request.Participants.Count == 0)
        {
            return Array.Empty<SlotProposal>();
        }

        // An inverted window has no days to walk; an inverted or empty day window
        // has no time of day to fit a slot into — both mean no proposals, not an
        // error (absent data vs query failure, ADR 0028 guardrail 3).
        if (request.Until < request.From || request.DayEnd <= request.DayStart)
        {
            return Array.Empty<SlotProposal>();
        }

        // A step of zero or less would never advance slotStart and the loop would not end, so it
        // falls back to 30 minutes.
        var step = request.StepMinutes > 0 ? request.StepMinutes : 30;
        // A negative buffer is treated as zero; it would otherwise shrink the guarded span inside
        // the slot.
        var buffer = Math.Max(0, request.BufferMinutes);

        // Windows with End <= Start are dropped, so zero-length or inverted entries never mark
        // anyone busy or unclear.
        var busyWindows = (busy ?? Array.Empty<BusyWindow>()).Where(window => window.End > window.Start).ToList();
        var blindWindows = (unknown ?? Array.Empty<BusyWindow>()).Where(window => window.End > window.Start).ToList();
        // Distinct lets duplicate participant ids collapse into one key; ToDictionary would throw
        // on a repeated key. The same Distinct below keeps each id to one entry per slot.
        var busyByParticipant = request.Participants.Distinct()
            .ToDictionary(id => id, id => busyWindows.Where(window => window.ParticipantId == id).ToList());
        var unknownByParticipant = request.Participants.Distinct()
            .ToDictionary(id => id, id => blindWindows.Where(window => window.ParticipantId == id).ToList());
        var candidates = new List<SlotProposal>();

        var day = request.From;
        // At most MaxDays dates are visited even when Until lies further out. Both ends are
        // inclusive.
        for (var dayIndex = 0; dayIndex < MaxDays && day <= request.Until && candidates.Count < MaxCandidates; dayIndex++, day = day.AddDays(1))
        {
            if (!request.Days.Contains(day.DayOfWeek))
            {
                continue;
            }

            var windowStart = day.ToDateTime(request.DayStart);
            var windowEnd = day.ToDateTime(request.DayEnd);
            var slotStart = windowStart;
            // A slot must end by windowEnd. With DayStart 09:00, DayEnd 12:00, 60 minutes and step
            // 30, the starts are 09:00, 09:30 … 11:00, which makes five slots.
            while (slotStart.AddMinutes(request.DurationMinutes) <= windowEnd)
            {
                var slotEnd = slotStart.AddMinutes(request.DurationMinutes);
                // The buffer widens only the span tested for overlap, not the proposed slot. With
                // a 15-minute buffer, a 10:00–11:00 slot is checked against 09:45–11:15.
                var guardedStart = slotStart.AddMinutes(-buffer);
                var guardedEnd = slotEnd.AddMinutes(buffer);

                var free = new List<Guid>();
                var notFree = new List<Guid>();
                var unclear = new List<Guid>();
                foreach (var participantId in request.Participants.Distinct())
                {
                    // Busy is checked before unclear. A participant with both a busy and an
                    // unknown window over the slot counts as busy only, so each id lands in
                    // exactly one of the three lists.
                    if (busyByParticipant[participantId].Any(window => window.Overlaps(guardedStart, guardedEnd)))
                    {
                        notFree.Add(participantId);
                    }
                    else if (unknownByParticipant[participantId].Any(window => window.Overlaps(guardedStart, guardedEnd)))
                    {
                        unclear.Add(participantId);
                    }
                    else
                    {
                        free.Add(participantId);
                    }
                }

                candidates.Add(new SlotProposal(slotStart, slotEnd, free, notFree, unclear));
                // This inner break ends only the current day. The outer loop condition stops the
                // walk across further days.
                if (candidates.Count >= MaxCandidates)
                {
                    break;
                }

                slotStart = slotStart.AddMinutes(step);
            }
        }

        // Sort keys, smallest first: total of busy plus unclear, then busy count, then start. A
        // slot with 1 busy ranks before one with 2 unclear, since 1 < 2. A tie on that total, 1
        // busy against 1 unclear, puts the unclear slot first. OrderBy is stable, so equal keys
        // keep their generation order.
        return candidates
            .OrderBy(slot => slot.BusyFor.Count + slot.Unclear.Count)
            .ThenBy(slot => slot.BusyFor.Count)
            .ThenBy(slot => slot.Start)
            .Take(MaxProposals)
            .ToList();
    }

    /// <summary>
    /// Only the proposals where nobody is busy and nobody is unclear
    /// (<see href="../../../../../docs/adr/0030-multi-party-coordination-is-agenda-scheduling-not-kanban.md">ADR 0030</see>).
    /// An empty list when there are none or when no proposals are given — absent
    /// data, not a query failure (ADR 0028 guardrail 3).
    /// </summary>
    public static IReadOnlyList<SlotProposal> PerfectOnly(IEnumerable<SlotProposal>? proposals) =>
        proposals?.Where(slot => slot.SuitsEveryone).ToList() ?? new List<SlotProposal>();
}
