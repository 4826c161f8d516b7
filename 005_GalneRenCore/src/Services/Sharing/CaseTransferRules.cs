namespace GalneRen.Core.Services.Sharing;

/// <summary>Pure rules of responsibility transfer and handover; unit-testable without Services.</summary>
public static class CaseTransferRules
{
    /// <summary>The server's stable error code for a specified responsibility target missing from the case (SRV-03).</summary>
    public const string InvalidTargetCode = "transfer.invalid_target";

    /// <summary>The server's stable error code refusing a participant retaining access after a private case (Server-16).</summary>
    public const string PrivateKeepAccessCode = "transfer.private_keep_access";

    /// <summary>"Transfer responsibility" is visible only with a bound server and unless the current user is known not to be the responsible user (BUILD spec § 6.13).</summary>
    public static bool IsActionVisible(CaseSharingAvailability availability, bool? isOwner)
    {
        // Offline still shows the action. Unknown ownership (null) keeps it visible; only an
        // explicit false hides it.
        return availability != CaseSharingAvailability.NotConnected && isOwner != false;
    }

    /// <summary>The action is enabled only online, for the responsible user, with at least one possible recipient.</summary>
    public static bool IsActionEnabled(CaseSharingAvailability availability, bool? isOwner, bool hasCandidates)
    {
        // Unlike visibility, this requires Full. Unknown ownership still enables the action.
        return availability == CaseSharingAvailability.Full && isOwner != false && hasCandidates;
    }

    /// <summary>Selection list for "Transfer responsibility": the colleagues without the current user, without empty IDs and without duplicates (BUILD spec § 6.13).</summary>
    public static IReadOnlyList<T> Candidates<T>(IEnumerable<T> colleagues, Func<T, Guid> userId, Guid? currentUserId)
    {
        ArgumentNullException.ThrowIfNull(colleagues);
        ArgumentNullException.ThrowIfNull(userId);
        // With a null current user ID the second comparison is always true, so only empty IDs are
        // dropped. DistinctBy keeps the first colleague per ID.
        return colleagues
            .Where(c => userId(c) != Guid.Empty && userId(c) != currentUserId)
            .DistinctBy(userId)
            .ToList();
    }

    /// <summary>Finds out from the local participant list whether the current user is the shared case's responsibility (BUILD spec § 6.13); before the account's first sign-in (no current user ID yet) the answer is unknown.</summary>
    public static bool? IsCurrentUserOwner<T>(IEnumerable<T> participants, Func<T, Guid> userId, Func<T, bool> isOwner,
        Guid? currentUserId)
    {
        ArgumentNullException.ThrowIfNull(participants);
        // This returns null rather than false, so the visibility and enable checks treat the user
        // as possibly responsible.
        if (currentUserId is not { } self)
        {
            return null;
        }

        // The result is false when the user is absent from the list or the list is empty. It is
        // not null in those cases.
        return participants.Any(p => userId(p) == self && isOwner(p));
    }

    /// <summary>Whether the case must be removed from this device after the transfer: access must not be kept (BUILD spec §§ 6.7, 6.13).</summary>
    public static bool RemovesLocalCase(bool keepAccess)
    {
        return !keepAccess;
    }

    /// <summary>Whether a case counts as private on this device (BUILD spec § 6.13): some known participant is marked private; an empty participant list counts as non-private.</summary>
    public static bool IsPrivateCase<T>(IEnumerable<T> participants, Func<T, bool> caseIsPrivate)
    {
        ArgumentNullException.ThrowIfNull(participants);
        ArgumentNullException.ThrowIfNull(caseIsPrivate);
        // One participant marked private is enough to make the whole case private.
        return participants.Any(caseIsPrivate);
    }

    /// <summary>Whether a participant serving a handover may retain access after it: only if the case is shared (BUILD spec § 6.13, Server-16) — in a private case the assignee is to take over alone.</summary>
    public static bool CanKeepAccess(bool caseIsPrivate)
    {
        return !caseIsPrivate;
    }

    /// <summary>What is sent: the participant's wish, unless the case is private (Server-16).</summary>
    public static bool EffectiveKeepAccess(bool requested, bool caseIsPrivate)
    {
        // A private case forces false, whatever the participant asked for.
        return requested && CanKeepAccess(caseIsPrivate);
    }

    /// <summary>Readiness of the local case before a transfer (BUILD spec § 6.13): unconfirmed pending changes, open conflicts and open uploads are not transferred themselves — sync first, then transfer; a failed pre-sync puts the transfer in a status where retrying the pre-sync is the next step.</summary>
    public static CaseTransferReadiness Readiness(bool preSyncSucceeded, int pendingChanges, int openConflicts,
        int pendingUploads)
    {
        // A failed pre-sync is reported before the counts are looked at. The counts are not
        // trustworthy without it.
        if (!preSyncSucceeded)
        {
            return CaseTransferReadiness.SyncFailed;
        }

        // Counts of zero or below count as nothing pending.
        return pendingChanges <= 0 && openConflicts <= 0 && pendingUploads <= 0
            ? CaseTransferReadiness.Ready
            : CaseTransferReadiness.PendingChanges;
    }

    /// <summary>Classifies a transfer failure for the user interface (BUILD spec § 6.13): connection/transport problems as offline, known server error codes each to their own status, and otherwise by HTTP status.</summary>
    public static CaseTransferError Classify(bool network, int? statusCode, string? code)
    {
        // A transport failure wins over any status or code that may also be present.
        if (network)
        {
            return CaseTransferError.Offline;
        }

        // Known codes are compared exactly and checked before the status. A recognised code
        // therefore overrides, for example, a 403.
        if (string.Equals(code, InvalidTargetCode, StringComparison.Ordinal))
        {
            return CaseTransferError.InvalidTarget;
        }

        if (string.Equals(code, PrivateKeepAccessCode, StringComparison.Ordinal))
        {
            return CaseTransferError.PrivateKeepAccess;
        }

        // Any code starting with "auth.", or either of the two policy codes, asks the user to sign
        // in again, regardless of status.
        if (code is not null && (code.StartsWith("auth.", StringComparison.Ordinal)
                                 || code is "policy.mfa_required" or "policy.password_change_required"))
        {
            return CaseTransferError.AuthenticationRequired;
        }

        // A 400 without a known code is still shown as an invalid target. A null or unlisted
        // status gives Unknown.
        return statusCode switch
        {
            400 => CaseTransferError.InvalidTarget,
            401 => CaseTransferError.AuthenticationRequired,
            403 => CaseTransferError.NotOwner,
            404 => CaseTransferError.NotFound,
            _ => CaseTransferError.Unknown
        };
    }
}
