/*
 * Case transfer readiness, implicitly numbered; Ready at 0 is the default.
 */
namespace GalneRen.Core.Services.Sharing;

public enum CaseTransferReadiness
{
    Ready,
    SyncFailed,
    PendingChanges,
}
