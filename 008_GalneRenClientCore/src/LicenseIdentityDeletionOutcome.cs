/*
 * Enumerates seven results that a license identity deletion attempt can report.
 */
using System.Text.Json;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public enum LicenseIdentityDeletionOutcome
{
    Deleted,
    NoStandaloneIdentity,
    StoreSubscriptionActive,
    ProofRejected,
    OrganizationManaged,
    Unavailable,
    DeletionScheduled
}
