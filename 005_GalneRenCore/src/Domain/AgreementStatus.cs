/*
 * Agreement lifecycle with fixed values 0 to 4; Open, at 0, is the default.
 */
namespace GalneRen.Core.Domain;

public enum AgreementStatus
{
    Open = 0,
    InProgress = 1,
    Fulfilled = 2,
    NotFulfilled = 3,
    Cancelled = 4
}
