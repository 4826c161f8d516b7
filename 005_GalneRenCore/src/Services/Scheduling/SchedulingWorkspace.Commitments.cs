using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

public sealed partial class SchedulingWorkspace
{
    /// <summary>
    /// Whether the case still exists and the person still belongs to it.
    /// </summary>
    private static bool StillBelongsTogether(
        IStoreTransaction tx, Guid caseId, Guid personId) =>
        tx.Get<Case>(caseId) is not null
        && tx.Get<Person>(personId) is { } person
        && person.CaseId == caseId;

    /// <summary>Takes out a commitment.</summary>
    public Task RemoveCommitmentAsync(
        Guid commitmentId, CancellationToken ct = default) =>
        Store.ExternalCommitments.DeleteAsync(commitmentId, ct);
}
