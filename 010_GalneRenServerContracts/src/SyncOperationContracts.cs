/*
 * Enums and validation codes for sync operations: the kind of each operation, the outcome reported
 * for it, and the reasons a payload fails validation.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

public enum SyncOperationType { Create, Update, Delete, VisibilityChange }

/// <summary>
/// Members take the values 0 to 7 in the order listed, so RetryLater is 7. Adding a member anywhere
/// but the end renumbers every member after it.
/// </summary>
public enum SyncOperationOutcome
{
    Applied,
    AlreadyApplied,
    Conflict,
    Forbidden,
    ValidationFailed,
    ParentMissing,
    Deleted,
    RetryLater,
}

public static class SyncValidationProblemCodes
{
    public const string UnknownEntityType = "sync.unknown_entity_type";
    public const string UnknownOperation = "sync.unknown_operation";
    public const string InvalidVisibility = "sync.invalid_visibility";
    public const string PayloadMissing = "sync.payload_missing";
    public const string PayloadInvalid = "sync.payload_invalid";
    public const string PayloadFieldMissing = "sync.payload_field_missing";
    public const string PayloadFieldInvalid = "sync.payload_field_invalid";
    public const string PayloadFieldUnknown = "sync.payload_field_unknown";
    public const string PayloadDuplicateField = "sync.payload_duplicate_field";
    public const string PayloadServerFieldRejected = "sync.payload_server_field_rejected";
    public const string PayloadIdentityMismatch = "sync.payload_identity_mismatch";
    public const string PayloadCaseMismatch = "sync.payload_case_mismatch";
    public const string PayloadVersionUnsupported = "sync.payload_version_unsupported";
    /// <summary>
    /// This code shares the "sync." prefix with the sync codes in ProblemCodes but is declared only
    /// here.
    /// </summary>
    public const string IdempotencyConflict = "sync.idempotency_conflict";
}
