/*
 * Takes two devices, each with its own TempStore and its own sync journal file, through a push, a
 * pull and a conflict, with the test acting as the server. The case and person saved on device A
 * become pending create operations, which are acknowledged and then replayed on device B as
 * upserts. Both devices then rename the case. B's pending update supplies the payload treated as
 * the server's copy, and A's update is answered with a conflict that waits until it is resolved by
 * taking the server's copy.
 */
using GalneRen.Core.Domain;
using GalneRen.Infrastructure.Persistence.Sync;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Infrastructure;

public sealed class StoreSyncLocalStoreTests
{
    /// <summary>
    /// Turns a pushed operation into the change a server would send back, using the given revision
    /// both as the change sequence and as the entity revision.
    /// </summary>
    private static SyncChangeItem Upsert(SyncOperationDto op, long revision) => new()
    {
        Kind = SyncChangeKind.Upsert,
        ServerChangeSequence = revision,
        EntityId = op.EntityId,
        EntityType = op.EntityType,
        CaseId = op.CaseId,
        Revision = revision,
        Payload = op.Payload,
    };

    [Fact]
    public async Task ChangesArePushedOnce_ReachASecondDevice_AndAConflictWaitsForTheUser()
    {
        await using var deviceA = new TempStore();
        await using var deviceB = new TempStore();
        var storeA = await deviceA.OpenAsync();
        var storeB = await deviceB.OpenAsync();
        // The journal file sits in the device's TempStore folder, so it is deleted together with
        // the database.
        var syncA = new StoreSyncLocalStore(storeA, deviceA.Encryption, deviceA.Clock, Path.Combine(deviceA.Root, "sync.db3"));
        var syncB = new StoreSyncLocalStore(storeB, deviceB.Encryption, deviceB.Clock, Path.Combine(deviceB.Root, "sync.db3"));
        var family = new Case { Alias = "Familie Lindner", StartDate = new(2024, 2, 1) };
        await storeA.Cases.UpsertAsync(family);
        await storeA.Persons.UpsertAsync(new Person { CaseId = family.Id, DisplayName = "Mia Lindner" });
        // Called after both saves, so the pending list read next holds the case and its person.
        await syncA.EnsureAllCasesSyncedAsync();

        var pushed = await syncA.GetPendingOperationsAsync(100, default);
        // Sorted by type name, so the assertion does not depend on the order in which operations
        // were queued.
        Assert.Equal(["Case", "Person"], pushed.Select(o => o.EntityType).Order());
        Assert.All(pushed, o => Assert.Equal(SyncOperationType.Create, o.OperationType));
        // Acknowledging each operation as applied at revision 1 empties the queue, as the
        // following count confirms.
        foreach (var op in pushed)
            await syncA.ApplyPushResultAsync(new SyncOperationResultDto { OperationId = op.OperationId, Outcome = SyncOperationOutcome.Applied, Revision = 1 }, default);
        Assert.Equal(0, await syncA.PendingOperationCountAsync());

        // Replaying A's payloads creates the case and the person on B, and leaves B with nothing
        // queued to push back.
        foreach (var op in pushed) await syncB.ApplyUpsertAsync(Upsert(op, 1), default);
        Assert.Equal("Mia Lindner", Assert.Single(await storeB.GetPersonsForCaseAsync(family.Id)).DisplayName);
        Assert.Equal(0, await syncB.PendingOperationCountAsync());

        // Both devices rename the case later on; the server took B's name first.
        deviceA.Clock.Now = deviceA.Clock.Now.AddMinutes(5);
        deviceB.Clock.Now = deviceB.Clock.Now.AddMinutes(5);
        var onB = (await storeB.Cases.GetAsync(family.Id))!;
        onB.Alias = "Familie Lindner-Ott";
        await storeB.Cases.UpsertAsync(onB);
        // B's pending update stands for the copy the server accepted first; its payload is later
        // handed to A as the server's version.
        var serverCopy = Assert.Single(await syncB.GetPendingOperationsAsync(100, default));
        var onA = (await storeA.Cases.GetAsync(family.Id))!;
        onA.Alias = "Familie Lindner (alt)";
        await storeA.Cases.UpsertAsync(onA);
        var update = Assert.Single(await syncA.GetPendingOperationsAsync(100, default));
        // A's update is based on revision 1, the revision given when its create was acknowledged.
        Assert.Equal((SyncOperationType.Update, 1L), (update.OperationType, update.BaseRevision));

        // Answers A's update as a conflict at revision 2 and carries B's payload as the server
        // copy.
        await syncA.ApplyPushResultAsync(new SyncOperationResultDto
        {
            OperationId = update.OperationId, Outcome = SyncOperationOutcome.Conflict, Revision = 2, ServerPayload = serverCopy.Payload,
        }, default);
        // The conflict keeps A's own version as the local payload until the user decides.
        var conflict = Assert.Single(await syncA.GetOpenConflictsAsync());
        Assert.Contains("Lindner (alt)", conflict.LocalPayload);
        // The conflicted operation leaves the outgoing queue and waits in the conflict list
        // instead.
        Assert.Equal(0, await syncA.PendingOperationCountAsync());

        // Taking the server side writes B's name into A's store and leaves neither an open
        // conflict nor a queued push.
        await syncA.ResolveAsync(family.Id, ConflictResolution.TakeServer);
        Assert.Equal("Familie Lindner-Ott", (await storeA.Cases.GetAsync(family.Id))!.Alias);
        Assert.Equal((0, 0), (await syncA.OpenConflictCountAsync(), await syncA.PendingOperationCountAsync()));
    }
}
