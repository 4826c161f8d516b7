using System.Globalization;
using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Sharing;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Brings the tenant contact directory to the device: every staff member's
/// contact card as the server adopted it, plus the tenant-wide substitution
/// register.
/// </summary>
/// <remarks>
/// <para>
/// Resolving a substitute or an owner by their email adds, removes or renames
/// directory rows, and the adoption cannot follow without fetching the
/// directory first. Offline the local copy is kept as it is: the last
/// fetched state is what a recipient looks up a substitute against, and the
/// server's visibility rule decides what a device could have received
/// anyway, so nothing beyond that local copy is gained by clearing it here.
/// </para>
/// <para>
/// A <em>conflicting</em> own card is not retried here: it has to be looked
/// at and decided, with the choice raised through
/// <see cref="ConflictContext" /> and resolved with
/// <see cref="KeepLocalCardAsync" /> or <see cref="KeepServerCardAsync" />.
/// </para>
/// </remarks>
public static class ContactDirectorySynchronizer
{
    /// <summary>
    /// What an <c>onError</c> callback receives with this value when a
    /// pushed own card was rejected because the server holds a newer
    /// revision. The exception is the <see cref="SyncApiException" />; the
    /// host shows a pop-up and offers the two decisions.
    /// </summary>
    public const string ConflictContext = "ContactDirectorySync.CardConflict";

