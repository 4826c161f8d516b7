using GalneRen.Core.Diagnostics;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Drains the on-device crash queue into the server.
/// </summary>
public static class CrashReportUploader
{
    /// <summary>
    /// Uploads all local crash entries in the order the queue lists them. An entry is removed
    /// only after a successful upload; empty entries are removed right away. The run stops at
    /// the first failure, the rest is then uploaded later.
    /// </summary>
    public static async Task UploadPendingAsync(
        IServerApiClient api, CrashDeviceInfo device, string queueDirectory, CancellationToken ct = default)
    {
        foreach (var path in CrashQueue.List(queueDirectory))
        {
            string log;
            // An entry that cannot be read is skipped and left in the queue for a later run.
            try { log = await File.ReadAllTextAsync(path, ct).ConfigureAwait(false); }
            catch { continue; }

            if (string.IsNullOrWhiteSpace(log))
            {
                CrashQueue.Remove(path);
                continue;
            }

            try
            {
                await api.UploadCrashReportAsync(CrashReportComposer.Compose(log, device), ct)
                    .ConfigureAwait(false);
                // Removal comes after the upload returns, so a failed or cancelled upload keeps
                // the entry.
                CrashQueue.Remove(path);
            }
            catch (SyncApiException)
            {
                // Stopping here leaves this and every later entry queued, preserving queue order
                // for the next run.
                return;
            }
            catch
            {
                return;
            }
        }
    }
}
