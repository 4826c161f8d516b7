/*
 * Declares the contract for reading the current sync mode and server profile, probing a server by
 * base URL, and switching between the two modes.
 */
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public interface IServerProfileService
{
    SyncMode Mode { get; }
    ServerProfile Current { get; }
    Task<ServerInfoResponse> DiscoverAsync(string baseUrl, CancellationToken ct = default);
    Task SetOrganizationServerAsync(ServerProfile profile, CancellationToken ct = default);
    Task SetStandaloneAsync(CancellationToken ct = default);
}
