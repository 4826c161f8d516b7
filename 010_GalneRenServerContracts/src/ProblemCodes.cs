/*
 * Central catalogue of problem codes in area.detail form. It covers sync, auth, case access,
 * deleted or restricted entities, attachments, client versions, validation, storage, policy,
 * access assignment and time-period signatures.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

public static class ProblemCodes
{
    public const string SyncConflict = "sync.conflict";
    public const string SyncAccessRevoked = "sync.access_revoked";
    public const string SyncWrongServer = "sync.wrong_server";
    public const string SyncFullResyncRequired = "sync.full_resync_required";
    public const string AuthReauthenticationRequired = "auth.reauthentication_required";
    public const string CaseForbidden = "case.forbidden";
    public const string EntityDeleted = "entity.deleted";
    public const string ProcessingRestricted = "entity.processing_restricted";
    public const string AttachmentQuarantined = "attachment.quarantined";
    public const string ClientVersionUnsupported = "client.version_unsupported";
    public const string ValidationFailed = "request.validation_failed";
    public const string StorageFull = "storage.full";
    public const string PolicyPrivateRecordsForbidden = "policy.private_records_forbidden";
    public const string PolicyAttachmentTypeForbidden = "policy.attachment_type_forbidden";
    public const string PolicyMfaRequired = "policy.mfa_required";
    public const string PolicyPasswordChangeRequired = "policy.password_change_required";
    /// <summary>
    /// These two codes share the "access." prefix with AccessProblemCodes but are declared here, so
    /// an access code can come from either class.
    /// </summary>
    public const string AccessAssignForbidden = "access.assign_forbidden";
    public const string AccessAssignInvalidTarget = "access.assign_invalid_target";
    /// <summary>
    /// Time-closure and signature codes. ClosureProblemCodes has its own LeadScopeRequired as
    /// "closure.lead_scope_required", which is a separate string from TimeLeadScopeRequired here.
    /// </summary>
    public const string TimePeriodClosed = "time.period_closed";
    public const string TimeClosureServerOnly = "time.closure_server_only";
    public const string TimeLeadScopeRequired = "time.lead_scope_required";
    public const string TimeSignatureStale = "time.signature_stale";
    public const string TimeSignatureImmutable = "time.signature_immutable";
    /// <summary>
    /// This code uses the "document." prefix even though it sits among the time-signature codes;
    /// the prefix, not its position, sets its area.
    /// </summary>
    public const string DocumentEvidenceImmutable = "document.evidence_immutable";
    public const string TimeSignatureUnknown = "time.signature_unknown";
    public const string TimeSignatureRequired = "time.signature_required";
    public const string TimeSignatureEvidenceMismatch = "time.signature_evidence_mismatch";
}
