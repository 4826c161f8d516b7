/*
 * Defines the asynchronous Data Room contract, where each source is addressed by its id. A path
 * within that source lists its entries or streams one file into a caller-supplied stream.
 */
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>The client's Data Room operations: list, browse, and download.</summary>
public interface IDataRoomClient
{
    Task<IReadOnlyList<DataRoomSourceDto>> GetDataRoomSourcesAsync(CancellationToken ct = default);

    Task<IReadOnlyList<DataRoomEntryDto>> GetDataRoomEntriesAsync(Guid sourceId, string path, CancellationToken ct = default);

    Task DownloadDataRoomFileAsync(Guid sourceId, string path, Stream destination, CancellationToken ct = default);
}
