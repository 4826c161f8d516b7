/*
 * Server binding states with fixed values; None at 0 is the default.
 */
namespace GalneRen.Core.Domain;

public enum ServerBindingState
{
    None = 0,
    PendingApproval = 1,
    Bound = 2,
    Revoked = 3
}
