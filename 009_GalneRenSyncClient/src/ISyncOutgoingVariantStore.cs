/*
 * Keeps a list of field names per operation id: it remembers one operation's list and fetches the
 * lists for a batch of ids at once.
 */
namespace GalneRen.Sync.Client;

public interface ISyncOutgoingVariantStore
{
    Task<IReadOnlyDictionary<Guid, IReadOnlyList<string>>> GetOmittedFieldsAsync(
        IReadOnlyCollection<Guid> operationIds,
        CancellationToken ct);

    Task RememberOmittedFieldsAsync(
        Guid operationId,
        IReadOnlyList<string> fields,
        CancellationToken ct);
}
