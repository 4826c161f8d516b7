using System.Buffers.Text;
using System.Security;
using System.Security.Cryptography;
using System.Text.Json;
using GalneRen.Core.Security;

namespace GalneRen.Sync.Client;

/// <summary>
/// Loads and saves the pinned offline-grant trust anchor for a server instance.
/// </summary>
public interface IOfflineGrantTrustStore
{
    /// <summary>
    /// Returns null when no anchor is pinned for this server instance.
    /// </summary>
    Task<OfflineGrantTrustAnchor?> LoadAsync(string serverInstanceId, CancellationToken ct = default);
    Task SaveAsync(OfflineGrantTrustAnchor anchor, CancellationToken ct = default);
}
