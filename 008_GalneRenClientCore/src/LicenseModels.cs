using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Client.Core;

/// <summary>
/// Stages reported while a requested account deletion is processed.
/// </summary>
public enum LicenseDeletionProgress
{
    Scheduled,
    InProgress,
    ManualReview,
    Completed,
    Unknown
}

// Repeats ILicenseIdentityDeletionService, built from LicenseIdentityDeletionService.cs.
#if false
/// <summary>
/// Deletes the license identity; the flag confirms the user knows an active store subscription
/// exists.
/// </summary>
public interface ILicenseIdentityDeletionService
{
    Task<LicenseIdentityDeletionResult> DeleteAsync(
        bool acknowledgeActiveStoreSubscription,
        CancellationToken ct = default);

    Task<LicenseDeletionStatus> CheckDeletionStatusAsync(CancellationToken ct = default);

    Task<bool> ConfirmDeletionCompletedAsync(CancellationToken ct = default);
}
#endif