    /// <summary>
    /// Refreshes the directory, carrying the user's own card (and any draft
    /// change, once) up first. Substitutions travel with the same sweep.
    /// </summary>
    /// <param name="api">An authenticated client.</param>
    /// <param name="store">The local store to write the result into.</param>
    /// <param name="ownUserId">
    /// The user's account id, when the device is authenticated — used to
    /// recognise the own card in the response. <c>null</c> refreshes the
    /// (already adopted) directory without pushing the own card first.
    /// </param>
    /// <param name="onError">
    /// Receives a problem for the host to surface.
    /// </param>
    public static async Task ApplyAsync(
        IServerApiClient api,
        IDataStore store,
        Guid? ownUserId,
        Action<Exception, string>? onError = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(api);
        ArgumentNullException.ThrowIfNull(store);

        // Runs before the directory fetch, so the response already reflects an adopted draft and
        // the merge below stamps the own card as synced instead of keeping it a pending draft.
        await PushOwnCardAsync(api, store, ownUserId, onError, ct).ConfigureAwait(false);

        var cards = await api.GetContactCardsAsync(ct).ConfigureAwait(false);
        // Cards are applied before substitutions. A substitution row carries its own resolved
        // display names and does not depend on the card rows written here.
        await ApplyCardsAsync(store, cards, ownUserId, ct).ConfigureAwait(false);

        var substitutions = await api.GetStaffSubstitutionsAsync(ct).ConfigureAwait(false);
        await ApplySubstitutionsAsync(store, substitutions, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Carries the user's own card up when it holds an unsent draft change:
    /// local and not yet synced, without a pending sync conflict. Returns
    /// <c>true</c> when the server adopted that card's draft.
    /// </summary>
    /// <returns>Whether the server adopted a draft change of the own card.</returns>
    public static async Task<bool> PushOwnCardAsync(
        IServerApiClient api,
        IDataStore store,
        Guid? ownUserId,
        Action<Exception, string>? onError = null,
        CancellationToken ct = default)
    {
        if (ownUserId is not { } userId)
        {
            return false;
        }

        // The own card is adopted from the full local list first. Without that, a reinstall or a
        // second install would hold an own card not yet linked to the user id and nothing would be
        // pushed.
        var cards = await store.StaffContactCards.AllAsync(ct).ConfigureAwait(false);
        var own = await AdoptOwnCardAsync(store, cards, userId, ct).ConfigureAwait(false);

        // Only a card carrying a draft change goes up: an unsynced local card
        // (a managed display name, a just-typed entry). A card whose earlier
        // upload conflicted awaits the user's decision and stays put.
        if (own is null || own.SyncedAt is not null || own.HasSyncConflict)
        {
            return false;
        }

        // ExpectedRevision is the card's local Revision, which the server checks against its own
        // before accepting the write.
        var request = ToWriteRequest(own);
        // Captured before the write so the stored card can be updated only
        // when it still holds exactly what was sent. Comparing afterwards
        // would miss a concurrent local edit whose new text happens to equal
        // the stale card just fetched from the server.
        var sent = Fingerprint(own, request);

        try
        {
            var saved = await api.SaveOwnContactCardAsync(request, ct).ConfigureAwait(false);

            // Apply overwrites the local fields with the server's effective values, including
            // Revision. The conditional upsert below commits them only if the stored card is still
            // the one that was sent.
            Apply(own, saved, isOwn: true);
            own.SyncedAt = DateTimeOffset.UtcNow;
            own.ServerRevision = saved.Revision;

            // The pending marker clears here; whatever the user typed in the
            // meantime keeps its own draft state, which the next sweep pushes
            // in turn.
            var applied = await store.StaffContactCards.TryUpsertAsync(
                own,
                stored => stored is not null && Fingerprint(stored) == sent,
                ct).ConfigureAwait(false);

            if (!applied)
            {
                // The stored card changed while the save was in flight: the
                // local text is newer than what was sent. It keeps that text
                // and only adopts the server's revision as its stamp, staying
                // the user's unsent draft for the next sweep to push.
                await RebaseDraftAsync(store, own.Id, saved.Revision, ct).ConfigureAwait(false);
            }

            // True only when the card the server holds is what this device
            // sent.
            return applied;
        }
        catch (SyncApiException ex) when (IsConflict(ex))
        {
            // Kept visible on the card: the user decides how to resolve it,
            // and the next sweep carries the decision up.
            onError?.Invoke(ex, ConflictContext);
            // The marker is set by patching the stored card, not by upserting the captured copy,
            // so a local edit made during the failed request survives. If the card is gone, the
            // patch does nothing.
            await store.StaffContactCards.TryPatchAsync(
                own.Id,
                static card => card.HasSyncConflict = true,
                ct).ConfigureAwait(false);
            return false;
        }
        catch (SyncApiException ex)
        {
            onError?.Invoke(ex, "ContactDirectorySync.PushOwnCard");
            return false;
        }
    }

    /// <summary>
    /// Keeps the draft adopted when the refetched card is not what this
    /// device sent: the server's revision becomes the storage stamp, but
    /// only when no newer revision is already on record -- a sweep that
    /// pulled a later card first must not be rolled back by an older save
    /// response still winding down. The draft marker stays (the local text
    /// is the user's), so the next sweep pushes it off that stamp.
    /// </summary>
    private static Task RebaseDraftAsync(
        IDataStore store,
        Guid cardId,
        long revision,
        CancellationToken ct) =>
        store.StaffContactCards.TryPatchAsync(
            cardId,
            card =>
            {
                // Revision, not ServerRevision, is compared, because it is the value sent as
                // ExpectedRevision on the next push. Equal is treated as already rebased.
                if (card.SyncedAt is not null || card.Revision >= revision)
                {
                    // Adopted already, or a sweep pulled a no-older card in
                    // the meantime: either way the stored stamp stands.
                    return;
                }

                card.Revision = revision;
                card.ServerRevision = revision;
            },
            ct);

    /// <summary>
    /// Records one local card edit for the next push. The card is marked
    /// for upload only when its fields genuinely differ from the last
    /// synced state (<see cref="StaffContactCard.ApplyEditFrom" />); the
    /// sweep then carries it up, or keeps it a marked draft while offline.
    /// </summary>
    /// <remarks>
    /// Two sweeps can cover the same card at once: a connectivity change
    /// starts one while the periodic sweep is still running. The merge must
    /// therefore land on whatever the store holds when it gets there, read
    /// inside <c>TryPatchAsync</c>'s transaction, never on a copy taken
    /// before. Otherwise the slower writer would merge onto its stale copy
    /// and commit it whole, and the bookkeeping the other sweep had just
    /// written -- the just-pushed marker and stamp, or the just-adopted
    /// revision -- would be silently undone.
    /// </remarks>
    public static async Task SaveOwnEditAsync(
        IDataStore store,
        StaffContactCard draft,
        string? editedFrom,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(draft);

        // The draft is forced to own before the merge, so a caller's copy cannot make the stored
        // card lose its own flag.
        draft.IsOwn = true;

        // ApplyEditFrom runs against the stored row inside the store's patch. A false result means
        // no row exists under this id yet.
        var patched = await store.StaffContactCards.TryPatchAsync(
            draft.Id,
            stored => stored.ApplyEditFrom(draft, editedFrom),
            ct).ConfigureAwait(false);

        if (!patched)
        {
            // First save of a card adopted only in memory: no baseline to
            // merge against, so the draft's own fields are the whole write.
            draft.MarkLocallyEdited();
            await store.StaffContactCards.UpsertAsync(draft, ct).ConfigureAwait(false);
            return;
        }

        // The patch may have taken the other sweep's pushed state from the
        // store; the caller's copy follows so a save decided on it reasons
        // about what is actually there and reports whether anything is waiting.
        var refreshed = await store.StaffContactCards.GetAsync(draft.Id, ct).ConfigureAwait(false);
        if (refreshed is not null)
        {
            // Only the sync bookkeeping is copied back. The caller's edited fields stay as the
            // caller holds them.
            draft.TakeSyncStateFrom(refreshed);
        }
    }

    /// <summary>
    /// Resolves a conflict by keeping this device's draft: the card carries
    /// the baseline revision the server had at the last sync and becomes an
    /// unsent draft again, so the next push to reach the server (auto-sweep
    /// or <see cref="PushOwnCardAsync" />) carries it up. If another edit
    /// lands first, the push conflicts again and the dialog reappears.
    /// </summary>
    /// <returns>
    /// <c>false</c> when the card is gone from the store (removed in the
    /// meantime) — there is nothing to keep.
    /// </returns>
    public static async Task<bool> KeepLocalCardAsync(
        IDataStore store,
        Guid cardId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);

        // The patch succeeds even when the card holds no conflict. In that case it still turns a
        // synced card back into a pending draft at its server baseline.
        return await store.StaffContactCards.TryPatchAsync(
            cardId,
            static card =>
            {
                // Baseline = latest server revision seen (local edits had
                // raised Revision locally); a card without a stamp falls
                // back to its own revision. The conflict clears and the card
                // is pending again, so the next push picks it up.
                card.Revision = card.ServerRevision ?? card.Revision;
                card.HasSyncConflict = false;
                card.SyncedAt = null;
            },
            ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves a conflict by taking the server's card over the local one.
    /// <paramref name="decidedFor" /> is the local <see cref="ContactCardFingerprint" />
    /// taken when the dialog opened: it has to be the local state the card
    /// <em>still</em> holds when the answer lands, otherwise an edit made
    /// since would be overwritten.
    /// </summary>
    /// <returns>
    /// One of the three causes a caller can tell apart without guessing why
    /// nothing happened:
    /// <list type="bullet">
    /// <item><description>
    /// <see cref="ContactConflictResolution.Unavailable" />: the card is gone
    /// or not linked to a server user, or the tenant's directory has no entry
    /// for this user (removed). The conflict stands.
    /// </description></item>
    /// <item><description>
    /// <see cref="ContactConflictResolution.ChangedMeanwhile" />: the device's
    /// state moved on while the answer was in flight (an edit raced it, or
    /// another resolution won). Nothing is overwritten.
    /// </description></item>
    /// <item><description>
    /// <see cref="ContactConflictResolution.Applied" />: the server's card is
    /// in place.
    /// </description></item>
    /// </list>
    /// </returns>
    public static async Task<ContactConflictResolution> KeepServerCardAsync(
        IServerApiClient api,
        IDataStore store,
        Guid cardId,
        string decidedFor,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(api);
        ArgumentNullException.ThrowIfNull(store);

        var card = await store.StaffContactCards.GetAsync(cardId, ct).ConfigureAwait(false);
        // A card without a server user cannot be matched against the directory, which is keyed by
        // user id.
        if (card?.ServerUserId is not { } userId)
        {
            return ContactConflictResolution.Unavailable;
        }

        // The whole directory is fetched only to pick out one entry, because the client exposes no
        // per-user read.
        var directory = await api.GetContactCardsAsync(ct).ConfigureAwait(false);
        var dto = directory.FirstOrDefault(entry => entry.UserId == userId);
        if (dto is null)
        {
            // Gone from the tenant directory since the conflict: a decision
            // the next sweep can adopt as the removal it is.
            return ContactConflictResolution.Unavailable;
        }

        // The fingerprint rides along in the patch, so whatever was typed
        // while the directory came down is not silently overwritten.
        var applied = false;
        await store.StaffContactCards.TryPatchAsync(
            cardId,
            card =>
            {
                // decidedFor must come from ContactCardFingerprint.Of, not from the private
                // Fingerprint below. The two are compared here as plain strings, so a fingerprint
                // from the other scheme never matches and always yields ChangedMeanwhile.
                if (ContactCardFingerprint.Of(card) != decidedFor)
                {
                    return;
                }

                Apply(card, dto, isOwn: true);
                card.SyncedAt = DateTimeOffset.UtcNow;
                card.ServerRevision = dto.Revision;
                card.HasSyncConflict = false;
                // Set inside the patch callback, so the result reports only whether the
                // fingerprint matched under the store's transaction, not whether a card was found.
                applied = true;
            },
            ct).ConfigureAwait(false);

        return applied ? ContactConflictResolution.Applied : ContactConflictResolution.ChangedMeanwhile;
    }

    /// <summary>
    /// Either signal counts as a conflict: a 409 status alone, or the service's own error code
    /// under any status.
    /// </summary>
    private static bool IsConflict(SyncApiException exception) =>
        exception.StatusCode == 409
        || string.Equals(exception.Code, "contact_card_conflict", StringComparison.Ordinal);

    private static string Fingerprint(StaffContactCard card) =>
        Fingerprint(card, ToWriteRequest(card));

    private static string Fingerprint(StaffContactCard card, StaffContactCardWriteRequest request) =>
        card.DisplayName + "\0" + JsonSerializer.Serialize(request with { ExpectedRevision = null });

    /// <summary>
    /// Applies the tenant's contact directory to the cache: cards are merged
    /// per user, and cards whose user is no longer listed are removed.
    /// </summary>
    public static async Task ApplyCardsAsync(
        IDataStore store,
        IReadOnlyList<StaffContactCardDto> cards,
        Guid? ownUserId,
        CancellationToken ct = default)
    {
        var local = await store.StaffContactCards.AllAsync(ct).ConfigureAwait(false);

        // Determined before merging: after a reinstall or a second device the
        // fresh directory row is the only anchor for adopting the user's own
        // card.
        if (ownUserId is { } ownId)
        {
            // Adoption may rewrite or delete rows, so the list is read again. Otherwise a deleted
            // duplicate would be matched below or swept a second time.
            await AdoptOwnCardAsync(store, local, ownId, ct).ConfigureAwait(false);
            local = await store.StaffContactCards.AllAsync(ct).ConfigureAwait(false);
        }

        var byUser = local
            .Where(static card => card.ServerUserId is not null)
            .GroupBy(static card => card.ServerUserId!.Value)
            .ToDictionary(static group => group.Key, static group => group.First());

        var seen = new HashSet<Guid>();

        foreach (var dto in cards)
        {
            // A user is marked seen even when the merge below does nothing, so the user's card is
            // not deleted at the end.
            seen.Add(dto.UserId);

            // Server is source of truth per field: reapplied with its
            // revision and sync stamp, in one store lock — a field edit made
            // since the directory request was sent must not be wiped by this
            // response.
            var isOwn = ownUserId == dto.UserId;

            if (byUser.TryGetValue(dto.UserId, out var current))
            {
                await store.StaffContactCards.TryPatchAsync(
                    current.Id,
                    target => ApplyIncoming(target, dto, isOwn),
                    ct).ConfigureAwait(false);
            }
            else
            {
                // A new row takes the server's values outright, since no local work can exist for
                // a user first seen in this response.
                var target = new StaffContactCard { ServerUserId = dto.UserId };
                Apply(target, dto, isOwn);
                target.SyncedAt = DateTimeOffset.UtcNow;
                target.ServerRevision = dto.Revision;
                await store.StaffContactCards.UpsertAsync(target, ct).ConfigureAwait(false);
            }
        }

        // Cards whose user vanished from the tenant directory (e.g. a removed
        // staff account) are swept — otherwise the lookup keeps resolving a
        // dead entry, and no other sweep covers this kind.
        foreach (var card in local.Where(card => card.ServerUserId is { } userId && !seen.Contains(userId)))
        {
            await store.StaffContactCards.DeleteAsync(card.Id, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Applies the substitution register, replacing the local copy wholesale:
    /// it is a small tenant-wide list, and a substitution row carries its
    /// resolved display names, so every entry is written as it comes.
    /// </summary>
    public static async Task ApplySubstitutionsAsync(
        IDataStore store,
        IReadOnlyList<StaffSubstitutionDto> substitutions,
        CancellationToken ct = default)
    {
        var local = await store.StaffSubstitutions.AllAsync(ct).ConfigureAwait(false);

        var byServerId = local
            .Where(row => row.ServerId is not null)
            .GroupBy(static row => row.ServerId!.Value)
            .ToDictionary(static group => group.Key, static group => group.First());

        var seen = new HashSet<Guid>();

        foreach (var dto in substitutions)
        {
            seen.Add(dto.Id);

            // A server id never seen before creates a new row. Local rows without a ServerId are
            // left untouched and are never swept.
            var target = byServerId.GetValueOrDefault(dto.Id) ?? new StaffSubstitution { ServerId = dto.Id };
            target.AbsentUserId = dto.AbsentUserId;
            target.AbsentDisplayName = dto.AbsentDisplayName;
            target.SubstituteUserId = dto.SubstituteUserId;
            target.SubstituteDisplayName = dto.SubstituteDisplayName;
            target.ValidFromUtc = dto.ValidFromUtc;
            target.ValidUntilUtc = dto.ValidUntilUtc;
            target.Note = dto.Note;
            target.CaseId = dto.CaseId;
            // Only the exact, case-sensitive name of CaseDelegation maps to it. Any other value,
            // null included, becomes Directory.
            target.Origin = string.Equals(dto.Origin, nameof(StaffSubstitutionOrigin.CaseDelegation), StringComparison.Ordinal)
                ? StaffSubstitutionOrigin.CaseDelegation
                : StaffSubstitutionOrigin.Directory;

            await store.StaffSubstitutions.UpsertAsync(target, ct).ConfigureAwait(false);
        }

        // Works from the list read before the upserts, so rows created in this pass are never
        // candidates for deletion.
        foreach (var row in local.Where(row => row.ServerId is { } id && !seen.Contains(id)))
        {
            await store.StaffSubstitutions.DeleteAsync(row.Id, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Finds the local card the user's own account resolves to — the id
    /// already carrying it, or else this device's own card — and makes it an
    /// own card with that id. Returns the card, or <c>null</c> when no such
    /// card exists.
    /// </summary>
    public static async Task<StaffContactCard?> AdoptOwnCardAsync(
        IDataStore store,
        IReadOnlyList<StaffContactCard> cards,
        Guid ownUserId,
        CancellationToken ct = default)
    {
        // An unsynced card carries the device's own pending edit, so it
        // comes first; among equals the most recently changed wins (two
        // independent offline installs). The rest are handled below.
        var candidates = cards
            .Where(card => card.IsOwn || card.ServerUserId == ownUserId)
            .OrderByDescending(static card => card.SyncedAt is null)
            .ThenByDescending(static card => card.UpdatedAt)
            .ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        var own = candidates[0];

        var changed = false;
        // Both fixes are gathered into one upsert, so an already consistent card causes no write.
        if (own.ServerUserId != ownUserId)
        {
            own.ServerUserId = ownUserId;
            changed = true;
        }

        if (!own.IsOwn)
        {
            own.IsOwn = true;
            changed = true;
        }

        if (changed)
        {
            await store.StaffContactCards.UpsertAsync(own, ct).ConfigureAwait(false);
        }

        // Further own cards under any other local id are removed, so the
        // user keeps exactly one own card.
        foreach (var stale in candidates.Skip(1))
        {
            await store.StaffContactCards.DeleteAsync(stale.Id, ct).ConfigureAwait(false);
        }

        return own;
    }

    /// <summary>
    /// The sync payload for one card, containing exactly what the card
    /// describes and stamping the revision the device last persisted so the
    /// server can reject a push whose baseline it has already moved past.
    /// </summary>
    public static StaffContactCardWriteRequest ToWriteRequest(StaffContactCard card)
    {
        ArgumentNullException.ThrowIfNull(card);

        return new StaffContactCardWriteRequest
        {
            JobTitle = card.JobTitle,
            OrganizationName = card.OrganizationName,
            Department = card.Department,
            OfficePhone = card.OfficePhone,
            MobilePhone = card.MobilePhone,
            Email = card.Email,
            Website = card.Website,
            Street = card.Address?.Street,
            HouseNumber = card.Address?.HouseNumber,
            PostalCode = card.Address?.PostalCode,
            City = card.Address?.City,
            AddressAdditionalLine = card.Address?.AdditionalLine,
            CountryCode = card.Address?.CountryCode,
            ExpectedRevision = card.Revision,
            Availability = card.Availability
                .Where(static slot => slot.IsValid)
                .Select(static slot => new ContactAvailabilitySlotDto
                {
                    Day = (int)slot.Day,
                    From = slot.From.ToString("HH:mm", CultureInfo.InvariantCulture),
                    To = slot.To.ToString("HH:mm", CultureInfo.InvariantCulture),
                })
                .ToList(),
            AvailabilityNote = card.AvailabilityNote,
            EmergencyContact = card.EmergencyContact,
            Note = card.Note,
            ShareEnabled = card.ShareEnabled,
        };
    }

    /// <summary>
    /// Makes <paramref name="target" /> equal to what the server says of the
    /// card and stamps it as synced — unless it is the own card still holding
    /// an unsent draft, in which case only the governance and the server
    /// revision are adopted.
    /// </summary>
    public static void ApplyIncoming(StaffContactCard target, StaffContactCardDto dto, bool isOwn)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(dto);

        // The own card still holds local work the user may edit: adopting
        // the server's content would overwrite it before it is pushed.
        if (isOwn && target.SyncedAt is null && dto.SelfServiceEnabled)
        {
            // Still local work (a pending own card, or one pinned by an
            // unresolved conflict): only the governance adopts.
            ApplyGovernance(target, dto);
            // Revision is left at the local value, so a later push still expects the baseline the
            // draft was made from.
            target.ServerRevision = dto.Revision;
            return;
        }

        Apply(target, dto, isOwn);
        target.SyncedAt = DateTimeOffset.UtcNow;
        target.ServerRevision = dto.Revision;
        target.HasSyncConflict = false;
    }

    /// <summary>
    /// The part of the server's answer that is authority rather than
    /// content, kept across local work the server has not seen.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item><description>
    /// <b>Managed or not.</b> A managed card holds an admin-set name the
    /// user must not overwrite, and only the server knows which is which.
    /// </description></item>
    /// <item><description>
    /// <b>Whether the card is shared.</b> The server's share state is
    /// recorded as the baseline, and the local checkbox stays on only while
    /// the server shares the card too, so the two cannot drift apart.
    /// </description></item>
    /// </list>
    /// </remarks>
    public static void ApplyGovernance(StaffContactCard target, StaffContactCardDto dto)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(dto);

        // Also set by Apply. It is repeated here because the draft path calls only this method.
        target.IsManaged = !dto.SelfServiceEnabled;
        target.ServerShareEnabled = dto.ShareEnabled;
        // The local choice can only narrow the server's share state. Example: local on and server
        // off gives off, and local off and server on stays off.
        target.ShareEnabled = dto.ShareEnabled && target.ShareEnabled;
    }

    /// <summary>
    /// Makes <paramref name="target" /> equal to what the server says of the
    /// card. All fields present, nothing omitted — the server sends the
    /// resolved effective values. Does not stamp the sync/revision bookkeeping;
    /// that is the caller's concern (<see cref="ApplyIncoming" /> stamps for
    /// the directory flow).
    /// </summary>
    public static void Apply(StaffContactCard target, StaffContactCardDto dto, bool isOwn)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(dto);

        // Apply also relinks the user and resets the own flag, so passing isOwn as false on the
        // own card removes its own status.
        target.ServerUserId = dto.UserId;
        target.IsOwn = isOwn;
        target.IsManaged = !dto.SelfServiceEnabled;

        target.DisplayName = dto.DisplayName;
        target.JobTitle = dto.JobTitle;
        target.OrganizationName = dto.OrganizationName;
        target.Department = dto.Department;
        target.OfficePhone = dto.OfficePhone;
        target.MobilePhone = dto.MobilePhone;
        target.Email = dto.Email;
        target.Website = dto.Website;

        target.Address = ToAddress(dto);
        target.Availability = ToSlots(dto.Availability);
        target.AvailabilityNote = dto.AvailabilityNote;
        target.EmergencyContact = dto.EmergencyContact;
        target.Note = dto.Note;

        // Both: the checkbox shows the grant state, the shared-with
        // computation in the editor stays consistent with it.
        target.ShareEnabled = dto.ShareEnabled;
        target.ServerShareEnabled = dto.ShareEnabled;
        // Revision follows the server, which drops any locally raised revision. Callers that keep
        // a draft skip Apply for that reason.
        target.Revision = dto.Revision;
    }

    private static Address? ToAddress(StaffContactCardDto dto)
    {
        var address = new Address
        {
            Street = dto.Street,
            HouseNumber = dto.HouseNumber,
            PostalCode = dto.PostalCode,
            City = dto.City,
            AdditionalLine = dto.AddressAdditionalLine,
            CountryCode = string.IsNullOrWhiteSpace(dto.CountryCode) ? "DE" : dto.CountryCode,
        };

        return address.IsEmpty ? null : address;
    }

    // Entries with an impossible day or an unparsable time are dropped
    // rather than failing the whole card: an older device ignores what it
    // does not understand.
    private static List<AvailabilitySlot> ToSlots(IReadOnlyList<ContactAvailabilitySlotDto> slots)
    {
        // Slots are parsed twice: TryParse filters out bad entries and Parse then builds the slot.
        // Only entries that have passed the check are parsed.
        return slots
            .Where(static slot => slot.Day is >= 0 and <= 6)
            .Where(static slot => TimeOnly.TryParse(slot.From, CultureInfo.InvariantCulture, out _)
                && TimeOnly.TryParse(slot.To, CultureInfo.InvariantCulture, out _))
            .Select(static slot => new AvailabilitySlot
            {
                Day = (DayOfWeek)slot.Day,
                From = TimeOnly.Parse(slot.From, CultureInfo.InvariantCulture),
                To = TimeOnly.Parse(slot.To, CultureInfo.InvariantCulture),
            })
            .Where(static slot => slot.IsValid)
            .ToList();
    }
}
