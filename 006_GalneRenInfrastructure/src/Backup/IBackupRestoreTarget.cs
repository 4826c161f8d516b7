using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Infrastructure.Backup;

/// <summary>
/// Write-side target driven during a restore.
/// </summary>
public interface IBackupRestoreTarget
{
    /// <summary>
    /// Replaces the stored data with the payload's contents.
    /// </summary>
    /// <param name="commitToken">
    /// The token a prior <see cref="GetRestoreTokenAsync"/> call produced.
    /// </param>
    Task RestoreAllAsync(
        BackupPayload payload,
        string commitToken,
        CancellationToken ct = default);

    /// <summary>
    /// Returns an opaque token that is handed back to
    /// <see cref="RestoreAllAsync"/>.
    /// </summary>
    Task<string> GetRestoreTokenAsync(CancellationToken ct = default);
}
