/*
 * Lists three enrollment guard outcomes: allowed, or blocked for one of two reasons.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public enum EnrollmentGuardDecision
{
    Allowed,
    BlockedActiveSubscription,
    BlockedIndeterminate
}
