/*
 * Abstracts storage of one offline-access text value, which can be read as a result wrapper,
 * overwritten or removed.
 */
using System.Buffers.Text;
using System.Security;

namespace GalneRen.Sync.Client;

public interface IOfflineAccessStorage
{
    Task<OfflineAccessStorageResult> ReadAsync(CancellationToken ct = default);
    Task SetAsync(string value, CancellationToken ct = default);
    Task RemoveAsync(CancellationToken ct = default);
}
